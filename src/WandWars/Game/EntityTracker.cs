/*
 * Holds the tracked entities, arcane shots and dangers for the AI. Each frame Update first clears
 * the danger marks it left on pathfinding nodes. It then marks every node inside each danger's
 * extents for the next PredictionTime seconds. Node danger values therefore reflect only this
 * frame's dangers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class EntityTracker : SingletonBehaviour<EntityTracker>
    {
        // how far ahead (in seconds) the AI looks at moving entities and dangers
        private const float PredictionTime = 0.5f;

        private readonly List<IDanger> dangers = new List<IDanger>();
        /// <summary>
        /// The nodes marked last frame, kept so only they need clearing.
        /// </summary>
        private readonly List<Node> dangerNodes = new List<Node>();

        public List<GameEntity> Entities { get; private set; } = new List<GameEntity>();

        public List<ArcaneShot> ArcaneShots { get; private set; } = new List<ArcaneShot>();

        public void Add(GameEntity entity)
        {
            Entities.Add(entity);
        }

        public void Remove(GameEntity entity)
        {
            Entities.Remove(entity);
        }

        public void AddDanger(IDanger danger)
        {
            dangers.Add(danger);
        }

        public void RemoveDanger(IDanger danger)
        {
            dangers.Remove(danger);
        }

        public Vector3? GetPredictedPosition(GameEntity entity)
        {
            // Untracked or null entities have no prediction.
            if (entity == null || !Entities.Contains(entity))
            {
                return null;
            }

            // A center of (0,0) moving at (2,0) gives (1,0) after 0.5 s.
            return entity.ColliderCenter + (Vector3)(entity.Velocity * PredictionTime);
        }

        private void Update()
        {
            // Clearing comes before the graph check, so marks do not linger when there is no
            // graph.
            for (int i = 0; i < dangerNodes.Count; i++)
            {
                dangerNodes[i].SpellDangerValue = 0f;
                dangerNodes[i].SpellTagMask = 0;
            }
            dangerNodes.Clear();

            Pathfinding pathfinding = SingletonBehaviour<Pathfinding>.Instance;
            if (pathfinding == null || pathfinding.NodeGraph == null)
            {
                return;
            }

            for (int i = 0; i < dangers.Count; i++)
            {
                IDanger danger = dangers[i];
                foreach (var extent in danger.GetDangerExtentsIn(PredictionTime))
                {
                    foreach (Node node in pathfinding.NodeGraph.NodesWithinExtents(extent.First, extent.Second))
                    {
                        node.SpellDangerValue = 1f;
                        // Or-ing lets a node carry the tags of several dangers. A node in two
                        // extents is listed twice, which clearing handles without harm.
                        node.SpellTagMask |= danger.SpellTag;
                        dangerNodes.Add(node);
                    }
                }
            }
        }
    }
}
