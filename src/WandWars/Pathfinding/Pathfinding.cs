/*
 * Keeps a grid of pathfinding nodes over the PlayArea's player rectangle and answers path queries
 * on it. On Start, BuildGraph creates a NodeGraph from every blocking or lethal tile type.
 * FindPath and FindRandomPath turn world positions into nodes and run an A* search, returning a
 * PathfindingResult. Tile changes queue up through QueueTileUpdate and are applied in one batch in
 * LateUpdate. After that the queued actions run and GraphUpdated fires.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using WandWars;

namespace WandWars
{
    [RequireComponent(typeof(PlayArea))]
    public class Pathfinding : SingletonBehaviour<Pathfinding>
    {
        public const float NodeReachedThreshold = 0.5f; // How close to an AI should get to a node for him to count as "there"
        public const float NodeDistance = 0.5f; // Size of the nodes

        /// <summary>
        /// Raised after each batch of node updates.
        /// </summary>
        public static Action GraphUpdated;
        public bool DebugGraph = false;
        public bool DebugWanderability = false;
        public bool DebugDanger = false;
        public Color WanderableColor;
        public Color DangerColor;
        public Color NormalColor = Color.white;
        /// <summary>
        /// Tiles and callbacks gathered during the frame. UpdateNodes clears both after passing
        /// them to the graph.
        /// </summary>
        private List<Tile> tilesToUpdate = new List<Tile>();
        private List<Action> actionsAfterUpdate = new List<Action>();

        public NodeGraph NodeGraph
        {
            get;
            private set;
        }

        private void Start()
        {
            BuildGraph();
        }

        public void BuildGraph()
        {
            var playArea = GetComponent<PlayArea>();
            // Node counts round down. For example, a width of 17.3 gives 34 columns.
            var gridWidth = Mathf.FloorToInt(playArea.PlayerRectangle.width / NodeDistance);
            var gridHeight = Mathf.FloorToInt(playArea.PlayerRectangle.height / NodeDistance);
            var tiles = TileMap.Tiles[TileType.Collider]
                .Union(TileMap.Tiles[TileType.Destructible])
                .Union(TileMap.Tiles[TileType.GlassCollider])
                .Union(TileMap.Tiles[TileType.DestructibleTreasure])
                .Union(TileMap.Tiles[TileType.Lethal])
                .Union(TileMap.Tiles[TileType.MovingCollider])
                .Union(TileMap.Tiles[TileType.MovingGlassCollider]);

            // The pivot snaps down to a multiple of NodeDistance. For example, x = -8.7 becomes
            // floor(-17.4) × 0.5 = -9.0.
            var pivot = new Vector3(Mathf.Floor(playArea.PlayerRectangle.x / NodeDistance) * NodeDistance, Mathf.Floor(playArea.PlayerRectangle.y / NodeDistance) * NodeDistance);
            NodeGraph = new NodeGraph(pivot, gridWidth, gridHeight, 0.5f, tiles);
        }

        public void QueueTileUpdate(params Tile[] tiles)
        {
            tilesToUpdate.AddRange(tiles);
        }

        /// <summary>
        /// Queued actions run only on a frame when tiles were also queued. LateUpdate checks the
        /// tile list alone.
        /// </summary>
        public void QueueActionAfterTileUpdate(Action action)
        {
            actionsAfterUpdate.Add(action);
        }

        public PathfindingResult FindPath(Vector3 start, Vector3 end)
        {
            return FindPath(NodeGraph.GetNode(start), NodeGraph.GetNode(end));
        }

        public Vector3? FindRandomLocation()
        {
            var node = FindRandomNode();
            if (node != null)
            {
                return NodeGraph.GraphToWorld(node);
            }
            return null;
        }

        public PathfindingResult FindRandomPath(Vector3 start)
        {
            // The goal is a random passable node. A null goal comes back as UnreachableGoal.
            return FindPath(NodeGraph.GetNode(start), FindRandomNode());
        }

        private PathfindingResult FindPath(Node startNode, Node endNode)
        {
            var pathResult = new PathfindingResult();
            if (startNode == null)
            {
                pathResult.ResultType = PathfindingResultType.UnreachableStart;
            }
            else if (endNode == null || !endNode.Passable || !endNode.Neighbours.Any()) // The goal node may not be reachable
            {
                pathResult.ResultType = PathfindingResultType.UnreachableGoal;
            }
            // The search runs only when neither check above set a result type.
            if (pathResult.ResultType == PathfindingResultType.None)
            {
                var ast = new AStarSearch(NodeGraph, startNode, endNode);
                // GoalNotReached means A* ended at another node, presumably one near the goal.
                // DistanceFromGoal gives the world distance between the two.
                if (endNode == ast.ActualEnd)  // We found the goal
                {
                    pathResult.ResultType = PathfindingResultType.GoalFound;
                }
                else  // We couldn't find the real node, but found one close to it
                {
                    pathResult.ResultType = PathfindingResultType.GoalNotReached;
                }
                pathResult.DistanceFromGoal = Vector3.Distance(NodeGraph.GraphToWorld(ast.ActualEnd), NodeGraph.GraphToWorld(endNode));
                pathResult.Path = ast.Path();
                pathResult.Node = ast.ActualEnd;
            }
            return pathResult;
        }

        public Node FindRandomNode()
        {
            // Up to 20 random cells are tried. The method returns the first passable node, or null
            // when none is found.
            const int maxTries = 20;

            Node targetNode = null;
            int currentTry = 0;
            do
            {
                // Random.Range with ints excludes the maximum, so indices stay within 0..Width-1
                // and 0..Height-1.
                int randomX = UnityEngine.Random.Range(0, NodeGraph.Width);
                int randomY = UnityEngine.Random.Range(0, NodeGraph.Height);

                if (NodeGraph.IsValidNode(randomX, randomY))
                {
                    targetNode = NodeGraph.Nodes[randomX][randomY];
                }
                currentTry++;
                if (targetNode != null && targetNode.Passable) break;
            } while (currentTry < maxTries);
            // A node picked on an earlier try can still be impassable, so passability is checked
            // again here.
            return targetNode != null && targetNode.Passable ? targetNode : null;
        }

        #region Unity
        void LateUpdate()
        {
            if (tilesToUpdate.Count > 0)
            {
                UpdateNodes();
            }
        }
        private void UpdateNodes()
        {
            NodeGraph.UpdateNodes(tilesToUpdate, actionsAfterUpdate);
            tilesToUpdate.Clear();
            actionsAfterUpdate.Clear();

            if (GraphUpdated != null)
            {
                GraphUpdated();
            }
        }
        #endregion
    }

    public class PathfindingResult
    {
        public PathfindingResultType ResultType;
        public List<Vector3> Path;
        /// <summary>
        /// Stays infinite when no search ran, that is, for an unreachable start or goal.
        /// </summary>
        public float DistanceFromGoal = Mathf.Infinity;
        public Node Node;
    }
}
