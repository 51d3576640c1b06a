/*
 * Test component that steers a PlayerController with an AIPathingAgent. It configures the agent
 * one frame after Start, using the controller's collider centre as its position. Go requests a
 * path to a location and calls MoveOnPath each frame until the agent reports that it is at the
 * target node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class TestNavAgent : MonoBehaviour
    {
        #region Members
        private PlayerController playerController;
        private AIPathingAgent pathingAgent;
        public float PathNodeReachedThreshold = 0.5f;

        private List<Vector3> pointsToDraw = new List<Vector3>();
        #endregion

        #region Unity
        private void Awake()
        {
            playerController = GetComponent<PlayerController>();
            pathingAgent = this.GetOrAddComponent<AIPathingAgent>();
        }
        private IEnumerator Start()
        {
            // The one-frame wait comes before the agent is configured with this controller.
            yield return null;
            pathingAgent.Configure(playerController, () => playerController.ColliderCenter);
        }
        #endregion

        #region Methods
        private IEnumerator Go(Vector3 location)
        {
            pointsToDraw.Clear();
            // When no path is found, CurrentPath is checked for null and Go ends at once.
            pathingAgent.FindPath(location);

            if (pathingAgent.CurrentPath != null)
            {
                pointsToDraw = pathingAgent.CurrentPath;
                if (pointsToDraw != null)
                {
                    Debug.Log(pointsToDraw.Count);
                    while (!pathingAgent.IsAtTargetNode)
                    {
                        pathingAgent.MoveOnPath();
                        yield return null;
                    }
                }
            }
        }
        #endregion

    }
}
