using System.Collections.Generic;
using System.Linq;

namespace WandWars
{
    public class PriorityQueue
    {
        #region Members
        private SortedDictionary<float, Queue<Node>> list = new SortedDictionary<float, Queue<Node>>();
        #endregion

        #region Methods
        public void Enqueue(float priority, Node value)
        {
            Queue<Node> qs = null;
            if (!list.TryGetValue(priority, out qs))
            {
                qs = new Queue<Node>();
                list.Add(priority, qs);
            }
            qs.Enqueue(value);
        }

        public Node Dequeue()
        {
            // will throw if there isn’t any first element!
            var pair = list.First();
            var v = pair.Value.Dequeue();
            if (pair.Value.Count == 0) // nothing left of the top priority.
                list.Remove(pair.Key);
            return v;
        }

        public bool IsEmpty
        {
            get { return !list.Any(); }
        }
        #endregion
    }
}
