/*
 * Searches the node graph from a start node in one of two ways: towards a fixed end node with a
 * Manhattan heuristic, or outward by cost alone until a node meets a condition. Each search runs
 * inside its constructor and is capped at 6 ms by one shared static stopwatch. The last node
 * expanded is stored as ActualEnd, which is the goal only if the search got there. Path then walks
 * CameFrom back to the start.
 */
namespace WandWars
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using UnityEngine;

	public class AStarSearch
	{
		private const int maxSearchTime = 6;

		private static Stopwatch watch = new Stopwatch();

		private NodeGraph   graph;
		private Node        start;
		private Node        current;

		public Node ActualEnd { get; private set; }

		public AStarSearch(NodeGraph graph, Node start, Node end, int spellTag = 0)
		{
			this.graph          = graph;
			this.start          = start;
			this.current        = start;

			var frontier = new PriorityQueue();

			frontier.Enqueue(0, start);
			CameFrom[start] = start;
			CostSoFar[start] = 0;

			watch.Reset();
			watch.Start();

			while (!frontier.IsEmpty && watch.ElapsedMilliseconds < maxSearchTime)
			{
				current = frontier.Dequeue();

				if (current == end)
				{
					break;
				}

				foreach (var next in current.Neighbours)
				{
					// Cost is charged for entering the next node. No closed set is kept, so a node
					// reached more cheaply later is queued again and can be expanded twice.
					float newCost = CostSoFar[current] + graph.Cost(current, next, spellTag);

					if (!CostSoFar.ContainsKey(next) || newCost < CostSoFar[next])
					{
						CostSoFar[next]     = newCost;
						float priority = newCost + next.GetHScore(end);

						frontier.Enqueue(priority, next);
						CameFrom[next] = current;
					}
				}
			}

			watch.Stop();

			ActualEnd = current;
		}

		public AStarSearch(NodeGraph graph, Node start, Func<Node, bool> endCondition, int spellTag = 0)
		{
			this.graph          = graph;
			this.start          = start;
			this.current        = start;

			var frontier = new PriorityQueue();

			frontier.Enqueue(0, start);
			CameFrom[start] = start;
			CostSoFar[start] = 0;

			watch.Reset();
			watch.Start();

			while (!frontier.IsEmpty && watch.ElapsedMilliseconds < maxSearchTime)
			{
				current = frontier.Dequeue();

				if (endCondition(current))
				{
					break;
				}

				foreach (var next in current.Neighbours)
				{
					float newCost = CostSoFar[current] + graph.Cost(current, next, spellTag);

					if (!CostSoFar.ContainsKey(next) || newCost < CostSoFar[next])
					{
						CostSoFar[next]     = newCost;
						// With no heuristic this is uniform-cost search, so the first node that
						// satisfies endCondition is the cheapest one to reach.
						float priority = newCost;

						frontier.Enqueue(priority, next);
						CameFrom[next] = current;
					}
				}
			}

			watch.Stop();

			ActualEnd = current;
		}

		public Dictionary<Node, Node> CameFrom = new Dictionary<Node, Node>();
		public Dictionary<Node, float> CostSoFar = new Dictionary<Node, float>();

		/// <summary>
		/// Walks back from current and moves current along the way, so a second call returns only
		/// the start point. The list runs from start to end in world coordinates and includes both
		/// ends.
		/// </summary>
		public List<Vector3> Path()
		{
			var path = new List<Vector3>();
			path.Add(graph.GraphToWorld(current.X, current.Y));

			while (current != start)
			{
				current = CameFrom[current];
				path.Add(graph.GraphToWorld(current.X, current.Y));
			}

			path.Reverse();

			return path;
		}
	}
}
