/*
 * Character that moves from per-step input and fires a single projectile after a wind-up;
 * abilities one to three start the same cast. The cast is refused while one is running or while
 * the avatar differs from the original. Ball-tagged sources deal no damage while the original
 * avatar is shown.
 */
using System.Collections;
using UnityEngine;

namespace WandWars
{
	public class Psychic : GameEntity, ICharacterActor
	{
		public bool Casting { get; private set; }

		[Header("Abilities")]
		public float CastTime = .1f;
		public float CastRecovery = .3f;
		public float ProjectileSpeed = 10;
		public Spell ProjectilePrefab;

		Vector2 moveDirection;

		public virtual void Move(Vector2 direction)
		{
			// Input is dropped while casting. Because FixedUpdate clears moveDirection each step,
			// the character stands still through wind-up and recovery.
			if (Casting)
				return;

			moveDirection = direction;

			if (direction != Vector2.zero)
				lastMoveDirection = direction;
		}

		public void AbilityOne()
		{
			StartCoroutine(CastProjectileAsync());
		}
		public void AbilityOneRelease() { }

		public void AbilityTwo() { AbilityOne(); }
		public void AbilityThree() { AbilityOne(); }
		public void AbilityThreeRelease() { }

		public void AbilityFour() { }

		IEnumerator CastProjectileAsync()
		{
			if (Casting || Avatar != OriginalAvatar)
				yield break;

			// Casting covers wind-up and recovery: .1 + .3 = .4s with the defaults.
			Casting = true;

			Avatar.AbilityOne();

			// Wait before shooting projectile.
			yield return new WaitForSeconds(CastTime);

			// Shoot projectile.
			var spell = InstantiateSpell(ProjectilePrefab);
			// Speed is set only when a DamagingProjectile is found on the spell or a child;
			// otherwise the prefab's speed stands.
			var projectile = spell.GetComponentInChildren<DamagingProjectile>();
			if (projectile != null)
				projectile.Speed = ProjectileSpeed;
			spell.Cast();

			// Wait for recovery.
			yield return new WaitForSeconds(CastRecovery);

			Casting = false;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Update movement.
			rigidbody2D.velocity += moveDirection * Speed * Time.fixedDeltaTime;

			moveDirection = Vector2.zero;
		}

		public override bool TakeDamage(int amount, GameObject damageSource)
		{
			// If the psychic is not in the sky above.
			if (Avatar == OriginalAvatar)
			{
				// Balls kinda go walk-through.
				if (damageSource.CompareTag("Ball"))
					return false;

				return base.TakeDamage(amount, damageSource);
			}
			else
			{
				return base.TakeDamage(amount, damageSource);
			}
		}

		protected override void Awake()
		{
			base.Awake();

			Inventory.Disabled = true;
		}

	}
}
