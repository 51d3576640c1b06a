/*
 * Logic holding Duration and Scale settings. Its Use destroys only its own object.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class TimeStretchPowerup : PowerupLogic
	{
		public float Duration = 10.0f;
		public float Scale = 0.5f;

		public override void Use()
		{
			Destroy(gameObject);
		}
	}
}
