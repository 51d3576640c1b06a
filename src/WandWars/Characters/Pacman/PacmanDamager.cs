/*
 * Trigger-based kill box that deals 1 damage to any IDamagable entering it, except its own parent.
 * It raises DamageDealt only when TakeDamage reports a kill. Owner comes from the parent entity at
 * Start.
 */
using System;
using UnityEngine;

namespace WandWars
{
	public class PacmanDamager : Spell
	{
		public Action<IDamagable> DamageDealt;
		IDamagable parentDamagable;

		void Start()
		{
			parentDamagable = GetComponentInParent<IDamagable>();

			var parentEntity = GetComponentInParent<GameEntity>();
			if (parentEntity != null)
				Owner = parentEntity.SpellOwner;
		}

		void OnTriggerEnter2D(Collider2D col)
		{
			var damagable = col.GetComponent<IDamagable>();

			if (damagable != null && damagable != parentDamagable)
			{
				var killed = damagable.TakeDamage(1, gameObject);
				if(killed && DamageDealt != null)
					DamageDealt(damagable);
			}
		}
	}
}
