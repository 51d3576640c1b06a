/*
 * Moves a spell ball through physics and keeps its visuals, sound and size in step with that
 * motion. While enabled, each ball is listed in the static Balls and BallColliders lists.
 * FixedUpdate holds the ball's velocity at a speed derived from NormalizedSpeed through
 * SpeedCurve, and Update syncs trails, particles, audio and graphic scale to it. When two balls
 * with the same owner collide, the unlocked one, or else the smaller one, merges into the other.
 * Other hits try to deal one damage. A catch spell holds the ball through LockOwner, Explode
 * splits it into two balls, and Implode shrinks it away.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Staple;

namespace WandWars
{
	public class Ball : MonoBehaviour, ILevelResetHandler, ISpell, ISpeedBuffable
	{
		public enum BallState 
		{
			Normal,
			Floating
		}


		/// <summary>
		/// While Floating, FixedUpdate rescales velocity to this fixed magnitude, ignoring
		/// NormalizedSpeed and SpeedBuff.
		/// </summary>
		public const float FloatingSpeed = 7f;

		public const float MaxSpeed = 200f;
		public const int MinNormalizedSpeed = 1;
		/// <summary>
		/// NormalizedSpeed is clamped to 1..160; Speed divides by the literal 160, so SpeedCurve is
		/// sampled over roughly 0..1.
		/// </summary>
		public const int MaxNormalizedSpeed = 160;

		public const float scaleIncrement = 0.035f;
		/// <summary>
		/// InsideParticles lifetime is 0.25 + size * 0.25, so size 2 gives 0.75 seconds.
		/// </summary>
		private const float startingParticleLifeTime = 0.25f;
		private const float particleLifeTimeIncrement = 0.25f;

		public const int MaxSize = 5;
		/// <summary>
		/// IncreaseSize always grows by at least this much; Implode also uses it as the shrink
		/// duration, and Attract adds it to the release distance.
		/// </summary>
		public const float sizeIncrement = 0.2f;
		private const float explosionSpeed = 16.5f;
		private const float maxExplosionSpeed = 24f;
		/// <summary>
		/// Attract also uses this value as the fraction of the angle the ball turns toward its
		/// target each physics step.
		/// </summary>
		private const float postExplodeUnmergableTime = 0.4f;
		/// <summary>
		/// The attraction radius is the local collider radius times 9, not the world-space Radius.
		/// </summary>
		private const float attractionRadiusFactor = 9f;
		/// <summary>
		/// Counted only while PlayerInput is enabled; see StationaryCheck.
		/// </summary>
		private const float maxStationaryTime = 20f;

		/// <summary>
		/// Floor for the buffed speed, so a negative SpeedBuff can slow the ball but never below 5.
		/// </summary>
		private const float minimumDebuffedSpeed = 5f;


		public static PushingExplosion Explosion;

		/// <summary>
		/// OnEnable and OnDisable maintain both lists; CheckAttraction scans Balls for merge
		/// targets.
		/// </summary>
		public static List<Ball> Balls = new List<Ball>();
		public static List<Collider2D> BallColliders = new List<Collider2D>();


		private float _size = 0f;

		public AnimationCurve SpeedCurve;

		public Color StartingColor;

		public Transform BallContainer;
		public Transform ChickenContainer;

		public SpriteRenderer InsideGraphic;
		public ParticleSystem InsideParticles;
		public ParticleSystem TrailParticles;
		public TrailRenderer HeatTrail;
		public TrailRenderer Trail;
		public SpriteRenderer SpellOutline;
		public ParticleSystem SparksEffect;
		public ParticleSystem CatchStream;
		public Transform Shadow;
		public Vector3 ShadowOffset;

		public Explosion ExplosionPrefab;

		public AnimationCurve ScreenShakeCurve;


		public SpriteRenderer GlassGlint;
		public float GlassGlintSpeed = 5f;


		public AudioClip FenceHit, CombineEffect, FloatingStateSetSound;



		public static void CleanUpAllBalls()
		{
			foreach(var ball in Balls)
			{
				ball.Implode();
			}
		}



		/// <summary>
		/// BallContainer is scaled to this times (1 + size): size 0 gives 0.05, size 5 gives 0.3.
		/// </summary>
		private readonly Vector3 startingScale = new Vector3(0.05f, 0.05f, 1);
		/// <summary>
		/// Trail particles scale as 1 + Size * 0.5 on x and y, so size 2 gives 2.
		/// </summary>
		private readonly Vector3 trailScaleIncrement = new Vector3(0.5f, 0.5f, 0);

		public static float MinimumSpeed
		{
			// The base speed is 11 plus the truncated integer value of CatchSpell.BallSpeed.
			get { return 11f + (int)CatchSpell.BallSpeed; }
		}

		public bool Unstable
		{
			get { return Size >= 4; }
		}

		public float Size
		{
			get { return _size; }
			set
			{
				_size = Mathf.Clamp(value, 0f, MaxSize);
			}
		}

		public float Radius
		{
			// Uses only the x scale, so this assumes the ball is scaled uniformly.
			get { return circleCollider2D.radius * transform.localScale.x; }
		}

		/// <summary>
		/// Blocks merging in OnCollisionEnter2D, makes Explode return early, and excludes the ball
		/// as a target in CheckAttraction.
		/// </summary>
		public bool Unmergable { get; private set; }


		public bool OwnerLock
		{
			get { return ownerLock; }
		}
		/// <summary>
		/// True while a catch spell holds the ball; cleared by the LockOwner timer or by
		/// UnlockOwner.
		/// </summary>
		private bool ownerLock = false;


		private Coroutine ownerLockCoroutine;
		private SpellOwner _previousOwner;
		private SpellOwner _owner;


		private int currentSizeBuffer = 0;

		/// <summary>
		/// Captured in Awake and used as the base that SetSizeAsync multiplies.
		/// </summary>
		private float startingColliderRadius;



		private Rigidbody2D rigidbody2D;
		public Rigidbody2D Rigidbody2D
		{
			get { return rigidbody2D; }
		}

		private CircleCollider2D circleCollider2D;

		private Renderer trailParticlesRenderer;



		/// <summary>
		/// A fraction added on top of Speed: FixedUpdate uses Speed * (1 + SpeedBuff), clamped to
		/// 5..200.
		/// </summary>
		public float SpeedBuff { get; set; }

		public float Speed
		{
			get
			{
				// Example: with MinimumSpeed 11 and a curve value of 0.5, this gives 11 + 0.5 *
				// 189 = 105.5.
				return MinimumSpeed + SpeedCurve.Evaluate(_normalizedSpeed / 160f) * (MaxSpeed - MinimumSpeed);
			}
		}

		private int _normalizedSpeed = 1;
		public int NormalizedSpeed
		{
			get { return _normalizedSpeed; }
			set
			{
				_normalizedSpeed = Mathf.Clamp(value, MinNormalizedSpeed, MaxNormalizedSpeed);
				if(_normalizedSpeed == MaxNormalizedSpeed)
				{
					AchievementManager.Instance.CompleteAchievement(AchievementID.SUPERLUMINAL);
				}
			}
		}

		public float SpeedPercent
		{
			// Maps 1..160 onto 0..1; for example, 80 gives 79 / 159, about 0.497.
			get { return (float)(NormalizedSpeed - 1) / (MaxNormalizedSpeed - 1);  }
		}

		public bool IsSuperLuminal
		{
			get { return NormalizedSpeed >= MaxNormalizedSpeed;  }
		}

		public SpellOwner PreviousOwner
		{
			get { return _previousOwner; }
		}

		public SpellOwner Owner
		{
			get { return _owner; }
			// Reassigning the same owner makes PreviousOwner equal Owner, which LockOwner relies
			// on to count repeat catches. The ball's collider moves from the old owner's ignore
			// set to the new one's.
			set
			{
				_previousOwner = _owner;
				 _owner = value;

				if(_previousOwner != null)
				{
					_previousOwner.RemoveIgnoreCollider(circleCollider2D);
				}

				if(_owner != null)
				{
					// Owned balls get a white core and the owner's colour, and unowned ones a
					// black core. With the default zero duration, both apply at once.
					SetSpellColor(_owner.Color, Color.white);
					_owner.AddIgnoreCollider(circleCollider2D);
				}
				else
				{
					SetSpellColor(StartingColor, Color.black);
				}
			}
		}

		public Color SpellColor
		{
			get
			{
				if(Owner != null)
				{
					return Owner.Color;
				}
				else
				{
					return StartingColor;
				}
			}
		}

		public CircleCollider2D CircleCollider2D
		{
			get { return circleCollider2D; }
		}

		public Vector2 Direction { get; set; }

		public float LastCatchTimeStamp { get; set; }

		public CatchSpell CurrentCatchSpell { get; set; }

		public bool Unstoppaball { get; set; }
		public bool Unstoppaball2 { get; set; }

		public BallState State { get; private set; }

		public AudioSource Audio { get; private set; }

		private float attractTriggerRadius
		{
			get
			{
				return circleCollider2D.radius * attractionRadiusFactor;
			}
		}

		/// <summary>
		/// The AudioSource on the ball itself; Update drives its pitch and volume while the ball is
		/// caught.
		/// </summary>
		private AudioSource chargeUpEffectSource;


		/// <summary>
		/// Any state change releases the ball from its current catch spell, including a change back
		/// to Normal.
		/// </summary>
		public void SetState(BallState state)
		{
			State = state;

			if(CurrentCatchSpell != null)
			{
				CurrentCatchSpell.ReleaseBall(this);
			}

			if(State == BallState.Floating)
			{
				InsideGraphic.color = Color.black;
				// Smaller balls sound higher: pitch is 0.85 + (1 - Size / 5) * 0.7, so size 0
				// gives 1.55 and size 5 gives 0.85.
				SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(FloatingStateSetSound, transform.position, 0.85f + (1f - Size / Ball.MaxSize) * 0.7f);
			}
			else
			{
				InsideGraphic.color = Color.white;
			}
		}

		public void Setup(Vector2 direction, int normalizedSpeed)
		{
			// Writes the field directly, skipping the clamp and the achievement check in
			// NormalizedSpeed.
			_normalizedSpeed = normalizedSpeed;
			SetDirection(direction);
		}
		public void SetDirection(Vector2 direction)
		{
			// Only the direction matters in the Normal state, because FixedUpdate rescales any
			// non-zero velocity to the computed speed.
			rigidbody2D.velocity = direction;
		}

		public void IncreaseSize(float amount = sizeIncrement)
		{
			var initialSize = Size;
			
			// Size clamps at 5, so growth can be smaller than requested or zero; zero growth skips
			// the resize and the sound. For example, 4.9 grows only to 5.
			Size += Mathf.Max(amount, sizeIncrement);

			if(Size - initialSize > 0)
			{
				SetSize(Size);
				Audio.PlayOneShot(CombineEffect);
			}
		}

		/// <summary>
		/// CurrentCatchSpell must be non-null and have a parent transform, because the catch stream
		/// is aimed from that parent.
		/// </summary>
		public void LockOwner(CatchSpell catchSpell, float duration)
		{
			CurrentCatchSpell = catchSpell;

			ownerLock = true;

			// Counts consecutive catches of the same ball by the same human-controlled owner; the
			// tenth awards the achievement and restarts the count.
			if(_owner != null && _owner.Player != null && !_owner.Player.IsBot)
			{
				if(_previousOwner == _owner)
				{
					juggleNautsCounter++;

					if(juggleNautsCounter >= 10)
					{
						AchievementManager.Instance.CompleteAchievement(AchievementID.JUGGLENAUTS);

						juggleNautsCounter = 0;
					}
				}
				else
				{
					juggleNautsCounter = 1;
				}
			}

			// A new catch replaces the previous unlock timer, so the lock lasts the latest
			// duration.
			if(ownerLockCoroutine != null)
			{
				StopCoroutine(ownerLockCoroutine);
			}

			ownerLockCoroutine = this.ExecuteAfter(duration, () => {
				ownerLock = false;
			});

			float speed = 10f;
			Transform origin = CurrentCatchSpell.transform.parent;
			CatchStream.startColor = CurrentCatchSpell.Owner.OutlineColor.Alpha(CatchStream.startColor.a);
			// Gives the stream particles just enough lifetime to cover the distance at 10 units
			// per second: 5 units gives 0.5 seconds.
			CatchStream.startLifetime = origin.transform.Distance2D(transform) / speed;
			CatchStream.transform.position = origin.position;
			CatchStream.transform.rotation = origin.GetDirection2D(transform).ToZQuaternion();
			CatchStream.Play();
		}

		/// <summary>
		/// Leaves CurrentCatchSpell set; only the lock flag and its timer are cleared.
		/// </summary>
		public void UnlockOwner()
		{
			if(ownerLockCoroutine != null)
			{
				StopCoroutine(ownerLockCoroutine);
			}

			ownerLock = false;
		}

		public void SetUnmergeable(float duration)
		{
			Unmergable = true;

			// Timers are not cancelled, so with overlapping calls the first one to expire clears
			// the flag.
			this.ExecuteAfter(duration, () => { Unmergable = false; } );
		}

		


		private int juggleNautsCounter = 0;





		private void Awake()
		{
			rigidbody2D = GetComponent<Rigidbody2D>();
			circleCollider2D = GetComponent<CircleCollider2D>();

			startingColliderRadius = circleCollider2D.radius;

			chargeUpEffectSource = GetComponent<AudioSource>();

			Audio = gameObject.SetupAudioSource();
			Audio.dopplerLevel = 1f;

			// Replaces the prefab reference with a separate scene instance that is not parented to
			// the ball, which is why Die and OnLevelReset handle it on their own.
			TrailParticles = Scene.InstantiateInScene<ParticleSystem>(TrailParticles, transform.position, Quaternion.identity);
			trailParticlesRenderer = TrailParticles.GetComponent<Renderer>();

			GlassGlint.color = GlassGlint.color.Alpha(0f);


			SetState(BallState.Normal);
			SetSize((int)Size);
		}

		private void OnEnable()
		{
			Balls.Add(this);
			BallColliders.Add(circleCollider2D);

			Level.AddResetable(this);

			// StationaryCheck is started again on each enable.
			StartCoroutine(StationaryCheck());
		}

		private void OnDisable()
		{
			Balls.Remove(this);
			BallColliders.Remove(circleCollider2D);

			Level.RemoveResetable(this);
		}

		private void Update()
		{
			CatchStream.EnableEmission(ownerLock);

			TrailParticles.gameObject.SetActive(State == BallState.Normal);
			TrailParticles.transform.position = transform.position;
			TrailParticles.transform.localScale = Vector3.one + Size * trailScaleIncrement;
			TrailParticles.EmissionRate((1f + Speed / MaxSpeed + Size) * 50f);
			TrailParticles.EnableEmission(CurrentCatchSpell == null);

			Trail.endWidth = Trail.startWidth = BallContainer.localScale.x * 10f;
			HeatTrail.startWidth = BallContainer.localScale.x * 16f;
			HeatTrail.endWidth = BallContainer.localScale.x * 13f;

			
			var velocity = rigidbody2D.velocity.magnitude;
			// InsideParticles' parent spins at 10 * Speed degrees per second.
			InsideParticles.transform.parent.Rotate(new Vector3(0f, 0f, 1f), 10 * Speed * Time.deltaTime, Space.Self);

			// Below 5 units per second the graphic keeps its last facing.
			if(velocity > 5f)
			{
				InsideGraphic.transform.rotation = rigidbody2D.velocity.ToZQuaternion();
			}

			var extraSize = 1;
			var sizeAdd = velocity * 0.01f;
			// Stretches the core along its motion: x scale moves toward 1 + speed * 0.01 by at
			// most 0.06 per frame, so 100 units per second targets 2.
			var lerpedSize = Mathf.MoveTowards(InsideGraphic.transform.localScale.x, extraSize + sizeAdd, 0.06f);
			InsideGraphic.transform.localScale = new Vector3(lerpedSize, extraSize, extraSize);

			Shadow.position = transform.position + ShadowOffset;




			if(CurrentCatchSpell != null)
			{
				// Assumes the catch spell's HeldBalls is not empty while CurrentCatchSpell is set;
				// pitch rises with launch progress and with speed.
				chargeUpEffectSource.pitch = 1.2f + CurrentCatchSpell.HeldBalls[0].LaunchDelayPercent * (Speed / Ball.MaxSpeed * 2.5f);
				chargeUpEffectSource.volume = Mathf.MoveTowards(chargeUpEffectSource.volume, 1f, Time.deltaTime * 3f);
			}
			else
			{
				chargeUpEffectSource.volume = Mathf.MoveTowards(chargeUpEffectSource.volume, 0f, Time.deltaTime * 8f);
			}

			if(SingletonBehaviour<Level>.Instance.EnableBallGlint)
			{
				UpdateGlassGlint();
			}
		}

		private void FixedUpdate()
		{
			if(State == BallState.Normal)
			{
				// A Normal ball at rest, whether held or stationary, is left at rest; only moving
				// balls are rescaled.
				if(rigidbody2D.velocity.magnitude != 0f)
				{
					rigidbody2D.velocity = rigidbody2D.velocity.normalized * Mathf.Clamp(Speed + Speed * SpeedBuff, minimumDebuffedSpeed, MaxSpeed);

					CheckAttraction();
				}
			}
			else
			{
				// A zero velocity normalizes to zero, so a still Floating ball stays still.
				rigidbody2D.velocity = rigidbody2D.velocity.normalized * FloatingSpeed;

				CheckAttraction();
			}

			// A caught ball that starts moving is switched to Floating, which also releases it
			// through SetState.
			if(rigidbody2D.velocity.magnitude > 0f && CurrentCatchSpell != null)
			{
				SetState(BallState.Floating);
			}
		}

		private void SetSize(float size)
		{
			// Restarting the single named routine means only the latest target size animates.
			this.StopAllRoutines("size");
			this.StartRoutine("size", SetSizeAsync(size));
		}

		private void UpdateGlassGlint()
		{
			var localPosition = new Vector3(0f, -0.5f, 0f);
			var color = GlassGlint.color;

			// Probes half a unit below the ball against a fixed layer mask. While overlapping,
			// alpha flickers toward a random 0.6..1.0; otherwise it fades out.
			if(Physics2D.OverlapPoint(transform.position + localPosition, 16384))
			{
				color.a = Mathf.MoveTowards(color.a, 0.6f + UnityEngine.Random.Range(0f, 0.4f), GlassGlintSpeed * Time.deltaTime);
			}
			else
			{
				color.a = Mathf.MoveTowards(color.a, 0f, GlassGlintSpeed * Time.deltaTime);
			}

			GlassGlint.color = color;

			GlassGlint.transform.localScale = Auto.Wave(0.30f, Vector3.one * 0.6f, Vector3.one) + Vector3.one * (Size + 1) * 0.1f;
		}

		private IEnumerator SetSizeAsync(float size)
		{
			InsideParticles.startLifetime = startingParticleLifeTime + size * particleLifeTimeIncrement;

			float growthTime = 0.6f;
			var newScale = startingScale * (1f + size);

			// The tween starts under the same "size" name, so a later SetSize stops it too. The
			// collider grows only after the tween's 0.6 seconds, so physics size jumps at the end.
			// For example, size 1 gives scale 0.1 and double the starting radius.
			yield return new WaitForFixedUpdate();

			this.StartRoutine("size", BallContainer.ScaleTo(newScale, growthTime, EaseType.ElasticOut));

			yield return new WaitForSeconds(growthTime);

			circleCollider2D.radius = startingColliderRadius * (1f + size);
		}



		private void OnCollisionEnter2D(Collision2D coll)
		{
			// Sparks are emitted for every contact, even while the ball is unmergeable.
			EmitSparks(coll.contacts[0].point);

			if(Unmergable)
			{
				return;
			}

			if(coll.gameObject.layer == UnitySettings.Layers.Spells)
			{
				var otherBall = coll.gameObject.GetComponent<Ball>();
				
				if(otherBall != null)
				{
					// A held ball that touches another ball is stopped in place.
					if(OwnerLock)
					{
						rigidbody2D.velocity = Vector2.zero;
					}


					// Both balls receive this callback; the merged flags make sure only one merge
					// happens per pair.
					if(Owner == otherBall.Owner && !merged && !otherBall.merged)
					{
						if(otherBall.OwnerLock || OwnerLock)
						{
							if(otherBall.OwnerLock)
							{
								MergeInto(otherBall);
							}
							else
							{
								otherBall.MergeInto(this);
							}
						}
						else
						{
							// On equal sizes, the other ball merges into this one.
							if(otherBall.Size > Size)
							{
								MergeInto(otherBall);
							}
							else
							{
								otherBall.MergeInto(this);
							}
						}
					}
				}
			}
			else
			{
				// Any hit outside the Spells layer, barriers included, tries to deal damage.
				TryDealDamage(coll.gameObject);
			}




			if(coll.gameObject.layer == UnitySettings.Layers.Barrier)
			{
				SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(FenceHit, coll.contacts[0].point.ToVector3(), 1.1f + Speed / MaxSpeed * 2f);

				if(State != BallState.Floating)
				{
					if(coll.gameObject.tag == "Fence")
					{
						SingletonBehaviour<EffectsPool>.Instance.EdgeSplashPrefab.Spawn(coll.contacts[0].point);
					}

					// The shake strength follows ScreenShakeCurve at normalized speed / 160,
					// scaled by 0.1.
					CameraController.Camera.Shake(ScreenShakeCurve.Evaluate(_normalizedSpeed / 160f) * 0.1f, 0.1f);
				}
			}
		}

		private void OnTriggerEnter2D(Collider2D col)
		{
			// Unowned balls never damage players through triggers.
			if(Owner == null)
			{
				return;
			}

			if(col.gameObject.layer == UnitySettings.Layers.Player)
			{
				TryDealDamage(col.gameObject);
			}
		}

		private void TryDealDamage(GameObject go)
		{
			// Floating or still balls deal no damage; otherwise the hit deals exactly one damage.
			if(State == BallState.Floating || Mathf.Approximately(0f, rigidbody2D.velocity.magnitude))
			{
				return;
			}

			var damagable = go.GetComponent<IDamagable>();

			if(damagable != null)
			{
				damagable.TakeDamage(1, gameObject);
			}
		}

		/// <summary>
		/// Disables the collider first so no more hits register. It then shrinks the ball to zero
		/// over 0.2 seconds and destroys it after 0.3 seconds.
		/// </summary>
		public void Implode()
		{
			CircleCollider2D.enabled = false;
			StopAllCoroutines();

			rigidbody2D.velocity = Vector2.zero;
			StartCoroutine(transform.ScaleTo(new Vector3(0f, 0f), sizeIncrement));

			InsideParticles.simulationSpace = ParticleSystemSimulationSpace.World;

			InsideParticles.EnableEmission(false);
			TrailParticles.EnableEmission(false);
			this.ExecuteAfter(0.3f, () => { Die(); });
		}


		private void EmitSparks(Vector2 position)
		{
			// Sprays sparks along the velocity, turned by a random whole angle from -30 to 30
			// degrees.
			SparksEffect.transform.rotation = rigidbody2D.velocity.Rotate(UnityEngine.Random.Range(-30, 31)).ToZQuaternion();
			SparksEffect.transform.position = position.ToVector3();
			// Emits 2 or 3 sparks per whole unit of Size, so balls smaller than 1 emit none.
			SparksEffect.Emit(UnityEngine.Random.Range(2, 4) * (int)Size);
		}

		/// <summary>
		/// The owner argument, not this ball's Owner, is given to the two new balls.
		/// </summary>
		public void Explode(SpellOwner owner = null)
		{
			if(Unmergable)
			{
				return;
			}

			// The shake strength is Size * 0.3, clamped to 0.8..2.
			CameraController.Camera.Shake(Mathf.Clamp(Size * 0.3f, 0.8f, 2f), 0.25f);
			CameraController.AddToAberrationAndIntensity(6, 1f);


			if(!SingletonBehaviour<Level>.Instance.IsInTrialMode)
			{
				Singleton<SpellDirector>.Instance.QueueCinematicEvent(new CinematicEvent {
						EventType = CinematicEventType.Explosion,
						Duration = 0.3f,
						ClockIDsToPause = new [] { TimeClock.Game, TimeClock.Intense }
				});
			}

			int ballCount = 2;

			// Shadows the class constant. Each child has an even chance to grow by (Size - 1) / 2,
			// at least 0.2: size 5 lets each child grow by 2.
			float sizeIncrement = Size - 1;
			for (int i = 0; i < ballCount; i++)
			{
				var newBall = Scene.InstantiateInScene<Ball>(Game.GlobalResources.BallPrefab, this.transform.position, Quaternion.identity);

				if(newBall == null)
				{
					continue;
				}

				// Children fly in random directions at 60% of this ball's normalized speed, never
				// below 1.
				newBall.Setup(UnityEngine.Random.insideUnitCircle.normalized, Mathf.Max(1, (int)(NormalizedSpeed * 0.6f)));
				newBall.Owner = owner;
				newBall.Unmergable = true;
				newBall.ExecuteAfter(postExplodeUnmergableTime, () => { newBall.Unmergable = false; } );

				if(RandomUtility.Bool())
				{
					newBall.IncreaseSize(sizeIncrement / ballCount);
				}
			}


			var explosion = Scene.InstantiateInScene<Explosion>(ExplosionPrefab, this.transform.position, Quaternion.identity);
			// The explosion is told whether the ball was unowned.
			explosion.Setup(SpellOutline.color, Owner == null);

			Die();
		}

		private bool merged;

		/// <summary>
		/// This ball is absorbed and destroyed, and otherBall keeps the larger size, the faster
		/// normalized speed and a recomputed owner.
		/// </summary>
		public void MergeInto(Ball otherBall)
		{
			otherBall.IncreaseSize(Size);
			otherBall.TryMixColors(this);

			if(NormalizedSpeed > otherBall.NormalizedSpeed)
			{
				otherBall.NormalizedSpeed = NormalizedSpeed;
			}

			if(otherBall.ownerLock)
			{
				otherBall.Rigidbody2D.velocity = Vector2.zero;
			}

			// Sizes are compared after otherBall has grown, so a tie, for example when both end up
			// at 5, leaves the merged ball unowned.
			otherBall.Owner = DetermineOwner(this, otherBall);

			merged = true;
			Die();
		}

		
		/// <summary>
		/// Equal sizes give no owner. Otherwise an owned ball beats an unowned one, and the larger
		/// ball wins: size 3 (owner A) against size 2 (owner B) gives A.
		/// </summary>
		private SpellOwner DetermineOwner(Ball ballOne, Ball ballTwo)
		{
			if(ballOne.Size == ballTwo.Size)
			{
				return null;
			}

			if(ballOne.Owner == null)
			{
				return ballTwo.Owner;
			}

			if(ballTwo.Owner == null)
			{
				return ballOne.Owner;
			}

			if(ballOne.Size > ballTwo.Size)
			{
				return ballOne.Owner;
			}
			else
			{
				return ballTwo.Owner;
			}
		}

		public void TryMixColors(Ball otherBall)
		{
			if(Owner != null && otherBall.Owner != null)
			{
				// Averages the two owners' colours with a black core; nothing happens unless both
				// balls are owned.
				SetSpellColor((Owner.Color + otherBall.Owner.Color) / 2f, Color.black);
			}
		}

		public void RefreshSpellColor()
		{
			if(_owner != null)
			{
				SetSpellColor(_owner.Color, Color.white);
			}
		}

		private Coroutine setSpellColorCoroutine;
		/// <summary>
		/// Stops any fade in progress so the latest request wins; a zero duration applies the
		/// colours during StartCoroutine itself.
		/// </summary>
		private void SetSpellColor(Color outsideColor, Color insideColor, float duration = 0)
		{
			if(setSpellColorCoroutine != null)
			{
				StopCoroutine(setSpellColorCoroutine);
			}

			setSpellColorCoroutine = StartCoroutine(SetSpellColorAsync(outsideColor, insideColor, duration));
		}
		private IEnumerator SetSpellColorAsync(Color outsideColor, Color insideColor, float duration)
		{
			// A white core selects the white trail particle material, and any other core selects
			// the black one.
			if(insideColor == Color.white)
			{
				trailParticlesRenderer.material = Game.GlobalResources.MagicalParticleWhite;
			}
			else
			{
				trailParticlesRenderer.material = Game.GlobalResources.MagicalParticleBlack;
			}

			float t = 0f;

			var startingOutlineColor = SpellOutline.color;
			var startingInsideColor = InsideGraphic.color;

			while(t < duration)
			{
				t += Time.deltaTime;

				// t is the raw elapsed time, used directly as the lerp factor.
				var currentColor = Color.Lerp(startingOutlineColor, outsideColor, t);
				

				SpellOutline.color = currentColor;
				InsideParticles.startColor = currentColor;

				TrailParticles.startColor = currentColor;
				SparksEffect.startColor = currentColor;

				InsideGraphic.color = Color.Lerp(startingInsideColor, insideColor, t);

				yield return null;
			}

			SpellOutline.color = outsideColor;
			InsideParticles.startColor = outsideColor;

			TrailParticles.startColor = outsideColor;
			SparksEffect.startColor = outsideColor;

			InsideGraphic.color = insideColor;
		}




		private Coroutine setSizeCoroutine;



		
		private Ball ballAttractedTo;

		private void CheckAttraction()
		{
			if(OwnerLock)
			{
				return;
			}

			// Picks the first listed ball that is at least as large, mergeable, moving, has the
			// same owner and lies within the attraction radius. Locked balls and balls already
			// attracted skip the search.
			if(ballAttractedTo == null)
			{
				for (int i = 0; i < Balls.Count; i++)
				{
					var otherBall = Balls[i];

					if(otherBall != null && otherBall != this && otherBall.Size >= Size && !otherBall.Unmergable && otherBall.Owner == Owner && otherBall.Rigidbody2D.velocity != Vector2.zero)
					{
						if(Vector3.Distance(transform.position, otherBall.transform.position) <= attractTriggerRadius)
						{
							StartCoroutine(Attract(otherBall));
							break;
						}
					}
				}
			}
		}

		private IEnumerator Attract(Ball otherBall)
		{
			// Stays in effect until the ball is locked, the target is destroyed or changes owner,
			// or the distance exceeds the attraction radius plus 0.2.
			ballAttractedTo = otherBall;

			var waitFor = new WaitForFixedUpdate();

			while(!OwnerLock && otherBall != null && otherBall.Owner == Owner)
			{
				float falloff = attractTriggerRadius + sizeIncrement;
				float distance = Vector2.Distance(otherBall.Rigidbody2D.position, rigidbody2D.position);

				if(distance > falloff)
                {
					ballAttractedTo = null;
					yield break;
                }

				// Aims at where the target will be after one physics step.
				var otherBallPosition = otherBall.Rigidbody2D.position + otherBall.Rigidbody2D.velocity * Time.fixedDeltaTime;

				
				var velocity = rigidbody2D.velocity;

				var targetDir = rigidbody2D.position.GetDirection2D(otherBallPosition);
				var currentDirection = velocity.normalized;

				// Keeps the speed but turns 40% of the remaining angle each step; a 30 degree gap
				// turns 12 degrees.
				rigidbody2D.velocity = velocity.magnitude * currentDirection.Rotate(currentDirection.AngleTo(targetDir) * postExplodeUnmergableTime);

				yield return waitFor;
			}

			ballAttractedTo = null;
		}



		private bool isStationary
		{
			get
			{
				return rigidbody2D.velocity == Vector2.zero;
			}
		}

		/// <summary>
		/// Counts time at exactly zero velocity, only while player input is enabled. After 20
		/// seconds it pushes the ball in a random direction and sets Floating, so FixedUpdate keeps
		/// it moving at FloatingSpeed.
		/// </summary>
		private IEnumerator StationaryCheck()
		{
			while(true)
			{
				if(isStationary)
				{
					float t = 0f;
					while(t < maxStationaryTime)
					{
						if(!isStationary)
						{
							break;
						}

						if(PlayerInput.Enabled)
						{
							t += Time.deltaTime;
						}

						yield return null;
					}

					if(t >= maxStationaryTime)
					{
						rigidbody2D.velocity = UnityEngine.Random.insideUnitCircle.NormalizedDirection();
						SetState(BallState.Floating);
					}
				}

				yield return null;
			}
		}

		/// <summary>
		/// Detaches the trail to the scene so its particles can fade over their start lifetime
		/// after the ball is gone. An inactive trail, as in the Floating state, is destroyed at
		/// once.
		/// </summary>
		private void Die()
		{
			if(TrailParticles != null)
			{
				TrailParticles.transform.SetParent(Scene.CurrentScene);
				TrailParticles.EnableEmission(false);
				if(TrailParticles.gameObject.activeSelf)
				{
					TrailParticles.DestroyAfter(TrailParticles.startLifetime);
				}
				else
				{
					Destroy(TrailParticles.gameObject);
				}
			}
			
			Destroy(gameObject);
		}

		/// <summary>
		/// On level reset, the trail and the ball are destroyed immediately, with no fade.
		/// </summary>
		public void OnLevelReset()
		{
			if(TrailParticles != null)
			{
				Destroy(TrailParticles.gameObject);
			}
			Destroy(gameObject);
		}
	}
}
