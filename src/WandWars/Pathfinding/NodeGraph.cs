/*
 * Builds and maintains a grid of pathfinding nodes centred on a world point, links each node to
 * all nodes within two cells and attaches tiles to the nodes they cover. It also precomputes which
 * nodes could ever be wandered. Tile changes go through UpdateNodes, which reattaches tiles and
 * rechecks wanderability, while Rebuild redoes everything and empties the dynamic list. It also
 * converts between world positions and grid indices and prices moves for AStarSearch.
 */
namespace WandWars
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class NodeGraph
	{
		private Node[][] _nodes;
		private IEnumerable<Tile> _tiles;
		private Node[] _potentiallyWanderableNodes;
		private Node[] _dynamicNodes = new Node[] { };

		private Dictionary<Tile, List<Node>> nodesByTile = new Dictionary<Tile, List<Node>>();

		private Vector3 worldCenter;

		public NodeGraph(Vector3 center, int width, int height, float nodeDistance, IEnumerable<Tile> tiles)
		{
			worldCenter = center;
			Width       = width;
			Height      = height;

			NodeDistance = nodeDistance;

			_tiles = tiles;

			BuildGraph();
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		public float NodeDistance { get; private set; }

		public Node[][] Nodes => _nodes;
		public Node[] PotentiallyWanderableNodes => _potentiallyWanderableNodes;
		public Node[] DynamicNodes => _dynamicNodes;

		private void BuildGraph()
		{
			_nodes = new Node[Width][];

			for (int i = 0; i < Width; i++)
			{
				_nodes[i] = new Node[Height];

				for (int j = 0; j < Height; j++)
				{
					var node = new Node(i, j);

					Vector3 worldPosition = GraphToWorld(node);

					node.WorldX = worldPosition.x;
					node.WorldY = worldPosition.y;

					_nodes[i][j] = node;
				}
			}

			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					// Offsets -2 to 2 on both axes give up to 24 links; AddEdge drops cells off
					// the grid, which is what leaves border nodes with fewer than 24.
					for (int u = -2; u < 2 + 1; u++)
					{
						for (int v = -2; v < 2 + 1; v++)
						{
							//Keep center as null.
							if(u == 0 && v == 0)
							{
								continue;
							}

							AddEdge(_nodes[i][j], i, u, j, v);
						}
					}
				}
			}

			nodesByTile.Clear();

			List<Node> potentiallyWanderableNodes = new List<Node>();
			
			// Tiles must be attached before the per-node pass below, because wanderability reads
			// each node's tile and its neighbours' tiles.
			foreach (var tile in _tiles)
			{
				AssociateTileWithNodes(tile);
			}

			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					var node = _nodes[i][j];

					node.GenerateAllNeighboursArray();

					node.CalculateNeverWanderability();
					node.CalculateWanderability();

					if (node.PotentiallyWanderable)
					{
						potentiallyWanderableNodes.Add(node);
					}
				}
			}

			_potentiallyWanderableNodes = potentiallyWanderableNodes.ToArray();
		}

		/// <summary>
		/// Adds to the existing list instead of starting over, so each potentially wanderable node
		/// marked Dynamic is listed once, along with any such neighbour. The list lasts until
		/// Rebuild.
		/// </summary>
		public void BuildDynamicNodesArray()
		{
            List<Node> dynamicNodesList = _dynamicNodes.ToList();
            
			for (int i = 0; i < Width; i++)
			{
				for (int j = 0; j < Height; j++)
				{
					var node = _nodes[i][j];

					if (node.PotentiallyWanderable && node.Dynamic)
					{
						if (!dynamicNodesList.Contains(node))
						{
							dynamicNodesList.Add(node);
						}

						foreach (var neighbour in node.AllNeighbours)
						{
							if (dynamicNodesList.Contains(neighbour))
							{
								continue;
							}

							if (neighbour.PotentiallyWanderable && neighbour.Dynamic)
							{
								dynamicNodesList.Add(neighbour);
							}
						}
					}
				}
			}
			
			_dynamicNodes = dynamicNodesList.ToArray();
        }

		private void AssociateTileWithNodes(Tile tile)
		{
			// A tile marks the 2 by 2 block (x, y), (x+1, y), (x+1, y+1), (x, y+1), skipping cells
			// off the grid.
			var indeces = WorldTileToNodeIndeces(tile.X, tile.Center.y);

			int x = indeces.First;
			int y = indeces.Second;

			if (IsValidNode(x, y))
			{
				AddTileToNode(_nodes[x][y], tile);
			}

			if (IsValidNode(x + 1, y))
			{
				AddTileToNode(_nodes[x + 1][y], tile);
			}

			if (IsValidNode(x + 1, y + 1))
			{
				AddTileToNode(_nodes[x + 1][y + 1], tile);
			}

			if (IsValidNode(x, y + 1))
			{
				AddTileToNode(_nodes[x][y + 1], tile);
			}
		}

		/// <summary>
		/// Lazy: tiles are attached only as the result is enumerated.
		/// </summary>
		private IEnumerable<Node> AssociateTileWithNodesAndGet(Tile tile)
		{
			var indeces = WorldTileToNodeIndeces(tile.X, tile.Center.y);

			int x = indeces.First;
			int y = indeces.Second;

			if (IsValidNode(x, y))
			{
				yield return AddTileToNode(_nodes[x][y], tile);
			}

			if (IsValidNode(x + 1, y))
			{
				yield return AddTileToNode(_nodes[x + 1][y], tile);
			}

			if (IsValidNode(x + 1, y + 1))
			{
				yield return AddTileToNode(_nodes[x + 1][y + 1], tile);
			}

			if (IsValidNode(x, y + 1))
			{
				yield return AddTileToNode(_nodes[x][y + 1], tile);
			}
		}

		private Node AddTileToNode(Node node, Tile tile)
		{
			// A node keeps only the last tile attached to it, while nodesByTile still lists it
			// under every tile that covered it.
			node.Tile = tile;

			List<Node> nodes = null;

			if (!nodesByTile.TryGetValue(tile, out nodes))
			{
				nodes = new List<Node>();
				nodesByTile.Add(tile, nodes);
			}

			nodes.Add(node);

			return node;
		}

		private bool AddEdge(Node node, int x, int relativeX, int y, int relativeY)
		{
			if (!IsValidNode(x + relativeX, y + relativeY))
			{
				return false;
			}

			node.AddNeighbour(_nodes[x + relativeX][y + relativeY], relativeX, relativeY);

			return true;
		}

		/// <summary>
		/// Clears the Tile of every node recorded for a changed tile, reattaches the changed tiles
		/// and runs the callbacks before wanderability is rechecked. Never-wanderability and the
		/// potentially wanderable list stay as built, so only Rebuild changes them.
		/// </summary>
		public void UpdateNodes(List<Tile> changedTiles, List<Action> actionsAfterUpdate)
		{
            List<Node> oldNodes = null;

            for (int i = 0; i < changedTiles.Count; i++)
			{
                var tile = changedTiles[i];
                
                if (nodesByTile.TryGetValue(tile, out oldNodes))
                {
                    for (int on = 0; on < oldNodes.Count; on++)
                    {
                        oldNodes[on].Tile = null;
                    }
                    nodesByTile[tile].Clear();
                }
            }

			for (int i = 0; i < changedTiles.Count; i++)
			{
				AssociateTileWithNodes(changedTiles[i]);
			}

            actionsAfterUpdate.ForEach(a => a());

            // The dynamic subset is used only when it is non-empty and smaller than the
            // potentially wanderable set; otherwise every potentially wanderable node is
            // rechecked.
            if (_dynamicNodes.Length > 0 && _dynamicNodes.Length < _potentiallyWanderableNodes.Length)
            {
                for (int i = 0; i < _dynamicNodes.Length; i++)
                {
                    _dynamicNodes[i].CalculateWanderability();
                }
            }
            else
            {
                for (int i = 0; i < _potentiallyWanderableNodes.Length; i++)
                {
                    _potentiallyWanderableNodes[i].CalculateWanderability();
                }
            }
        }

		public void Rebuild()
		{
			BuildGraph();
			_dynamicNodes = new Node[] { };
		}

		public Node GetNode(Vector3 position)
		{
			var tuple = WorldToGraph(position);

			if (IsValidNode(tuple.First, tuple.Second))
			{
				return Nodes[tuple.First][tuple.Second];
			}

			return null;
		}

		public IEnumerable<Node> FindNodesOnTile(float tileX, float tileY, float tileYOffset)
		{
			var indeces = WorldTileToNodeIndeces(tileX, tileY + tileYOffset);

			int x = indeces.First;
			int y = indeces.Second;

			if (IsValidNode(x, y))
			{
				yield return _nodes[x][y];
			}

			if (IsValidNode(x + 1, y))
			{
				yield return _nodes[x + 1][y];
			}

			if (IsValidNode(x + 1, y + 1))
			{
				yield return _nodes[x + 1][y + 1];
			}

			if (IsValidNode(x, y + 1))
			{
				yield return _nodes[x][y + 1];
			}
		}
		
		public Tuple<int, int> WorldToGraph(Vector3 position)
		{
			// Inverse of GraphToWorld. With width 10, node distance 1 and centre 0, node 0 sits at
			// x = -4.5, and RoundToInt(-4.5 - 0.5) + 5 gives back 0.
			return Tuple.New((Mathf.RoundToInt((position.x - worldCenter.x) / NodeDistance - .5f) + Width / 2),
							 (Mathf.RoundToInt((position.y - worldCenter.y) / NodeDistance - .5f) + Height / 2));
		}

		public Tuple<int, int> WorldTileToNodeIndeces(float x, float y)
		{
			// Unlike WorldToGraph there is no half-cell shift. With the same numbers, a tile at x
			// = 0 gives index 5 and so covers nodes 5 and 6, centred at 0.5 and 1.5.
			return Tuple.New((int)Mathf.Round((x - worldCenter.x) / NodeDistance) + Width / 2, (int)Mathf.Round((y - worldCenter.y) / NodeDistance) + Height / 2);
		}

		public Vector3 GraphToWorld(int x, int y)
		{
			return worldCenter + new Vector3(x * NodeDistance - Width * NodeDistance / 2 + NodeDistance * .5f, y * NodeDistance - Height * NodeDistance / 2 + NodeDistance * .5f, 0);
		}

		public Vector3 GraphToWorld(Node node)
		{
			if (node == null)
			{
				return Vector3.zero;
			}

			return GraphToWorld(node.X, node.Y);
		}

		public float Cost(Node current, Node next, int spellTag)
		{
			// Entering a node costs 1, shifted by its fixed random variance of up to 0.1, plus
			// five times its danger; danger 0.4 adds 2, for a cost near 3.
			return 1 + next.RandomizedCostVariance + next.DangerValue(spellTag) * 5;
		}

		public bool IsValidNode(int x, int y)
		{
			return x >= 0 && y >= 0 && x < Width && y < Height;
		}

		/// <summary>
		/// Upper bounds are exclusive and cells off the grid are skipped, so an inverted box yields
		/// nothing.
		/// </summary>
		public IEnumerable<Node> NodesWithinExtents(Vector2 bottomLeft, Vector2 topRight)
		{
			var start = WorldToGraph(bottomLeft);
			var end   = WorldToGraph(topRight);

			int xMin = start.First;
			int yMin = start.Second;

			int xMax = end.First;
			int yMax = end.Second;

			for (int x = xMin; x < xMax; x++)
			{
				for (int y = yMin; y < yMax; y++)
				{
					if (IsValidNode(x, y))
					{
						yield return _nodes[x][y];
					}
				}
			}
		}
	}
}
