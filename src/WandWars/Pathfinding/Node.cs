/*
 * Holds one grid cell of the pathfinding graph, its links to every node up to two cells away, its
 * covering tile and its danger values. The graph builder fills links through AddNeighbour, then
 * calls GenerateAllNeighboursArray, CalculateNeverWanderability and CalculateWanderability in that
 * order. A node is wanderable only when it and its whole 5 by 5 block are passable and free of
 * tile danger.
 */
namespace WandWars
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class Node
	{
		private const int localGridSize = 5;

		private int    neighbourCount;
		/// <summary>
		/// Indexed [2 + relativeX][2 + relativeY]; the centre slot stays null.
		/// </summary>
		private Node[][] _neighbours;
		private Node[] _allNeighbours;

		private bool wanderable;
		private bool neverWanderable;

		public int X;
		public int Y;
		public float WorldX;
		public float WorldY;

		public Tile Tile;

		public Node(int x, int y)
		{
			X = x;
			Y = y;

			_neighbours = new Node[localGridSize][];

			for (int i = 0; i < localGridSize; i++)
			{
				_neighbours[i] = new Node[localGridSize];
			}

			RandomizedCostVariance = UnityEngine.Random.Range(-0.1f, 0.1f);
		}

		public Node[] AllNeighbours => _allNeighbours;

		public IEnumerable<Node> Neighbours
		{
			get
			{
				// Only the inner 3 by 3 block (indices 1 to 3) is walked, so searches move one
				// cell at a time, and the empty centre is dropped by the null check. A diagonal is
				// yielded only when both cells sharing an edge with it and this node are passable.
				// For (i, j) = (1, 1), [2][1] and [1][2] must be passable, which forbids cutting
				// corners.
				for (int i = localGridSize / 2 - 1; i < localGridSize / 2 + 2; i++)
				{
					for (int j = localGridSize / 2 - 1; j < localGridSize / 2 + 2; j++)
					{
						var node = _neighbours[i][j];

						if (node == null)
						{
							continue;
						}

						if(!node.Passable)
						{
							continue;
						}

						int xOffset = localGridSize / 2 - i;
						int yOffset = localGridSize / 2 - j;

						if(xOffset != 0 && yOffset != 0)
						{
							var horizNode = _neighbours[i + xOffset][j];

							if(horizNode == null || !horizNode.Passable)
							{
								continue;
							}

							var vertNode = _neighbours[i][j + yOffset];

							if (vertNode == null || !vertNode.Passable)
							{
								continue;
							}
						}


						yield return node;
					}
				}
			}

		}
		
		public bool Dynamic { get; set; }

		public bool Passable => Tile == null || Tile.IsPassable();

		public bool Wanderable => !neverWanderable && wanderable && TileDangerValue <= 0;
		public bool PotentiallyWanderable => !neverWanderable && (Tile == null || (Tile.TileType == TileType.MovingCollider        
                                                                                || Tile.TileType == TileType.MovingGlassCollider 
                                                                                 || Tile.TileType == TileType.Destructible       
                                                                                 || Tile.TileType == TileType.DestructibleTreasure
                                                                                 )|| Tile.IsPassable());

		public void CalculateNeverWanderability()
		{
			// A full interior node has 24 neighbours, so any node within two cells of the grid
			// edge is never wanderable. The same holds for a node under a Collider or
			// GlassCollider tile.
			if (neighbourCount < 24 || Tile != null && (Tile.TileType == TileType.Collider || Tile.TileType == TileType.GlassCollider))
			{
				neverWanderable = true;
				return;
			}
		}

		public void GenerateAllNeighboursArray()
		{
			_allNeighbours = new Node[neighbourCount];

			int index = 0;

			for (int i = 0; i < localGridSize; i++)
			{
				for (int j = 0; j < localGridSize; j++)
				{
					if (i == localGridSize / 2 && j == localGridSize / 2)
					{
						continue;
					}

					var node = _neighbours[i][j];

					if (node != null)
					{
						_allNeighbours[index] = node;
						index++;
					}
				}
			}
		}

		public void CalculateWanderability()
		{
			if (neverWanderable)
			{
				return;
			}

			wanderable = true;

			if (Tile != null && !Tile.IsPassable() || TileDangerValue > 0)
			{
				wanderable = false;
				return;
			}

			// Relies on _allNeighbours having been built first.
			for (int i = 0; i < _allNeighbours.Length; i++)
			{
				var node = _allNeighbours[i];

				if (!node.Passable || node.TileDangerValue > 0)
				{
					wanderable = false;
					return;
				}
			}
		}

		public int SpellTagMask { get; set; }
		public float DangerValue(int spellTag = 0)
		{
			float dangerValue = 0;

			// Spell danger is left out only when the mask equals the tag exactly. For example,
			// mask 2 and tag 0 with spell danger 1 and tile danger 0.5 give 1.5.
			if (SpellTagMask != spellTag)
			{
				dangerValue += SpellDangerValue;
			}
			dangerValue += TileDangerValue;

			return dangerValue;
		}

		public float SpellDangerValue { get; set; }
		public float TileDangerValue { get; set; }

		public float RandomizedCostVariance { get; private set; }

		public void AddNeighbour(Node node, int relativeX, int relativeY)
		{
			_neighbours[localGridSize / 2 + relativeX][localGridSize / 2 + relativeY] = node;
			neighbourCount++;
		}

		public float GetHScore(Node targetNode, HeuristicType type = HeuristicType.Manhattan)
		{
			if (type == HeuristicType.Manhattan)
			{
				// Measured in grid cells, not world units.
				return Mathf.Abs(targetNode.X - X) + Mathf.Abs(targetNode.Y - Y);
			}
			else
			{
				return Mathf.Sqrt(Mathf.Pow(X - targetNode.X, 2) + Mathf.Pow(Y - targetNode.Y, 2));
			}
		}

		public Vector3 WorldPosition => new Vector3(WorldX, WorldY);
	}
}
