/*
 * On cast, plays the cast effect and explodes every ball not owned by the caster's SpellTag,
 * wherever it is. Within Radius, it pushes other entities away from the spell and deals 999 damage
 * to enemy spells that are IDamagable. The spell destroys itself after one second.
 */
using UnityEngine;
using System.Linq;
using Staple;

namespace WandWars
{
	public class PushSpell : Spell
	{
		public float EntityPushMagnitude = 50;
		public float Radius = 10;

		public override void Cast()
		{
			PushBalls();
		}

		void PushBalls()
		{
			PlayCastEffect();

			var layerMask = (1 << UnitySettings.Layers.Player) | (1 << UnitySettings.Layers.Spells);
			var affectedObjects = Physics2D.OverlapCircleAll(transform.position, Radius, layerMask);
			// Iterates a copy, so changes to Ball.Balls during Explode don't affect the loop.
			var allBalls = Ball.Balls.ToList();

			// Radius doesn't limit this pass; only the overlap loop below uses it.
			foreach(var b in allBalls)
			{
				if(b.Owner == null || b.Owner.SpellTag != Owner.SpellTag)
				{
					b.Explode(Owner);
				}
			}

			foreach (var col in affectedObjects)
			{
				if (col.gameObject == Owner.Entity.gameObject)
					continue;

				// Balls were already handled above.
				if (col.CompareTag("Ball"))
					continue;

				if (col.gameObject.layer == UnitySettings.Layers.Player)
				{
					var e = col.GetComponent<GameEntity>();
					if (e != null)
					{
						e.ApplyForce(transform.GetDirection2D(e.transform) * EntityPushMagnitude);
					}
				}
				else if (col.gameObject.layer == UnitySettings.Layers.Spells)
				{
					var s = col.GetComponent<Spell>();
					if (s != null)
					{
						if (s.Owner == null || s.Owner.SpellTag != Owner.SpellTag)
						{
							var damagable = s as IDamagable;
							if (damagable != null)
								damagable.TakeDamage(999, gameObject);
						}
					}
				}
			}
			this.ExecuteAfter(1, ()=> { Destroy(gameObject); });
		}
	}
}
