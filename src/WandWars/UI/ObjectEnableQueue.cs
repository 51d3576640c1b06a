/*
 * Activates a list of objects in order, one after another, with a set wait after each. Each object
 * can also be switched off again after its own delay. Every object starts inactive in Awake and
 * again at each StartQueue. Disabling runs in separate coroutines, so it overlaps with later items
 * instead of holding up the sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
namespace WandWars
{
    public class ObjectEnableQueue : MonoBehaviour
    {
        [System.Serializable]
        public class QueueItem
        {
            public GameObject GameObject;
            public float SecondsToNextItem;
            public float DisableDelay;
            public bool Disable = true;
        }

        public List<QueueItem> Queue;
        void Awake()
        {
            DisableAll();
        }

        /// <summary>
        /// The returned coroutine ends after the last item's wait. Any disable delays still pending
        /// keep running after it ends.
        /// </summary>
        public Coroutine StartQueue()
        {
            DisableAll();
            return StartCoroutine(RunQueue());
        }

        IEnumerator RunQueue()
        {
            for (int i = 0; i < Queue.Count; i++)
            {
                QueueItem item = Queue[i];
                item.GameObject.SetActive(true);
                // The disable countdown starts only after this wait. An item with 1 s to next and
                // a 2 s disable delay is switched on at 0 and off at 3.
                yield return new WaitForSeconds(item.SecondsToNextItem);
                if (item.Disable)
                {
                    StartCoroutine(Delay(item));
                }
            }
        }

        IEnumerator Delay(QueueItem item)
        {
            yield return new WaitForSeconds(item.DisableDelay);
            item.GameObject.SetActive(false);
        }

        void DisableAll()
        {
            foreach (QueueItem item in Queue)
            {
                item.GameObject.SetActive(false);
            }
        }
    }
}
