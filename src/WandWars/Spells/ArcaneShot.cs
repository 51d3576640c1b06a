/*
 * A charged projectile spell run as a three-state machine. Cast enters Charging, which parents the
 * shot to the caster and accumulates charge time up to MaxChargeTime. Released then launches it
 * with a speed, lifetime and hex duration read from curves at PercentCharge. Dead spawns a death
 * effect and destroys the object. SetState stops every coroutine on this component before starting
 * the next state's one. In flight, a separate Attraction coroutine bends the velocity toward
 * nearby targets, while the trigger, collision and TakeDamage handlers decide whether the shot
 * hexes, damages, floats a ball, is deflected or dies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;

namespace WandWars
{
	public class ArcaneShot : Spell, IDamagable, ILevelResetHandler
	{
		public enum ArcaneShotState
		{
			Charging,
			Released,
			Dead,
		}

		public enum DamageMode
		{
			Hex,
			Out,
		}

		public float MinChargeTime = 0.25f;
		public float MaxChargeTime = 1.5f;
		public float Life = 1.2f;
		public float Speed = 20f;
		public float Deceleration = 3f;
		public float ChickenDuration = 1.5f;
		public float AttractionStrength = 400f;
		public float AttractionRadius = 3f;
		public float FalloffDistance = 4f;
		public float FalloffAngle = 90f;
		public float ChargeGraphicGrowthRate = 0.5f;
		public float ChargeGraphicDeathDuration = 0.3f;
		public float MaxAimerDistance = 0.4f;
		public float AimerShakeAmount = 0.1f;
		public float ChargeSoundStartPitch = 0.8f;
		public float ChargeSoundEndPitch = 1.5f;
		public float ReleaseSoundStartPitch = 0.8f;
		public float ReleaseSoundEndPitch = 1.3f;

		/// <summary>
		/// Accumulated by ChargingAsync and read through PercentCharge for speed, lifetime, hex
		/// duration, pitch and attraction strength.
		/// </summary>
		[NonSerialized]
		public float CurrentChargeTime;

		public DamageMode Mode;

		public AnimationCurve ChargeVelocityCurve;

		public AnimationCurve ChargeLifeCurve;

		public AnimationCurve ChickenDurationCurve;

		public bool AttractToBalls;
		public bool Deflectable;

		public Transform Graphic;
		public Transform ChargeGraphic;
		public ParticleSystem ChargeParticles;
		public Transform AimerGraphic;
		public TrailRenderer TrailRenderer;

		public ParticleSystem DeathPrefab;
		public ParticleSystem DeathByCatchPrefab;

		public GameObject SuccessEffect;

		[Header("Audio")]
		public AudioClip ChargingSound;
		public AudioClip ReleaseSound;
		public AudioClip FlightSound;
		public AudioClip CollisionSound;

		public List<OnHexHitProc> OnHexHitProcs = new List<OnHexHitProc>();

		/// <summary>
		/// A scalar speed kept apart from the rigidbody, so deceleration can shrink it while
		/// steering changes only the direction.
		/// </summary>
		private float releaseSpeed;
		private bool dead;
		private bool destroyedByCatch;
		private Rigidbody2D rigidbody2D;
		/// <summary>
		/// The charge graphic's distance from the pivot, captured once so the graphic can be
		/// re-placed along Direction each frame.
		/// </summary>
		private float chargeGraphicLocalPos;
		private AudioSource audioSource;

		public ArcaneShotState State { get; private set; }
		/// <summary>
		/// Not clamped: the charge loop exits only once CurrentChargeTime exceeds MaxChargeTime, so
		/// the final value ends slightly above 1.
		/// </summary>
		public float PercentCharge { get { return CurrentChargeTime / MaxChargeTime; } }
		public float CurrentSpeed { get { return ChargeVelocityCurve.Evaluate(PercentCharge) * Speed; } }

		private void Awake()
		{
			rigidbody2D = GetComponent<Rigidbody2D>();
			audioSource = GetComponent<AudioSource>();
			chargeGraphicLocalPos = ChargeGraphic.localPosition.magnitude;
		}

		public override void Cast()
		{
			SetState(ArcaneShotState.Charging);
		}

		/// <summary>
		/// StopAllCoroutines also ends Attraction and the calling state's own coroutine, so each
		/// state's work must be started here.
		/// </summary>
		public Coroutine SetState(ArcaneShotState state)
		{
			State = state;
			StopAllCoroutines();

			if (State == ArcaneShotState.Charging)
			{
				return StartCoroutine(ChargingAsync());
			}
			else if (State == ArcaneShotState.Released)
			{
				return StartCoroutine(ReleasedAsync());
			}
			else
			{
				return StartCoroutine(DeathAsync());
			}
		}

		private IEnumerator ChargingAsync()
		{
			// While charging, the collider is off and the body kinematic, so the shot registers no
			// hits and physics leaves it in place under the caster.
			GetComponent<Collider2D>().enabled = false;
			rigidbody2D.isKinematic = true;
			if (Caster != null)
			{
				transform.SetParent(Caster.transform);
			}
			Graphic.gameObject.SetActive(false);

			Color outlineColor = Owner.Entity != null ? Owner.Entity.OutlineColor : Owner.Color;
			ChargeParticles.startColor = outlineColor;
			Graphic.GetComponent<SpriteRenderer>().color = outlineColor;
			AimerGraphic.GetComponentInChildren<SpriteRenderer>().color = outlineColor;

			StartCoroutine(Auto.ScaleFrom(AimerGraphic.transform, Vector3.zero, MinChargeTime * 0.5f));

			audioSource.clip = ChargingSound;
			audioSource.loop = true;
			audioSource.Play();
			// One random offset per charge is added to both ends of the pitch ramp, shifting the
			// whole rise.
			var randomPitchOffset = UnityEngine.Random.Range(-0.1f, 0.1f);

			while (CurrentChargeTime <= MaxChargeTime)
			{
				float charge = PercentCharge;

				CurrentChargeTime += Time.deltaTime;
				ChargeParticles.transform.localScale += Vector3.one * ChargeGraphicGrowthRate * Time.deltaTime;
				ChargeGraphic.localPosition = chargeGraphicLocalPos * Direction;
				Vector2 aimerPosition = Ease.QuadIn(1 - charge) * MaxAimerDistance * Direction;
				float currentShakeAmount = Ease.CubeIn(charge) * AimerShakeAmount;
				// With a zero deltaTime, as when paused, the aimer does not shake.
				Vector2 shake = Time.deltaTime > 0 ? new Vector2(RandomUtility.Sign() * currentShakeAmount, RandomUtility.Sign() * currentShakeAmount) : Vector2.zero;
				AimerGraphic.localPosition = aimerPosition + shake;
				AimerGraphic.rotation = Direction.ToZQuaternion();
				ChargeParticles.startSpeed -= ChargeGraphicGrowthRate * 2 * Time.deltaTime;
				audioSource.pitch = Mathf.Lerp(ChargeSoundStartPitch + randomPitchOffset, ChargeSoundEndPitch + randomPitchOffset, charge);
				yield return null;
			}

			SetState(ArcaneShotState.Released);
		}

		private IEnumerator ReleasedAsync()
		{
			// Release pitch scales with charge: with the default 0.8 to 1.3 range, a half charge
			// plays at 1.05.
			float releasePitch = Mathf.Lerp(ReleaseSoundStartPitch, ReleaseSoundEndPitch, PercentCharge);
			AudioSourcePool.Instance.PlayAtPoint(ReleaseSound, this.transform.position, releasePitch);
			audioSource.Stop();

			audioSource.loop = true;
			audioSource.clip = FlightSound;
			audioSource.pitch = UnityEngine.Random.Range(0.97f, 1.04f);
			audioSource.Play();

			GetComponent<Collider2D>().enabled = true;
			rigidbody2D.isKinematic = false;
			StartCoroutine(Attraction());

			// The charge graphic, now carrying the aimer, is moved into the scene so it can shrink
			// away after the shot leaves. It is destroyed after the particles' start lifetime.
			AimerGraphic.SetParent(ChargeGraphic);
			ChargeGraphic.SetParent(Scene.CurrentScene);
			ChargeGraphic.StartRoutine(Auto.ScaleTo(ChargeGraphic, Vector3.zero, ChargeGraphicDeathDuration, EaseType.BackIn));

			ChargeParticles.EmissionRate(0);
			ChargeGraphic.DestroyAfter(ChargeParticles.startLifetime);
			transform.SetParent(Scene.CurrentScene);

			releaseSpeed = CurrentSpeed;
			rigidbody2D.velocity = releaseSpeed * Direction;

			yield return new WaitForSeconds(0.05f);
			Graphic.gameObject.SetActive(true);

			var waitFixed = new WaitForFixedUpdate();
			float lifeTime = ChargeLifeCurve.Evaluate(PercentCharge) * Life;
			// Each fixed step cuts speed by Deceleration times fixedDeltaTime (3 × 0.02 = 0.06)
			// and reapplies it along the current heading, so steering from Attraction is kept.
			while (lifeTime > 0)
			{
				lifeTime -= Time.fixedDeltaTime;
				releaseSpeed -= Deceleration * Time.fixedDeltaTime;
				rigidbody2D.velocity = rigidbody2D.velocity.normalized * releaseSpeed;
				yield return waitFixed;
			}

			SetState(ArcaneShotState.Dead);
		}

		private void Update()
		{
			Graphic.rotation = rigidbody2D.velocity.ToZQuaternion();
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			// Only Player-layer colliders count; an entity that is missing, immune or shares the
			// owner's SpellTag is ignored and the shot flies on.
			if (col.gameObject.layer == UnitySettings.Layers.Player)
			{
				var entity = col.GetComponent<GameEntity>();
				if (entity == null || entity.ImmuneToDamage || entity.SpellOwner.SpellTag == Owner.SpellTag)
				{
					return;
				}

				// Out mode damages players directly; other entities, and every target in Hex mode,
				// are hexed instead.
				if (Mode == DamageMode.Hex || !(entity is PlayerController))
				{
					// An entity already running a hex routine is not hexed again; the shot still
					// dies, but with the catch death effect.
					if (!entity.AnyRoutinesRunning("hex"))
					{
						entity.StartRoutine("hex", HexSpell.TransformIntoAvatar(entity, entity.HexPrefab, ChickenDurationCurve.Evaluate(PercentCharge) * ChickenDuration));
						if (entity.Player != null)
						{
							entity.Player.Hexed++;
						}
						Scene.InstantiateInScene(SuccessEffect, transform.position, UnityEngine.Random.insideUnitCircle.ToZQuaternion());
					}
					else
					{
						destroyedByCatch = true;
					}

					// Each proc rolls on its own: a Chance of 0.25 fires when Random.value is
					// below 0.25, about one hit in four.
					foreach (var proc in OnHexHitProcs)
					{
						if (UnityEngine.Random.value < proc.Chance)
						{
							proc.Apply(entity, Owner);
						}
					}
				}
				else
				{
					entity.TakeDamage(1, gameObject);
					Destroy(TrailRenderer.gameObject);
				}

				if (Owner != null && Owner.Player != null)
				{
					Owner.Player.HexesHit++;
				}
				SetState(ArcaneShotState.Dead);
			}
		}

		private void OnCollisionEnter2D(Collision2D coll)
		{
			// A barrier takes one damage if it implements IDamagable; the collision sound plays
			// either way.
			if (coll.gameObject.layer == UnitySettings.Layers.Barrier)
			{
				IDamagable damagable = coll.gameObject.GetComponent<IDamagable>();
				if (damagable != null)
				{
					damagable.TakeDamage(1, gameObject);
				}
				AudioSourcePool.Instance.PlayAtPoint(CollisionSound, this.transform.position);
			}
			else if (coll.gameObject.layer == UnitySettings.Layers.Spells)
			{
				var ball = coll.gameObject.GetComponent<Ball>();
				if (ball != null) // Hit a ball.
				{
					if (!ball.Unstoppaball)
					{
						ObjectPoolExtensions.Spawn(SuccessEffect, coll.contacts[0].point, UnityEngine.Random.insideUnitCircle.ToZQuaternion());
						ball.SetState(Ball.BallState.Floating);
					}
					SetState(ArcaneShotState.Dead);
				}
				else // Else, its arcane shot
				{
					var otherShot = coll.gameObject.GetComponent<ArcaneShot>();
					if (otherShot != null)
					{
						// Shots with different SpellTags, or ownerless ones, destroy each other
						// with the catch effect; this handler does nothing more for same-tag
						// shots.
						if (otherShot.Owner == null || otherShot.Owner.SpellTag != Owner.SpellTag)
						{
							otherShot.DestroyViaAttack();
							DestroyViaAttack();
						}
					}
				}
			}
			else // Wall
			{
				AudioSourcePool.Instance.PlayAtPoint(CollisionSound, this.transform.position);
			}
		}

		public void DestroyViaAttack()
		{
			destroyedByCatch = true;
			SetState(ArcaneShotState.Dead);
		}

		private IEnumerator DeathAsync()
		{
			// The trail is unparented and destroyed after its own trail time, so it fades instead
			// of vanishing with the shot.
			if (TrailRenderer != null)
			{
				TrailRenderer.transform.SetParent(Scene.CurrentScene);
				TrailRenderer.DestroyAfter(TrailRenderer.time);
			}

			dead = true;
			GetComponent<Collider2D>().enabled = false;

			ParticleSystem deathPs = null;
			// destroyedByCatch, set by DestroyViaAttack or by hitting an already hexed entity,
			// selects the alternate death effect.
			if (destroyedByCatch)
			{
				deathPs = DeathByCatchPrefab.Spawn(transform.position, Quaternion.identity);
			}
			else
			{
				deathPs = DeathPrefab.Spawn(transform.position, Quaternion.identity);
			}
			deathPs.startColor = Owner.Entity != null ? Owner.Entity.OutlineColor : Owner.Color;
			Destroy(gameObject);
			yield break;
		}

		/// <summary>
		/// Returns false only for a catch spell of the shot's own SpellTag. A deflectable shot
		/// caught by an enemy changes owner and colour and is relaunched along the catch direction
		/// at the speed its charge gives. Any other source destroys the shot.
		/// </summary>
		public bool TakeDamage(int amount, GameObject damageSource)
		{
			var catchSpell = damageSource.GetComponent<CatchSpell>();
			if (catchSpell != null)
			{
				if (catchSpell.Owner.SpellTag == Owner.SpellTag)
				{
					return false;
				}
				if (Deflectable)
				{
					Owner = catchSpell.Owner;
					Graphic.GetComponent<SpriteRenderer>().color = Owner.Entity != null ? Owner.Entity.DefaultColor : Owner.Color;
					releaseSpeed = CurrentSpeed;
					rigidbody2D.velocity = catchSpell.CastDirection * releaseSpeed;
					AudioSourcePool.Instance.PlayAtPoint(CollisionSound, this.transform.position);
					var ps = DeathPrefab.Spawn(transform.position, Quaternion.identity);
					ps.startColor = Owner.Entity != null ? Owner.Entity.OutlineColor : Owner.Color;
				}
				else
				{
					DestroyViaAttack();
				}
			}
			else
			{
				DestroyViaAttack();
			}
			return true;
		}

		private IEnumerator Attraction()
		{
			// At most five colliders are examined per scan; any others in range are ignored.
			Collider2D[] hits = new Collider2D[5];
			Transform currentTarget = null;
			// Players are always candidates; the Spells layer is added only when AttractToBalls is
			// set, and non-ball spells are then skipped by tag.
			LayerMask mask = 1 << UnitySettings.Layers.Player;
			if (AttractToBalls)
			{
				mask = mask | (1 << UnitySettings.Layers.Spells);
			}
			var waitFor = new WaitForFixedUpdate();
			var interval = new WaitForSeconds(0.05f);
			while (!dead)
			{
				int hitCount = Physics2D.OverlapCircleNonAlloc(transform.position, AttractionRadius, hits, mask);

				currentTarget = null;
				for (int i = 0; i < hitCount; i++)
				{
					Collider2D hit = hits[i];
					if (hit == null)
					{
						continue;
					}
					bool isSpellButNotBall = hit.gameObject.layer == UnitySettings.Layers.Spells && !hit.CompareTag("Ball");
					if (isSpellButNotBall)
					{
						continue;
					}

					var entity = hit.GetComponent<GameEntity>();
					if (entity != null && (entity.ImmuneToDamage || entity.SpellOwner.SpellTag == Owner.SpellTag))
					{
						continue;
					}

					if (currentTarget == null)
					{
						currentTarget = hits[i].transform;
					}
					else if (currentTarget.Distance2D(transform) > hit.transform.Distance2D(transform))
					{
						currentTarget = hit.transform;
					}
				}

				if (currentTarget != null)
				{
					// Once locked on, steering runs each fixed step while the target stays within
					// FalloffDistance, by default 4, beyond the 3-unit scan radius. It stops when
					// the target lies more than FalloffAngle off the heading.
					while (currentTarget != null && currentTarget.Distance2D(transform) < FalloffDistance)
					{
						var direction = transform.GetDirection2D(currentTarget);
						if (Mathf.Abs(Vector2.Angle(direction, rigidbody2D.velocity)) > FalloffAngle)
						{
							break;
						}
						// The heading turns by at most AttractionStrength × PercentCharge ×
						// fixedDeltaTime degrees per step, 400 × 1 × 0.02 = 8 at full charge, and
						// the speed is kept.
						var newVector = MathUtils.DegToVector2(Mathf.MoveTowardsAngle(rigidbody2D.velocity.ToAngle(), direction.ToAngle(), AttractionStrength * PercentCharge * Time.fixedDeltaTime));
						rigidbody2D.velocity = rigidbody2D.velocity.magnitude * newVector;

						yield return waitFor;
					}
				}

				yield return interval;
			}
		}

		/// <summary>
		/// OnDisable undoes this registration, so the reset list and EntityTracker hold only
		/// enabled shots.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			Level.AddResetable(this);
			SingletonBehaviour<EntityTracker>.Instance.ArcaneShots.Add(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			Level.RemoveResetable(this);
			SingletonBehaviour<EntityTracker>.Instance.ArcaneShots.Remove(this);
		}

		public void OnLevelReset()
		{
			if (TrailRenderer != null)
			{
				Destroy(TrailRenderer.gameObject);
			}
			Destroy(gameObject);
		}

		/// <summary>
		/// Inverts the flight estimate: with defaults, maxDistance is (20 − 3) × 1.2 = 20.4, so a
		/// 10.2 target gives percent 0.5 and a hold time of 0.25 + 0.5 × 1.25 = 0.875 s. Mathf.Lerp
		/// clamps, so farther targets get MaxChargeTime.
		/// </summary>
		public float RoughlyEstimatedHoldTime(float targetDistance)
		{
			float maxDistance = (Speed - Deceleration) * Life;
			float percent = targetDistance / maxDistance;
			return Mathf.Lerp(MinChargeTime, MaxChargeTime, percent);
		}

		GameObject IDamagable.gameObject { get { return gameObject; } }
	}
}
