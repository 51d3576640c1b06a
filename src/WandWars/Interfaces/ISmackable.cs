/*
 * Anything that receives a smack, a force vector from a source object.
 */
using UnityEngine;

namespace WandWars
{
    public interface ISmackable
    {
        GameObject gameObject { get; }

        bool ReceiveSmack(Vector2 force, GameObject source);
    }
}
