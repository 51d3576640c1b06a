/*
 * Lightning bolt drawn by a TrailRenderer. Awake detaches it and puts the trail on the Foreground
 * layer. Each enable or Strike clears the trail, builds a random jagged path down to the spawn
 * point and steps through each node in 0.008 seconds, then shakes the camera.
 */
using System;
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
	public class Lightning : MonoBehaviour
	{
		private Vector3[] nodes;
		private TrailRenderer trailRenderer;

		public void Strike()
		{
			StartCoroutine(Effect());
		}

		private void Awake()
		{
			trailRenderer = GetComponent<TrailRenderer>();
			trailRenderer.sortingLayerName = "Foreground";
			transform.SetParent(null);
		}

		private void OnEnable()
		{
			StartCoroutine(Effect());
		}

		private IEnumerator Effect()
		{
			trailRenderer.Reset(this);

			nodes = CreateRandomNodes();
			transform.position = nodes[0];
			foreach(var node in nodes)
			{
				yield return StartCoroutine(transform.MoveTo(node, 0.008f));
			}
			CameraController.Camera.Shake(0.9f, 0.25f, speed: 25);
		}

		private Vector3[] CreateRandomNodes()
		{
			// Int overload, so 5 to 9 nodes.
			var cnt = UnityEngine.Random.Range(5, 10);
			Vector3[] nodes = new Vector3[cnt];
			// Start sits at x 0, 15 units above the end; e.g. a position of (3,2) gives (0,17).
			nodes[0] = transform.position + new Vector3(-transform.position.x, 15);
			nodes[cnt - 1] = transform.position;
			Vector2 direction = -Vector2.up;
			for(int i = 1; i < cnt - 1; i++)
			{
				// Odd steps turn by 0 to 4 times 7 degrees and even steps by -5 to -1 times 7, so
				// the path zigzags; the last node is fixed at the spawn point whatever the walk
				// reached.
				int maxDirection = IsOdd(i) ? UnityEngine.Random.Range( 0, 5)  : UnityEngine.Random.Range(-5, 0);
				direction = direction.Rotate(maxDirection * 7);
				float dist = UnityEngine.Random.Range(1.5f, 3f);
				nodes[i] = nodes[i - 1] + (direction.ToVector3() * dist);
			}
			return nodes;
		}

		private static bool IsOdd(int value)
		{
			return value % 2 != 0;
		}
	}
}
