/*
 * Steers one character across the shared pathfinding node graph. It either follows a computed list
 * of world points or walks movement patterns around a wanderable target node. Configure must run
 * first: it supplies the actor and a position getter, and until that getter exists Update never
 * changes the current node. Each frame Update refreshes the node under the character and re-plans
 * to TargetNode while no path is held, and the owner calls MoveOnPath or Wander to issue
 * Actor.Move. Searches share a per-second budget counter that Update drains by frame time, and a
 * coroutine toggles short wander pauses.
 */
namespace WandWars
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Staple;
    using UnityEngine;

    public class AIPathingAgent : MonoBehaviour
    {
        public const float PathfindingNodeReachedThreshold = 0.5f;
        public const float MinWanderingSmoothSpeed         = 5;
        public const float MaxWanderingSmoothSpeed         = 65;

        /// <summary>
        /// Budget added to currentPathFindPerSecond by each search; every search entry point skips
        /// its work while that counter is above 1.
        /// </summary>
        private const float pathFindingRate = 0;

        public bool CinematicMode;

        public Func<Vector3> GetCurrentPosition;

        public FloatRange WanderPauseDuration = new FloatRange(.3f, 1.5f);

        private List<Vector3> currentPath;

        private int     currentPathIndex;
        private Vector3 currentPathTarget;

        private Node currentNode;

        private int  wanderPathIndex;
        private bool wanderingPaused;

        private float closeWanderPointTime;
        private float currentPathFindPerSecond;
        private float wanderNodeTime;

        private GameEntity entity;

        /// <summary>
        /// Random value in [0, 1] drawn on enable and passed as the last argument of Auto.Wave in
        /// SmoothMoveTowards.
        /// </summary>
        private float smoothSpeedOffset;

        /// <summary>
        /// Offsets of the current movement pattern, added to TargetNode's world position; null
        /// until Wander picks one and again after a pattern is finished.
        /// </summary>
        private Vector2[] wanderingPath;

        public ICharacterActor Actor { get; set; }

        public List<Vector3> CurrentPath => currentPath;

        public Node TargetNode { get; set; }

        public Node CurrentNode => currentNode;

        /// <summary>
        /// Reference comparison, so it is true right after Configure and changes as the agent moves
        /// or a search sets a new target.
        /// </summary>
        public bool IsAtTargetNode => TargetNode == currentNode;

        private void OnEnable()
        {
            Pathfinding.GraphUpdated += OnPathfindingGraphUpdated;

            smoothSpeedOffset = UnityEngine.Random.value;

            // Start coroutine for pausing wandering
            StartCoroutine(WanderingPausing());
        }

        private void OnDisable()
        {
            Pathfinding.GraphUpdated -= OnPathfindingGraphUpdated;
        }

        public void Configure(ICharacterActor actor, Func<Vector3> positionGetter)
        {
            Actor              = actor;
            GetCurrentPosition = positionGetter;

            entity = Actor as GameEntity;

            SetCurrentNode();

            // Update re-plans to TargetNode whenever no path is held, so at first it only targets
            // the spot the agent already stands on.
            TargetNode = currentNode;
        }

        /// <summary>
        /// Plans in two legs. The first is the cheapest route to the nearest node whose danger for
        /// this entity's spell tag is under the threshold. The second runs on from there to another
        /// such node more than 4 world units away. Both legs are joined into currentPath and
        /// TargetNode ends at the second leg's end. Either leg can stop at the 6 ms search limit,
        /// in which case its end is just the last node expanded.
        /// </summary>
        public void FindSafeNode(float dangerThreshold)
        {
            if (currentPathFindPerSecond > 1)
            {
                return;
            }
            currentPathFindPerSecond += pathFindingRate;

            Node start = currentNode;

            AStarSearch route = new AStarSearch(Pathfinding.Instance.NodeGraph, start, n => n.DangerValue(entity.SpellOwner.SpellTag) < dangerThreshold);

            currentPathIndex = 0;
            currentPath      = route.Path();

            TargetNode = route.ActualEnd;

            route = new AStarSearch(Pathfinding.Instance.NodeGraph, TargetNode, n => n.DangerValue(entity.SpellOwner.SpellTag)       < dangerThreshold
                                                                                     && Vector2.Distance(n.WorldPosition, TargetNode.WorldPosition) > 4);

            // The second leg starts at the first leg's end point, so that point appears twice and
            // MoveOnPath spends one extra frame stepping past it.
            currentPath.AddRange(route.Path());

            TargetNode = route.ActualEnd;
        }

        public void FindClosestWanderableNode()
        {
            if (currentPathFindPerSecond > 1)
            {
                return;
            }
            currentPathFindPerSecond += pathFindingRate;

            Node start = currentNode;

            // The trailing 0 is the spell tag handed to the cost function, so spell danger is
            // added for every node whose SpellTagMask is not 0.
            AStarSearch route = new AStarSearch(Pathfinding.Instance.NodeGraph, start, n => n.Wanderable, 0);

            currentPathIndex = 0;
            currentPath      = route.Path();

            TargetNode = route.ActualEnd;
        }

        public bool FindRandomWanderableNode()
        {
            // The list holds nodes that can become wanderable; a picked node that is not
            // wanderable now gets no search and the method returns false.
            var randomNode = Pathfinding.Instance.NodeGraph.PotentiallyWanderableNodes.PickRandom();

            if (randomNode != null)
            {
                if (randomNode.Wanderable)
                {
                    return FindPath(randomNode.WorldPosition);
                }
            }

            return false;
        }

        public bool FindRandomPath()
        {
            var randomLocation = Pathfinding.Instance.FindRandomLocation();

            if (randomLocation != null)
            {
                return FindPath(randomLocation.Value);
            }

            return false;
        }

        /// <summary>
        /// The target is recorded even when the budget skips the search. A failed search clears
        /// currentPath, so Update retries towards the unchanged TargetNode on later frames, while a
        /// skipped search leaves the old path in place. Both cases return false.
        /// </summary>
        public bool FindPath(Vector3 target)
        {
            currentPathTarget = target;

            if (currentPathFindPerSecond <= 1)
            {
                currentPathFindPerSecond += pathFindingRate;

                PathfindingResult result = Pathfinding.Instance.FindPath(GetCurrentPosition(), currentPathTarget);

                if (result.ResultType == PathfindingResultType.GoalFound)
                {
                    currentPathIndex = 0;
                    currentPath      = result.Path;
                    TargetNode       = result.Node;

                    return true;
                }
                else
                {
                    currentPath = null;
                }
            }


            return false;
        }

        /// <summary>
        /// Returns true while wandering is in progress, including paused and dwelling frames. It
        /// returns false when TargetNode is null or not wanderable, or when a whole pattern has
        /// been walked; the next call then picks a fresh pattern. Example: with a target at (10, 4)
        /// and offsets (0, 0), (1, 0), the agent heads to (10, 4), then to (11, 4), advancing when
        /// within 0.5 units.
        /// </summary>
        public bool Wander(float nodeChangeTime)
        {
            if (TargetNode != null && TargetNode.Wanderable)
            {
                if (wanderingPaused)
                {
                    return true;
                }

                // May swap TargetNode for a wanderable neighbour before offsets are applied, so
                // the pattern's anchor can jump mid-walk.
                RandomizeTargetNode(nodeChangeTime);

                if (wanderingPath == null)
                {
                    wanderingPath = Game.GlobalResources.AIMovementPatterns.PatternList.PickRandom().Path;
                }

                if (wanderPathIndex < wanderingPath.Length)
                {
                    // Two consecutive pattern points closer than 0.25 units act as a dwell: no
                    // move is issued and the index advances only once 0.2 seconds have built up.
                    if (wanderPathIndex < wanderingPath.Length - 1 && Vector2.Distance(wanderingPath[wanderPathIndex], wanderingPath[wanderPathIndex + 1]) < .25f)
                    {
                        closeWanderPointTime += Time.deltaTime;

                        if (closeWanderPointTime > .2f)
                        {
                            wanderPathIndex++;
                            closeWanderPointTime = 0;
                        }

                        return true;
                    }

                    Vector2 pos = new Vector2(TargetNode.WorldX, TargetNode.WorldY);

                    Vector3 targetPos = pos + wanderingPath[wanderPathIndex];

                    if (Vector2.Distance(targetPos, GetCurrentPosition()) > PathfindingNodeReachedThreshold)
                    {
                        SmoothMoveTowards(GetCurrentPosition().GetDirection2D(targetPos));
                    }
                    else
                    {
                        // On reaching a point the agent turns towards the next one in the same
                        // frame, so movement does not stall for a frame.
                        wanderPathIndex++;

                        if (wanderPathIndex < wanderingPath.Length)
                        {
                            SmoothMoveTowards(((Vector2)GetCurrentPosition()).GetDirection2D(pos + wanderingPath[wanderPathIndex]));
                        }
                        else
                        {
                            wanderPathIndex = 0;

                            wanderingPath = null;

                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        private void RandomizeTargetNode(float nodeChangeTime)
        {
            wanderNodeTime += Time.deltaTime;

            // When no neighbour is wanderable the timer is not reset, so the shuffle is retried
            // every frame until one is found.
            if (wanderNodeTime > nodeChangeTime)
            {
                foreach (var node in TargetNode.Neighbours.ToArray().Shuffle())
                {
                    if (node.Wanderable)
                    {
                        TargetNode     = node;
                        wanderNodeTime = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true while a path is held and unfinished. It also returns true while player
        /// input is off outside cinematic mode, which holds the agent still without advancing the
        /// path. It returns false when there is no path or its last point was reached.
        /// </summary>
        public bool MoveOnPath()
        {
            if (!PlayerInput.Enabled && !CinematicMode)
            {
                return true;
            }

            if (currentPath != null && currentPathIndex < currentPath.Count)
            {
                Vector3 targetPos = currentPath[currentPathIndex];

                if (Vector2.Distance(targetPos, GetCurrentPosition()) > PathfindingNodeReachedThreshold)
                {
                    Actor.Move(GetCurrentPosition().GetDirection2D(targetPos));
                }
                else
                {
                    currentPathIndex++;

                    if (currentPathIndex < currentPath.Count)
                    {
                        Actor.Move(GetCurrentPosition().GetDirection2D(currentPath[currentPathIndex]));
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Any graph change triggers an immediate re-plan to the current target, subject to the
        /// same search budget.
        /// </summary>
        private void OnPathfindingGraphUpdated()
        {
            FindPath(TargetNode.WorldPosition);
        }

        private void Update()
        {
            SetCurrentNode();

            if (currentPath == null)
            {
                if (TargetNode != null)
                {
                    if (TargetNode.Passable)
                    {
                        FindPath(TargetNode.WorldPosition);
                    }
                }
            }

            currentPathFindPerSecond -= Mathf.Max(0, Time.deltaTime);
        }

        private void SetCurrentNode()
        {
            if (GetCurrentPosition == null)
            {
                return;
            }

            Node result = Pathfinding.Instance.NodeGraph.GetNode(GetCurrentPosition());

            // Off-grid positions give null, in which case the last known node is kept.
            currentNode = result ?? currentNode;
        }

        private void SmoothMoveTowards(Vector2 direction)
        {
            // Turns the last move direction towards the wanted one by at most the Auto.Wave value
            // times frame time, in radians. A maxMagnitudeDelta of 0 keeps the length of the last
            // move direction.
            Actor.Move((Vector2)Vector3.RotateTowards(entity.LastMoveDirection, direction, Auto.Wave(4, 5, MaxWanderingSmoothSpeed, smoothSpeedOffset) * Time.deltaTime, 0f));
        }

        private IEnumerator WanderingPausing()
        {
            while (true)
            {
                // Cycle: wander normally for 1.5 to 5 seconds, then pause for a time drawn from
                // WanderPauseDuration, repeated for as long as the coroutine runs.
                yield return new WaitForSeconds(UnityEngine.Random.Range(1.5f, 5f));

                wanderingPaused = true;

                yield return new WaitForSeconds(WanderPauseDuration.PickRandom());

                wanderingPaused = false;
            }
        }
    }
}
