/*
 * Fires a ring of projectiles spaced evenly around this spell after a 0.02s delay, then destroys
 * itself 15 seconds later. Each projectile gets the same Owner, a direction on the ring and an
 * optional split coroutine that, after SplitDelay, turns it one way and launches a copy the other
 * way. When the owner has an entity, that entity spawns each projectile; otherwise the projectile
 * is placed in the scene directly.
 */
using UnityEngine;
using System.Collections;
using Staple;

namespace WandWars
{
	public class NovaSpell : Spell
	{
		/// <summary>
		/// Sets both the count and the spacing: 10 gives 360 / 10 = 36 degrees between neighbours,
		/// at StartAngle, StartAngle + 36, and so on up to StartAngle + 324.
		/// </summary>
		public float NumberOfProjectiles = 10;
		public Spell ProjectilePrefab;
		public float StartAngle;
		public float StartingRadius = .5f;

		public Transform EffectPrefab;
		public bool EnableSplitting = true;
		public float SplitAngle = 45;
		public float SplitDelay = 1.5f;

		public AudioClip CastSound;
		public float CastSoundVolume = 1;

		public override void Cast()
		{
			StartCoroutine(CastAsync());
		}


		IEnumerator CastAsync()
		{
			yield return new WaitForSeconds(.02f);

			SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(CastSound, transform.position, 1, CastSoundVolume);

			// Calculate angular increment for the projectiles.
			var angularIncrement = 360 / NumberOfProjectiles;

			// Shoot the projectiles.
			for (int i = 0; i < NumberOfProjectiles; i++)
			{
				// Determine the direction of the projectile.
				var direction = MathUtils.DegToVector2(StartAngle + angularIncrement * i);

				// Spawn the projectile.
				Spell projectile = null;
				// With an owning entity, only the offset direction * StartingRadius is passed;
				// otherwise the absolute position is built here from this spell's position plus
				// that offset.
				if(Owner.Entity != null)
				{
					projectile = Owner.Entity.InstantiateSpell(ProjectilePrefab, direction * StartingRadius);
				}
				else
				{
					projectile = Scene.InstantiateInScene<Spell>(ProjectilePrefab, (transform.position.ToVector2() + direction * StartingRadius), Quaternion.identity);
				}
				projectile.Owner = Owner;
				projectile.Direction = direction;

				// The split coroutine is handed to the projectile's StartRoutine under the key
				// "split", not started on this spell.
				if (EnableSplitting)
					projectile.StartRoutine("split", Split(projectile, SplitDelay, SplitAngle));

				projectile.Cast();
			}

			yield return new WaitForSeconds(15);
			Destroy(gameObject);
		}


		IEnumerator Split(Spell projectile, float delay, float splitAngle)
		{
			yield return new WaitForSeconds(delay);

			var oldDir = projectile.Direction;

			// The original turns by -SplitAngle and the copy by +SplitAngle from the same
			// pre-split direction, so with 45 the two paths end up 90 degrees apart.
			projectile.Direction = oldDir.Rotate(-SplitAngle);

			// The copy is made after the original's direction has changed, so Owner and Direction
			// are assigned explicitly before casting it.
			var clone0 = Scene.InstantiateInScene<Spell>(projectile);
			clone0.Owner = projectile.Owner;
			clone0.Direction = oldDir.Rotate(SplitAngle);
			clone0.Cast();
		}
	}
}
