/*
 * Holds one setting, BallShowDelay, a float the Unity inspector can set.
 */
using UnityEngine;

namespace WandWars
{
    public class BallSpawnEffect : MonoBehaviour
    {
        public float BallShowDelay;
    }
}
