/*
 * Drives the Pacman character: Move stores one step of input, which FixedUpdate turns into
 * velocity and jaw movement and then clears. Abilities one to three all start the same timed bite,
 * which briefly enables the child kill box. The child PacmanDamager reports kills through
 * DamageDealt; chicken kills raise the speed buff, particle emission and the player's counters. On
 * death, one chicken is respawned nearby for each one eaten. Awake subscribes to the damager event
 * and OnDestroy unsubscribes.
 */
using UnityEngine;
using System.Collections;
using Staple;
using System.Collections.Generic;

namespace WandWars
{
	public class Pacman : GameEntity, ICharacterActor
	{
		public int ChickensEaten { get { return chickensEaten; } }
		int chickensEaten = 0;
		/// <summary>
		/// Blocks a new bite for the whole sequence, recovery included.
		/// </summary>
		bool nomming;
		Vector2 moveDirection;

		public GameObject DamagerObject;
		public Transform JawsTransform;
		public AnimationCurve ParticleEmissionPerChicken;
		public ParticleSystem Particles;

		[Header("Pacman Abilities")]
		public float NomExecutionTime = .1f;
		public float NomKillBoxDuration = .05f;
		/// <summary>
		/// Total time from bite start to recovery. With the defaults, the kill box opens at .1s and
		/// closes at .15s. A further .2 - .05 - .1 = .05s brings recovery at .2s, and the next bite
		/// is allowed at .5s.
		/// </summary>
		public float NomDuration = .2f;
		public float NomRecovery = .3f;
		public float JawReach = 1f;
		public float JawSpeed = 5;

		[Header("Chicken eating")]
		public float EatingChickenSpeedBuffAmount = .05f;
		public float EatingChickenMaxSpeedBuff = 1f;
		public float ChickenDropRadius = 1.5f;

		PacmanDamager damager;
		Vector2 jawsVelocity;

		public virtual void Move(Vector2 direction)
		{
			moveDirection = direction;

			if (direction != Vector2.zero)
				lastMoveDirection = direction;
		}

		public void AbilityOne()
		{
			StartCoroutine(NomAsync());
		}
		public void AbilityOneRelease() { }

		public void AbilityTwo() { AbilityOne(); }
		public void AbilityThree() { AbilityOne(); }
		public void AbilityThreeRelease() { }

		public void AbilityFour() { }

		IEnumerator NomAsync()
		{
			// A bite is refused while one is running or while the avatar has been swapped away
			// from the original.
			if (nomming || Avatar != OriginalAvatar)
				yield break;

			nomming = true;

			Avatar.AbilityOne();

			yield return new WaitForSeconds(NomExecutionTime);

			// Enable kill box.
			DamagerObject.SetActive(true);
			yield return new WaitForSeconds(NomKillBoxDuration);
			DamagerObject.SetActive(false);

			// Wait for long mouth-open animation:
			yield return new WaitForSeconds(NomDuration - NomKillBoxDuration - NomExecutionTime);
			Avatar.AbilityOneRecovery();

			yield return new WaitForSeconds(NomRecovery);

			nomming = false;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Update movement.
			rigidbody2D.velocity += moveDirection * Speed * Time.fixedDeltaTime;

			// The jaw target is moveDirection * JawReach scaled by 1 + SpeedBuff. With no input
			// the target is the body centre, and the jaws return there at a quarter of JawSpeed.
			var jawSpeed = JawSpeed;
			if (moveDirection == Vector2.zero)
				jawSpeed /= 4;

			// Update jaws.
			JawsTransform.localPosition = Vector2.MoveTowards(JawsTransform.localPosition, moveDirection * JawReach * (SpeedBuff + 1), jawSpeed * Time.fixedDeltaTime);
			// Clearing here means movement needs a fresh Move call every physics step.
			moveDirection = Vector2.zero;
		}

		/// <summary>
		/// Ball-tagged sources pass through without damage only while the original avatar is shown;
		/// every other case goes to the base.
		/// </summary>
		public override bool TakeDamage(int amount, GameObject damageSource)
		{
			// If Pacman is not in the sky above.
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

			if(Particles != null)
				Utils.EmissionRate(Particles, 0);

			// Looked up once. Its DamageDealt feeds OnDamageDealt and must be unsubscribed in
			// OnDestroy.
			damager = GetComponentInChildren<PacmanDamager>();
			if (damager != null)
				damager.DamageDealt += OnDamageDealt;
			Inventory.Disabled = true;
			// The kill box starts off; only NomAsync switches it on, for NomKillBoxDuration.
			DamagerObject.SetActive(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (damager != null)
				damager.DamageDealt -= OnDamageDealt;
		}

		/// <summary>
		/// Called only for hits the damager reports as kills, and only chickens count. Starting
		/// from a buff of 0, steps of .05 reach the cap of 1 after 20 chickens.
		/// </summary>
		void OnDamageDealt(IDamagable damagable)
		{
			if(damagable is Chicken)
			{
				chickensEaten++;

				SpeedBuff = Mathf.Min(SpeedBuff + EatingChickenSpeedBuffAmount, EatingChickenMaxSpeedBuff);
				Utils.EmissionRate(Particles, ParticleEmissionPerChicken.Evaluate(chickensEaten));

				if(Player != null)
				{
					Player.ChickensEaten.Value = chickensEaten;
					Player.TotalChickensEaten++;
				}
			}
		}

		protected override void OnDeath(GameObject killSource)
		{
			base.OnDeath(killSource);

			if (Player != null)
				Player.ChickensEaten.Value = 0;

			// Each drop point is random within ChickenDropRadius, clamped to the play area. The
			// spawned chicken is immune for NomDuration, so it can't be eaten at once.
			if(SingletonBehaviour<TimedPrefabSpawner>.Instance != null)
			{
				for (int i = 0; i < chickensEaten; i++)
				{
					var randomPos = transform.position + (Vector3)Random.insideUnitCircle * ChickenDropRadius;
					randomPos = SingletonBehaviour<PlayArea>.Instance.ClampToPlayArea(randomPos);
					var chicken = SingletonBehaviour<TimedPrefabSpawner>.Instance.Spawn(randomPos);
					var entity = chicken.GetComponent<GameEntity>();
					if(entity != null)
						entity.ActivateImmunity(NomDuration);
				}
			}
		}
	}
}
