/*
 * Drives screen-wide drama effects from ball speed. Each frame it keeps or picks a target ball
 * above BallSpeedThreshold and turns its speed into DramaAmount. It then maps that amount onto
 * color-correction tangents, saturation, screen shake, particle emission, a looping clip's volume
 * and a mixer snapshot blend. Colors come from the static LevelConfig set by the active
 * LevelDrama, and nothing runs while it is null or DisableDrama is set. Level resets zero the
 * amount, clear particles and restore normal audio.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System;
using UnityEngine.Audio;
using Staple;
using Random = UnityEngine.Random;

namespace WandWars
{
	[RequireComponent (typeof(ColorCorrectionCurves))]
	public class DramaDirector : SingletonBehaviour<DramaDirector>, ILevelResetHandler
	{
		/// <summary>
		/// Static so the enabled LevelDrama can hand itself over without a reference; Update
		/// returns early while it is null.
		/// </summary>
		public static LevelDrama LevelConfig;
		public bool DisableDrama;
		[Range(0, 1f)]
		public float DramaAmount;
		/// <summary>
		/// When set, percentOverThreshold returns DramaAmount unchanged, so the inspector slider
		/// drives the effects instead of ball speed; OnLevelReset clears it.
		/// </summary>
		public bool ManualDrama;
		public int BallSpeedThreshold = 100;
		/// <summary>
		/// Forces the color, particle and audio refresh every frame even when DramaAmount has not
		/// changed.
		/// </summary>
		public bool UpdateEveryFrame;
		/// <summary>
		/// Baseline curve whose key 0 out tangent and key 1 in tangent are blended toward each
		/// channel's curve as drama rises; it needs at least two keys.
		/// </summary>
		public AnimationCurve MinCurve;

		[Header("Particles")]
		public DramaParticles DramaParticlesPrefab;
		public FloatRange StreakAmount;
		public CurvedFloatRange LightningAmount;
		public FloatRange StreakSpeed;
		public CurvedFloatRange ScreenShakeRange;

		[Header("Audio")]
		public AudioMixer Mixer;
		public AudioMixerSnapshot NormalSnapshot;
		public AudioMixerSnapshot MaxDramaSnapshot;
		public AudioClip DramaBackground;

		private ColorCorrectionCurves colorCorrectionCurves;
		private Ball target;
		private float previousDramaAmount;
		private DramaParticles dramaParticles;
		private AudioSource audioSource;

		protected override void Awake()
		{
			base.Awake();
			// Background clip plays as 2D audio (spatialBlend 0) and loops; OnEnable starts it at
			// volume 0.
			audioSource = gameObject.SetupAudioSource(null);
			audioSource.spatialBlend = 0;
			audioSource.clip = DramaBackground;
			audioSource.loop = true;
			colorCorrectionCurves = GetComponent<ColorCorrectionCurves>();
			// Particles are created once and reused, and are silenced straight away so they start
			// off.
			dramaParticles = Scene.InstantiateInScene(DramaParticlesPrefab, Vector3.zero, Quaternion.identity);
			DisableParticles();
			ResetToNormalAudio();
		}

		private void Update()
		{
			if(LevelConfig == null || DisableDrama) return;
			if(target != null)
			{
				// Below the threshold the target is released; percentOverThreshold then yields 0,
				// and the changed amount makes the block below reset particles and audio.
				if(target.NormalizedSpeed < BallSpeedThreshold)
				{
					target = null;
					DisableParticles();
				}
				else if(target.State == Ball.BallState.Floating && target.CurrentCatchSpell == null)
				{
					// A floating ball with no catch spell stops streaks but stays the target, so
					// colors still follow its speed.
					for(int i = 0; i < dramaParticles.StreakParticles.Length; i++)
					{
						dramaParticles.StreakParticles[i].EmissionRate(0);
					}
				}
				else
				{
					for(int i = 0; i < dramaParticles.StreakParticles.Length; i++)
					{
						dramaParticles.StreakParticles[i].startSpeed = StreakSpeed.Lerp(DramaAmount);
						dramaParticles.StreakParticles[i].EmissionRate(StreakAmount.Lerp(DramaAmount));
					}
				}
			}
			else
			{
				// Integer scan for the fastest ball strictly above the threshold; on a tie the
				// earlier ball wins because the comparison is strict.
				var fastestBall = 0;
				for(int i = 0; i < Ball.Balls.Count; i++)
				{
					Ball b = Ball.Balls[i];
					if(b.NormalizedSpeed > BallSpeedThreshold && b.NormalizedSpeed > fastestBall)
					{
						target = b;
						fastestBall = b.NormalizedSpeed;
					}
				}
			}

			// e.g. threshold 100, Ball.MaxNormalizedSpeed 200 and speed 150 give (150 - 100) /
			// (200 - 100) = 0.5.
			DramaAmount = percentOverThreshold;
			if(DramaAmount > 0 && Game.Settings.ScreenShakeAmount > 0 && !GameTime.Instance.Paused)
			{
				float shakeAmount = ScreenShakeRange.Evaluate(DramaAmount) * Game.Settings.ScreenShakeAmount;
				if(Level.Instance != null && Level.Instance.IsInTrialMode)
				{
					// Trial mode shakes at 40% strength.
					shakeAmount *= 0.4f;
				}
				// Offset is uniform in a square of half-width shakeAmount on x and y.
				transform.position += new Vector3(Random.Range(-shakeAmount, shakeAmount), Random.Range(-shakeAmount, shakeAmount));
			}
			// Colors, particles and audio are refreshed only when the amount changed since last
			// frame, unless UpdateEveryFrame is set.
			if(UpdateEveryFrame || previousDramaAmount != DramaAmount)
			{
				float t = DramaAmount;
				// At 1 or more the super-luminal curves take over if the level enables them;
				// otherwise the normal curves are paired with their SuperLuminalSaturation.
				if(DramaAmount >= 1f)
				{
					if(LevelConfig.UseSuperLuminalConfig)
					{
						// I wanted to allow color curves to not be totally crap so I decided to create keyframes on the fly with the tangents from the min and max
						ApplyColorCurves(t, LevelConfig.SuperLuminalConfig.RedChannel, LevelConfig.SuperLuminalConfig.GreenChannel, LevelConfig.SuperLuminalConfig.BlueChannel);
						colorCorrectionCurves.saturation = LevelConfig.SuperLuminalConfig.SuperLuminalSaturation;
					}
					else
					{
						ApplyColorCurves(t, LevelConfig.DramaColorConfig.RedChannel, LevelConfig.DramaColorConfig.GreenChannel, LevelConfig.DramaColorConfig.BlueChannel);
						colorCorrectionCurves.saturation = LevelConfig.DramaColorConfig.SuperLuminalSaturation;
					}
				}
				else
				{
					ApplyColorCurves(t, LevelConfig.DramaColorConfig.RedChannel, LevelConfig.DramaColorConfig.GreenChannel, LevelConfig.DramaColorConfig.BlueChannel);
					colorCorrectionCurves.saturation = LevelConfig.DramaColorConfig.Saturation.Lerp(t);
				}
				// Rebuilds the effect from the curves and saturation just assigned.
				colorCorrectionCurves.UpdateParameters();
				if(DramaAmount <= 0)
				{
					DisableParticles();
					ResetToNormalAudio();
				}
				else
				{
					Array.ForEach(dramaParticles.LightningParticles, x => x.EmissionRate(LightningAmount.Evaluate(t)));
					audioSource.volume = t;
					// Weights 1 - t and t blend the snapshots instantly; e.g. t 0.3 gives 70%
					// normal and 30% max drama.
					Mixer.TransitionToSnapshots(new AudioMixerSnapshot[]{NormalSnapshot, MaxDramaSnapshot}, new float[]{1 - t, t}, 0f);
				}
			}
			previousDramaAmount = DramaAmount;
		}

		/// <summary>
		/// For each channel, tangents are lerped from MinCurve toward that channel's curve by t, so
		/// t 0 gives MinCurve's shape and t 1 the channel's.
		/// </summary>
		private void ApplyColorCurves(float t, AnimationCurve red, AnimationCurve green, AnimationCurve blue)
		{
			colorCorrectionCurves.redChannel = ApplyTangents(colorCorrectionCurves.redChannel, Mathf.Lerp(MinCurve.keys[0].outTangent, red.keys[0].outTangent, t), Mathf.Lerp(MinCurve.keys[1].inTangent, red.keys[1].inTangent, t));
			colorCorrectionCurves.greenChannel = ApplyTangents(colorCorrectionCurves.greenChannel, Mathf.Lerp(MinCurve.keys[0].outTangent, green.keys[0].outTangent, t), Mathf.Lerp(MinCurve.keys[1].inTangent, green.keys[1].inTangent, t));
			colorCorrectionCurves.blueChannel = ApplyTangents(colorCorrectionCurves.blueChannel, Mathf.Lerp(MinCurve.keys[0].outTangent, blue.keys[0].outTangent, t),  Mathf.Lerp(MinCurve.keys[1].inTangent, blue.keys[1].inTangent, t));
		}

		private void DisableParticles()
		{
			Array.ForEach(dramaParticles.LightningParticles, x => x.EmissionRate(0));
			Array.ForEach(dramaParticles.StreakParticles, x => x.EmissionRate(0));
		}

		private void ResetToNormalAudio()
		{
			audioSource.volume = 0;
			Mixer.TransitionToSnapshots(new AudioMixerSnapshot[]{NormalSnapshot}, new float[]{1f}, 0f);
		}

		/// <summary>
		/// Keys are fixed at (0,0) and (1,1), so only the end tangents vary; tangent modes are
		/// copied from the current curve's first two keys.
		/// </summary>
		private AnimationCurve ApplyTangents(AnimationCurve curve, float key0out, float key1in)
		{
			return new AnimationCurve(
				new Keyframe(){time = 0, value = 0, outTangent = key0out, tangentMode = curve.keys[0].tangentMode}, 
				new Keyframe(){time = 1, value = 1, inTangent = key1in, tangentMode = curve.keys[1].tangentMode}
			);
		}

		public void OnLevelReset()
		{
			DramaAmount = 0f;
			// Clear removes live particles at once, and DisableParticles then stops new ones.
			Array.ForEach(dramaParticles.LightningParticles, x => x.Clear());
			Array.ForEach(dramaParticles.StreakParticles, x => x.Clear());
			DisableParticles();
			ResetToNormalAudio();
			ManualDrama = false;
		}

		private void OnEnable()
		{
			// Only enabled instances are registered, so a disabled director gets no OnLevelReset.
			Level.AddResetable(this);
			audioSource.Play();
			audioSource.volume = 0;
		}

		private void OnDisable()
		{
			Level.RemoveResetable(this);
		}

		/// <summary>
		/// Gives the current value in manual mode and 0 without a target. Otherwise it gives the
		/// target's share of the speed band between BallSpeedThreshold and Ball.MaxNormalizedSpeed,
		/// in floating point.
		/// </summary>
		private float percentOverThreshold
		{
			get
			{	
				if(ManualDrama)
				{
					return DramaAmount;
				}
				if(target == null)
				{
					return 0f;
				}
				return (float)(target.NormalizedSpeed - BallSpeedThreshold) / (Ball.MaxNormalizedSpeed - BallSpeedThreshold);
			}
		}
	}
}
