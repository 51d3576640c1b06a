/*
 * A marker component that calls its Destroyed callback with itself when its GameObject is
 * destroyed, so a spawner can count live instances.
 */
using System;
using UnityEngine;

namespace WandWars
{
	public class TimedPrefabSpawnable : MonoBehaviour
	{
		public Action<TimedPrefabSpawnable> Destroyed;

		private void OnDestroy()
		{
			// The null check means no callback runs when no listener is attached.
			if (Destroyed != null)
			{
				Destroyed(this);
			}
		}
	}
}
