/*
 * Draws a waypoint gizmo, with a line to the next sibling, so that sibling order under a parent
 * shows the route.
 */
using UnityEngine;

namespace WandWars
{
    /// <summary>
    /// This represents an AI waypoint
    /// </summary>
    public class WayPoint : MonoBehaviour
    {
        #region Unity
        void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawCube(transform.position, Vector3.one * 0.3f);
            // The line goes to the next sibling, and the last child draws none. A parent transform
            // is required.
            var myIndex = transform.GetSiblingIndex();
            if (myIndex < transform.parent.childCount - 1)
            {
                var nextPoint = transform.parent.GetChild(myIndex + 1);
                Gizmos.DrawLine(transform.position, nextPoint.position);
            }
        }
        #endregion
    }
}
