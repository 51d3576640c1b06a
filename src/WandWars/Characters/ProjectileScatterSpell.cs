/*
 * Fires NumberOfVolleys volleys of projectiles spread across SpreadAngle around a base angle, with
 * optional shuffling, alternating order, per-shot delays, muzzle flash and caster knockback. Awake
 * picks the projectile count and derives CastDuration from it. When there is a caster, a second
 * coroutine keeps the spell at its cast-time offset from the caster, or destroys it once the
 * caster is gone. The spell destroys itself 0.5s after the last volley.
 */
using System;
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars
{
	public class ProjectileScatterSpell : Spell
	{
		public int NumberOfVolleys = 1;
		public float StartingRadius = .5f;

		[Header("Projectile Spell")]
		public FiringMode Mode;
		public StartAngle StartingAngle;


		public float TimeBetweenVolleys;

		public bool AlternateStartDirection;

		/// <summary>
		/// Rolled once in Awake into numberOfProjectiles, so every volley of one cast uses the same
		/// count.
		/// </summary>
		public FloatRange NumberOfProjectiles;
		public Spell ProjectilePrefab;
		int numberOfProjectiles;

		[Range(0, 360f)]
		public float SpreadAngle = 10;

		public float SprayRadius;

		[Range(0, 360f)]
		public float CustomStartAngle = 0;

		public float TimeBetweenBullets = .1f;

		public float Speed;
		public float Knockback;

		[Header("Set this shit or timing is fuckd")]
		public float CorrectedCastDurationPerVolley;

		[Space]

		public AudioClip SoundPerProjectile;
		public GameObject MuzzleFlash;

		public AudioClip CastSound;

		/// <summary>
		/// Captured in Cast and reapplied every frame by CasterCheck.
		/// </summary>
		Vector3 offsetFromCaster;

		public enum FiringMode
		{
			Consecutive,
			RandomSpray
		}

		public enum StartAngle
		{
			FiringDirection,
			RandomNormalized,
			Random,
			Custom,
		}

		void Awake()
		{
			numberOfProjectiles = NumberOfProjectiles.PickRandomInt();
			// Example: 5 projectiles .1s apart, .2s between volleys, .1 correction and 2 volleys
			// gives ((.5) + .2 + .1) * 2 = 1.6s.
			CastDuration = ((TimeBetweenBullets * numberOfProjectiles) + TimeBetweenVolleys + CorrectedCastDurationPerVolley) * NumberOfVolleys;
			EffectDuration = CastDuration;
		}

		public override void Cast()
		{
			StartCoroutine(CastAsync());

			if (Caster != null)
			{
				// Cache the starting position relative to the caster, so it can be updated every frame to follow them.
				offsetFromCaster = transform.position - Caster.transform.position;
				// Following starts only if a caster existed at cast time.
				StartCoroutine(CasterCheck());

			}
		}

		IEnumerator CastAsync()
		{
			yield return new WaitForSeconds(.02f);

			for (int v = 0; v < NumberOfVolleys; v++)
			{
				SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(CastSound, transform.position, 1, 1);

				// Calculate angular increment for the projectiles.
				var startDirectionAngle = Direction.ToAngle();


				// The base angle is the facing direction unless overridden. Random uses the int
				// overload, so it gives 0 to 359. RandomNormalized picks one of eight 45-degree
				// steps, 0 to 315, and Custom uses CustomStartAngle.
				if (StartingAngle == StartAngle.Random)
				{
					startDirectionAngle = UnityEngine.Random.Range(0, 360);
				}
				else if (StartingAngle == StartAngle.RandomNormalized)
				{
					startDirectionAngle = UnityEngine.Random.Range(0, 8) * 45;
				}
				else if (StartingAngle == StartAngle.Custom)
				{
					startDirectionAngle = CustomStartAngle;
				}

				float angularIncrement = 0;
				// Up to 180 degrees, shots sit on both edges of the spread, with n-1 gaps. Above
				// that there are n gaps, so a full 360 ring doesn't repeat an angle. For example,
				// 10 degrees with 3 shots gives base -5, base, base +5, and 360 with 4 gives
				// 90-degree steps.
				if (numberOfProjectiles > 1)
				{
					if (SpreadAngle <= 180)
					{
						angularIncrement = SpreadAngle / (numberOfProjectiles - 1);
					}
					else
					{
						angularIncrement = SpreadAngle / (numberOfProjectiles);
					}

				}


				var startAngle = startDirectionAngle - SpreadAngle / 2;
				var angles = new float[numberOfProjectiles];
				for (int i = 0; i < angles.Length; i++)
				{
					angles[i] = startAngle + angularIncrement * i;
				}
				// Shuffling changes only the firing order, not the set of angles.
				if (Mode == FiringMode.RandomSpray)
					angles = RandomUtility.Shuffle(angles);
				// Volleys 0, 2, 4 and so on fire in reverse order.
				if (AlternateStartDirection && (v % 2) == 0)
					Array.Reverse(angles);

				for (int i = 0; i < angles.Length; i++)
				{
					// Determine the direction of the projectile.
					var direction = MathUtils.DegToVector2(angles[i]);

					// Spawn the projectile.
					Spell projectile = null;
					// Each shot starts between StartingRadius and StartingRadius + SprayRadius
					// from the centre.
					var radius = StartingRadius + UnityEngine.Random.Range(0, SprayRadius);
					if(Owner.Entity != null)
					{
						projectile = Owner.Entity.InstantiateSpell(ProjectilePrefab, direction * radius);
					}
					else
					{
						projectile = Scene.InstantiateInScene<Spell>(ProjectilePrefab, (transform.position.ToVector2() + direction * radius), Quaternion.identity);
					}
					
					// A Speed of 0 or less keeps the prefab's own projectile speed.
					if (Speed > 0 && projectile is DamagingProjectile)
						(projectile as DamagingProjectile).Speed = Speed;
					projectile.Owner = Owner;
					projectile.Direction = direction;

					projectile.Cast();

					SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(SoundPerProjectile, transform.position, 1, 1);

					// With a delay, each shot gets its own flash, knockback along its direction
					// and wait. With no delay, the volley fires in one frame, followed by one
					// flash and one knockback along the base angle.
					if (TimeBetweenBullets > 0)
					{
						if (MuzzleFlash != null)
							MuzzleFlash.gameObject.SetActive(true);
						if (Knockback > 0)
							ApplyKnockback(direction);
						yield return new WaitForSeconds(TimeBetweenBullets);
					}
				}
				if (TimeBetweenBullets <= 0)
				{
					if (MuzzleFlash != null)
						MuzzleFlash.gameObject.SetActive(true);
					if (Knockback > 0)
						ApplyKnockback(MathUtils.DegToVector2(startDirectionAngle));
				}

				// With several volleys, the gap also follows the last volley.
				if (NumberOfVolleys > 1)
					yield return new WaitForSeconds(TimeBetweenVolleys);
			}

			yield return new WaitForSeconds(0.5f);

			Destroy(gameObject);
		}

		/// <summary>
		/// Impulse on the caster opposite to the shot, of size Knockback.
		/// </summary>
		void ApplyKnockback(Vector2 dir)
		{
			if (Caster != null && Caster.Rigidbody2D != null)
			{
				Caster.Rigidbody2D.AddForce(-dir * Knockback, ForceMode2D.Impulse);
			}
		}

		/// <summary>
		/// Loops every frame for the spell's lifetime, keeping it at offsetFromCaster, and destroys
		/// the spell once the caster is gone.
		/// </summary>
		IEnumerator CasterCheck()
		{
			while (true)
			{
				// If the Caster is dead, destroy this spell effect.
				if (Caster == null)
				{
					Destroy(gameObject);
				}
				else
				{
					// Otherwise, update this effect to follow the caster.
					transform.position = Caster.transform.position + offsetFromCaster;
				}
				yield return null;
			}
		}
	}
}
