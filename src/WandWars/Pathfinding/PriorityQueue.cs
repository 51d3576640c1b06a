/*
 * Priority queue of nodes for the pathfinding search. A SortedDictionary keyed by priority holds
 * one FIFO queue per exact priority value. Dequeue always takes from the lowest key. Nodes with
 * equal priority come out in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;

namespace WandWars
{
    public class PriorityQueue
    {
        #region Members
        /// <summary>
        /// Keys are exact floats, so 1.0 and 1.0000001 are separate buckets.
        /// </summary>
        private SortedDictionary<float, Queue<Node>> queuesByPriority = new SortedDictionary<float, Queue<Node>>();
        #endregion

        #region Methods
        public void Enqueue(float priority, Node value)
        {
            Queue<Node> queue = null;
            if (!queuesByPriority.TryGetValue(priority, out queue))
            {
                queue = new Queue<Node>();
                queuesByPriority.Add(priority, queue);
            }
            queue.Enqueue(value);
        }

        public Node Dequeue()
        {
            // will throw if there isn’t any first element!
            var pair = queuesByPriority.First();
            var v = pair.Value.Dequeue();
            // Removing the emptied bucket keeps IsEmpty correct and ensures First() never returns
            // an empty queue.
            if (pair.Value.Count == 0) // nothing left of the top priority.
                queuesByPriority.Remove(pair.Key);
            return v;
        }

        public bool IsEmpty
        {
            get { return !queuesByPriority.Any(); }
        }
        #endregion
    }
}
