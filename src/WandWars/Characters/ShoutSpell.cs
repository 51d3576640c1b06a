/*
 * Pushes balls and entities within Radius away from the spell. Balls get their NormalizedSpeed
 * multiplied and are sent outward; entities receive a force. The affectedObjects field records
 * each handled collider, so a repeated Cast on the same instance skips it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace WandWars
{
	public class ShoutSpell : Spell
	{
		public float EntityPushMagnitude = 50;
		public float BallPushMagnitude = 2;
		public float Radius = 10;

		List<Collider2D> affectedObjects = new List<Collider2D>();

		public override void Cast()
		{
			PushBalls();
		}

		void PushBalls()
		{
			var layerMask = (1 << UnitySettings.Layers.Player) | (1 << UnitySettings.Layers.Spells);
			// This local array shadows the field; this.affectedObjects is the list kept across
			// calls.
			var affectedObjects = Physics2D.OverlapCircleAll(transform.position, Radius, layerMask);
			foreach (var col in affectedObjects)
			{
				if (this.affectedObjects.Contains(col) || col.gameObject == Owner.Entity.gameObject)
					continue;

				if (col.CompareTag("Ball"))
				{
					var ball = col.GetComponent<Ball>();
					if (ball != null)
					{
						var dir = transform.GetDirection2D(ball.transform);
						// The scaled speed is truncated to an int: 3 * 2 gives 6, while 3 * 1.5 =
						// 4.5 gives 4.
						ball.NormalizedSpeed = (int)(ball.NormalizedSpeed * BallPushMagnitude);
						ball.SetDirection(dir);
					}
				}
				else if(col.gameObject.layer == UnitySettings.Layers.Player)
				{
					var e = col.GetComponent<GameEntity>();
					if (e != null)
					{
						e.ApplyForce(transform.GetDirection2D(e.transform) * EntityPushMagnitude);
					}
				}

				this.affectedObjects.Add(col);
			}
		}
	}
}
