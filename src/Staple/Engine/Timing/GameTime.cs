/*
 * Drives Unity's global time scale plus four independent clocks, each fed Time.unscaledDeltaTime
 * every frame from Update. Pause saves the global scale and each clock's scale, then sets them all
 * to zero. Unpause puts the saved values back. SlowMotion sets the global scale and the chosen
 * clocks, then one coroutine counts the duration down in unscaled time, skipping paused frames,
 * and resets everything to 1. The ExecuteAfter extension runs an action once a chosen clock's
 * accumulated DeltaTime has used up a delay.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Staple
{
	public class GameTime : SingletonBehaviour<GameTime>
	{
		/// <summary>
		/// Roughly one sixtieth of a second, as the inline note says.
		/// </summary>
		public static readonly float fixedStep = 0.0167f /* 60fps */;
		public const int NumberOfClocks = 4;
		public static float TimeScale
		{
			get { return Time.timeScale; }
			set { Time.timeScale = value; }
		}

		public bool Paused { get { return paused; } }

		public bool Locked { get; set; }

		private bool paused;
		private float prePauseTimeScale;
		private float slowMoDuration = 0.0f;
		private Clock[] clocks;

		public void Pause()
		{
			// The global scale is saved before it is zeroed so that Unpause can restore it.
			prePauseTimeScale = TimeScale;
			TimeScale = 0.0f;

			foreach (var clock in clocks)
			{
				// Each clock keeps its own pre-pause scale in PreviousTimeScale, and Unpause reads
				// it back from there.
				clock.PreviousTimeScale = clock.TimeScale;
				clock.TimeScale = TimeScale;
			}

			paused = true;
		}

		public void Unpause()
		{
			TimeScale = prePauseTimeScale;

			foreach (var clock in clocks)
			{
				clock.TimeScale = clock.PreviousTimeScale;
			}

			paused = false;
		}

		public void SetTimeScale(int clockID, float timeScale)
		{
			clocks[clockID].TimeScale = timeScale;
		}

		public float GetTimeScale(int clockID)
		{
			return clocks[clockID].TimeScale;
		}

		/// <summary>
		/// Does nothing while Locked is set. The new scale takes effect at once, both globally and
		/// on the listed clocks.
		/// </summary>
		public void SlowMotion(float timeScale, float duration, params int[] clocksToAffect)
		{
			if (Locked) return;

			TimeScale = timeScale;

			foreach (var clockID in clocksToAffect)
			{
				clocks[clockID].TimeScale = timeScale;
			}

			var oldSlowMoDuration = slowMoDuration;

			slowMoDuration = duration;

			// Only one countdown coroutine runs at a time. If a call arrives while one is active,
			// it only replaces the remaining duration. For example, with 1s left, a call of
			// SlowMotion(0.5f, 3f) restarts the countdown at 3s. When it ends, only the clocks
			// passed to the first call are reset to 1.
			if (oldSlowMoDuration <= 0f)
			{
				StartCoroutine(SlowMotionAsync(timeScale, duration, clocksToAffect));
			}
		}

		private IEnumerator SlowMotionAsync(float timeScale, float duration, params int[] clocksToAffect)
		{
			while (slowMoDuration > 0f)
			{
				// The countdown uses unscaled time so it still advances when the scale is below 1.
				// The paused check freezes it during Pause.
				if (!paused) slowMoDuration -= Time.unscaledDeltaTime;
				yield return null;
			}

			foreach (var clockID in clocksToAffect)
			{
				clocks[clockID].TimeScale = 1f;
			}

			TimeScale = 1f;
			// The lock is released when the slow motion ends.
			Locked = false;
		}

		protected override void Awake()
		{
			base.Awake();

			// A scene change resets only the global scale to 1, not the per-clock scales.
			SceneLoader.BeforeSceneChanged += OnBeforeSceneChanged;

			// The clocks exist only after Awake, so any clock call before then hits a null array.
			clocks = new Clock[NumberOfClocks];
			for (int i = 0; i < NumberOfClocks; i++)
			{
				clocks[i] = new Clock();
			}
		}

		private void OnBeforeSceneChanged()
		{
			TimeScale = 1f;
		}

		/// <summary>
		/// clockID must be between 0 and NumberOfClocks - 1, or the array index throws.
		/// </summary>
		public float DeltaTime(int clockID)
		{
			return clocks[clockID].DeltaTime;
		}

		private void Update()
		{
			for (int i=0; i<clocks.Length; i++)
			{
				clocks[i].Update(Time.unscaledDeltaTime);
			}
		}

		private IEnumerator WaitForRealSeconds(float time)
		{
			while (time > 0)
			{
				time -= Time.unscaledDeltaTime;
				yield return null;
			}
		}
	}

	public static class GameTimeExtensions
	{
		public static void ExecuteAfter(this MonoBehaviour behaviour, float time, int clockID, Action action)
		{
			behaviour.StartCoroutine(ExecuteAfterAsync(time, clockID, action));
		}

		/// <summary>
		/// The first iteration runs inside StartCoroutine, so a time of 0 or less runs the action
		/// immediately. The coroutine belongs to the given behaviour, so destroying it or
		/// deactivating its GameObject cancels the action.
		/// </summary>
		private static IEnumerator ExecuteAfterAsync(float time, int clockID, Action action)
		{
			while (time > 0)
			{
				time -= GameTime.Instance.DeltaTime(clockID);
				yield return null;
			}

			action();
		}
	}
}
