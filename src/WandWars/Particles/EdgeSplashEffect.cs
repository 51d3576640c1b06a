/*
 * Pooled splash that recycles itself Duration seconds after each enable.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class EdgeSplashEffect : MonoBehaviour
	{
		public float Duration = 0.1f;

		private void OnEnable()
		{
			this.ExecuteAfter(Duration, Recycle);
		}

		private void Recycle()
		{
			gameObject.Recycle();
		}
	}
}
