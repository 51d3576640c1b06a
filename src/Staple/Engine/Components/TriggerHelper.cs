using System;
using UnityEngine;

namespace Staple
{
    /// <summary>Passes on the trigger contacts of the collider beside it to whoever listens.</summary>
    public class TriggerHelper : MonoBehaviour
    {
        public event Action<Collider2D> TriggerStay;

        public Collider2D TriggerCollider2D { get; private set; }

        private void Awake()
        {
            TriggerCollider2D = GetComponent<Collider2D>();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (TriggerStay != null)
            {
                TriggerStay(other);
            }
        }
    }
}
