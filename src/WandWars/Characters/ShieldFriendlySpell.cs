using UnityEngine;
using System.Linq;
using Staple;

namespace WandWars
{
	public class ShieldFriendlySpell : Spell
	{
		public override void Cast()
		{
			// To counteract weird scaling bullshit from the shot, that is actually not scaling bullshit.
			transform.SetParent(Caster.SpellsContainer);

			var shieldTarget = GetCandidate(Caster);

			if (shieldTarget != null)
			{
				// The caster gets the effect only once, even when it is its own candidate.
				if (shieldTarget != Caster)
				{
					CastEffectOnTarget(shieldTarget);
				}

				CastEffectOnTarget(Caster);

				// The shield is given only after CastDuration, and is skipped if the target no
				// longer exists by then.
				this.ExecuteAfter(CastDuration, () =>
				{
					if (shieldTarget != null)
						shieldTarget.GivePowerup("shield", false);
					Destroy(gameObject);
				});
			}
			else
			{
				Destroy(gameObject);
			}
		}

		void CastEffectOnTarget(GameEntity entity)
		{
			var effect = Scene.InstantiateInScene(CastEffectPrefab, entity.Feet.transform.position, Quaternion.identity) as GameObject;
			var follow = effect.GetOrAddComponent<TransformFollower>();
			follow.Target = entity.Feet;
			var spellEffect = effect.GetComponent<SpellEffect>();
			if (spellEffect != null)
			{
				// The effect follows the entity's Feet and lasts EffectDuration.
				spellEffect.TimeUntilDestruction = EffectDuration;
				spellEffect.SetEntity(entity);
			}
		}

		public override bool CanBeCastBy(GameEntity entity)
		{
			// Only casteable if has a valid candidate to shield-support.
			return GetCandidate(entity) != null;
		}

		/// <summary>
		/// Returns the first PlayerController with the caster's SpellTag and no shield; this may be
		/// the caster itself.
		/// </summary>
		GameEntity GetCandidate(GameEntity castingEntity)
		{
			for (int i = 0; i < EntityTracker.Instance.Entities.Count; i++)
			{
				var candidate = EntityTracker.Instance.Entities[i];
				if (candidate.SpellOwner.SpellTag == castingEntity.SpellOwner.SpellTag // if the target belongs to the caster
					&& !candidate.Inventory.PowerupStatus.Contains(PowerupStatus.Shield)// and it doesn't already have a shield
					&& candidate is PlayerController)// and its a player
				{
					return candidate; // return it
				}
			}

			return null; // otherwise return null
		}
	}
}
