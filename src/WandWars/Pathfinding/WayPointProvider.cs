/*
 * Registers one provider per WayPointType in a static dictionary while it is enabled, and caches
 * the WayPoints below it in hierarchy order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{

    /// <summary>
    /// Collects its child waypoints and registers itself by waypoint type
    /// </summary>
    public class WayPointProvider : MonoBehaviour
    {
        #region Members
        public WayPointType Type;
        /// <summary>
        /// Not saved by Unity. It is filled only in Awake.
        /// </summary>
        [System.NonSerialized]
        public WayPoint[] WayPoints;

        /// <summary>
        /// Static, so entries remain across scene loads until the provider is disabled.
        /// </summary>
        public static Dictionary<WayPointType, WayPointProvider> All = new Dictionary<WayPointType, WayPointProvider>();
        #endregion

        #region Unity
        private void Awake()
        {
            WayPoints = GetComponentsInChildren<WayPoint>();
        }
        private void OnEnable()
        {
            // Dictionary.Add throws ArgumentException if another enabled provider already holds
            // this Type.
            All.Add(Type, this);
        }
        private void OnDisable()
        {
            All.Remove(Type);
        }
        #endregion
    }
}
