/*
 * A marker that stays in the static Spawns list while it is enabled and lists the directions a
 * turret placed there may face. In the editor it draws a sphere and a 2-unit line for each allowed
 * direction.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WandWars
{
	public class TurretSpawn : MonoBehaviour
	{
		public static List<TurretSpawn> Spawns = new List<TurretSpawn>();

		public Turret.TurretDirection[] AllowedDirections;

		private void OnEnable()
		{
			Spawns.Add(this);
		}

		private void OnDisable()
		{
			Spawns.Remove(this);
		}

		private void OnDrawGizmos()
		{
			// Gizmos are drawn only once AllowedDirections is assigned.
			if (AllowedDirections != null)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawSphere(transform.position, 0.2f);
                
				foreach (var dir in AllowedDirections)
				{
					Gizmos.DrawLine(transform.position, transform.position + Turret.DirectionVectors[dir].ToVector3() * 2f);
				}
			}
		}
	}
}
