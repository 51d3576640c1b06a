/*
 * Drives a player's avatar visuals: it scales movement by the held broom, turns the broom to the
 * last move direction each frame, toggles dash particles and a blur trail, plays ability
 * animations and sounds, and swaps or throws off the broom. Awake records the broom's local offset
 * so that replacement brooms sit in the same spot. Sprites slot 1 holds the broom renderer, which
 * SetBroom refreshes on each swap.
 */
using Staple;
using System;
using UnityEngine;

namespace WandWars
{
	public class PlayerAvatar : EntityAvatar
	{
		public Vector3 BroomLocalPosition { get; private set; }

		/// <summary>
		/// The broom scales speed: a base of 10 with PercentSpeed 1.5 gives 15.
		/// </summary>
		public override float Speed => base.Speed * Broom.PercentSpeed;

		public override float DashSpeed => base.DashSpeed * Broom.PercentSpeed;

		public Broom Broom;

		public GameObject FireTrail;

		public SpriteBlurTrail BlurTrail;

		private PlayerController playerEntity;

		private ParticleSystem dashParticleTrail;

		protected override void Awake()
		{
			base.Awake();
			// This is captured before any swap, so SetBroom can place new brooms at the original
			// offset.
			BroomLocalPosition = Broom.transform.localPosition;
			// The trail sits 0.2 units below the combined broom and body offset.
			dashParticleTrail = this.InstantiateAndParent<ParticleSystem>(Game.GlobalResources.PlayerDashParticleTrailPrefab, Broom.transform.localPosition + Body.localPosition + new Vector3(0f, -0.2f, 0f));
			EnsureSprites();
		}

		private void Start()
		{
			dashParticleTrail.startColor = gameEntity.SpellOwner.Color;
		}

		private void Update()
		{
			AnimateBroom();
			// Particles show only while dashing faster than 5 units; the blur also shows whenever
			// the broom boosts above 100%.
			Utils.EnableEmission(dashParticleTrail, playerEntity.InDash && gameEntity.Velocity.magnitude > 5f);
			BlurTrail.Enabled = (playerEntity.InDash || Broom.PercentSpeed > 1f);
		}

		public void SetBroom(Broom broom, bool launchBroom = true)
		{
			if (launchBroom)
			{
				LaunchBroom();
			}
			else
			{
				// Without a launch, the old broom is removed at once instead of flying off.
				UnityEngine.Object.Destroy(Broom.gameObject);
			}
			Broom = broom;
			Broom.transform.SetParent(Body, worldPositionStays: false);
			Broom.transform.localPosition = BroomLocalPosition;
			Broom.transform.localScale = Vector3.one;
			// Slot 1 matches the broom entry from EnsureSprites and takes the first renderer
			// found, inactive children included.
			Sprites[1] = Broom.GetComponentsInChildren<SpriteRenderer>(includeInactive: true)[0];
			Sprites[1].color = playerEntity.OutlineColor.Alpha(0f);
		}

		public override void SetEntity(GameEntity entity)
		{
			base.SetEntity(entity);
			playerEntity = (gameEntity as PlayerController);
		}

		public override void AbilityOne()
		{
			animator.Play("cast");
			// Once the cast clip ends, this switches to the holding pose only if cast is still
			// playing, so a recovery started meanwhile is not overridden.
			this.ExecuteAfter(animator.CurrentClip.Length, animator.ClockID, delegate
			{
				if (animator.CurrentClip.ID == "cast")
				{
					animator.Play("cast_holding");
				}
			});
			if (RandomUtility.Bool())
			{
				Audio.PlayRandomVoiceClip(1.1f, 1f);
			}
			Audio.AbilityOne();
		}

		public override void AbilityOneRecovery()
		{
			animator.Play("cast_recovery");
			Audio.AbilityOneRecovery();
			Broom.SetNormalSprite();
		}

		public override void AbilityTwo()
		{
			animator.Play("ultimate");
			Audio.AbilityTwo();
			Broom.SetUltimateSprite();
		}

		public override void AbilityThree()
		{
			animator.Play("cast");
			this.ExecuteAfter(animator.CurrentClip.Length, animator.ClockID, delegate
			{
				if (animator.CurrentClip.ID == "cast")
				{
					animator.Play("cast_holding");
				}
			});
			Audio.AbilityThree();
		}

		public override void AbilityThreeRecovery()
		{
			animator.Play("cast_recovery");
			// This reuses the ability-one recovery sound.
			Audio.AbilityOneRecovery();
			Broom.SetNormalSprite();
			Audio.PlayRandomVoiceClip(1.3f, 1f);
		}

		public void Dash()
		{
			SimpleAnimation simpleAnim = Scene.InstantiateInScene<SimpleAnimation>(Game.GlobalResources.PlayerDashEffectPrefab, Broom.transform.position, Quaternion.identity);
			simpleAnim.SpriteRenderer.color = playerEntity.DefaultColor;
			// When the effect finishes, it shrinks to zero over 0.2 s and then destroys its
			// object.
			simpleAnim.AnimationComplete += delegate
			{
				RoutineSequence routineSequence = new RoutineSequence(simpleAnim, Auto.ScaleTo(simpleAnim.transform, Vector3.zero, 0.2f));
				routineSequence.Add(delegate(Component c)
				{
					UnityEngine.Object.Destroy(c.gameObject);
				});
				routineSequence.Start();
			};
		}

		public override void Die(GameEntity entity, GameObject killSource)
		{
			Audio.Death(entity, killSource);
			LaunchBroom();
			// The trail is moved to the scene so it outlives the avatar, then destroyed after its
			// duration.
			dashParticleTrail.transform.SetParent(Scene.CurrentScene);
			Utils.EnableEmission(dashParticleTrail, false);
			dashParticleTrail.DestroyAfter(dashParticleTrail.duration);
		}

		protected override void EnsureSprites()
		{
			Sprites = new SpriteRenderer[2]
			{
				Body.GetComponent<SpriteRenderer>(),
				Broom.GetComponent<SpriteRenderer>()
			};
		}

		private void AnimateBroom()
		{
			Vector2 vector = gameEntity.LastMoveDirection;
			Transform parent = Broom.transform.parent;
			// A mirrored parent flips x, so x is negated: with a parent scale x of -1, a move of
			// (1,0) becomes x = -1, giving the broom a y scale of -1.
			if (parent.localScale.x < 0f)
			{
				vector.x = 0f - vector.x;
			}
			Vector3 localScale = Broom.transform.localScale;
			localScale.y = ((vector.x < 0f) ? (-1) : 1);
			Broom.transform.localScale = localScale;
			if (gameEntity.NeedsToFaceOtherWay)
			{
				Broom.transform.rotation = vector.ToZQuaternion();
			}
			else
			{
				Broom.SetDirection(vector);
			}
		}

		private void LaunchBroom()
		{
			Broom.SetNormalSprite();
			// The broom is detached into the scene and reset to unit scale, and BroomExit with the
			// fire trail takes over.
			Broom.transform.SetParent(Scene.CurrentScene);
			Broom.transform.localScale = Vector3.one;
			BroomExit broomExit = Broom.gameObject.AddComponent<BroomExit>();
			broomExit.Setup(FireTrail);
		}
	}
}
