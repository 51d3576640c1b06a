/*
 * Holds a trial's identity and lifecycle hooks for subclasses, along with the difficulty curves
 * that turn a trial index into wave, budget, entity, shield and turret counts. Stages cycle
 * through a fixed list of 12 level names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Staple;

namespace WandWars
{
	public abstract class TrialBase
    {
		#region Properties

		public string Name;
		public int TrialIndex;
		public bool Success;
		public string Stage;
		public MatchBase Match;

		#endregion

		#region Methods 

		public abstract void Start();
		public abstract void OnTeleportedOut();
		public abstract void OnFailure();
		public abstract void Tick();
		public abstract bool IsTrialInProgress();
		public abstract IEnumerator Prepare();
		public abstract IEnumerator AfterPlayersSpawned();


		#endregion

		#region Members

		protected List<string> excludedPowerups = new List<string>()
		{
			"haste",
			"clone"
		};

        /// <summary>
        /// GetStages and Trial's skill progression both depend on the length of this list.
        /// </summary>
        protected string[] levelProgression = new[]
        {
            "Trialground_A",
            "Trialground_B",
            "Trialground_I",
            "Trialground_C",
            "Trialground_D",
            "Trialground_I",
            "Trialground_E",
            "Trialground_F",
            "Trialground_I",
            "Trialground_G",
            "Trialground_H",
            "Trialground_I",
        };

		#endregion

        #region Methods

        public void EnsureBall()
        {
			if (Ball.Balls.Count <= 0)
			{
				// Spawns a ball for a random player with a primary entity, only when no ball
				// exists.
				Match.PlayerSpawn.SpawnBall(Match.Players.Where(x => x.PrimaryEntity != null).ToArray().PickRandom().PrimaryEntity);
			}
		}

		public virtual string[] GetStages()
		{
			// Wraps around, so TrialIndex 12 uses the first stage again.
			var stageIndex = TrialIndex % levelProgression.Length;
			return new string[] { levelProgression[stageIndex] };
		}

		public int GetNumberOfWaves(int x)
		{
			// At x = 3 the terms give 0.52 + 1.55 - 1.4 + 0.8 = 1.47, which rounds to 1; results
			// are clamped to 1 through 10.
			var num = Mathf.RoundToInt(0.3f * Mathf.Sqrt(x) + ((0.5f * (Mathf.Pow(x, 1.03f))) - (1.4f * (Mathf.Floor(x / 3f)))) + 0.8f);
			return Mathf.Clamp(num, 1, 10);
		}

		public int GetNumberOfPremadeWaveEntities(int x)
        {
			return Mathf.RoundToInt(0.8f * (Mathf.Pow(x, 0.9f)));
		}

		public int GetPointPool(int x)
		{
			// Linear budget; x = 4 gives 15.
			return Mathf.RoundToInt(2.75f * (Mathf.Pow(x, 1.00f)) + 4);
		}

		public int GetMaxNumberOfEntities(float x)
		{
			// This guard keeps the log argument positive; at x = 1, log10(15) squared is 1.38,
			// plus 1 gives 2.38, which rounds to 2.
			if (x <= 0.2f)
				return 1;

			//log10(15x)^2 + 1
			return Mathf.RoundToInt(Mathf.Pow(Mathf.Log10(15 * x), 2) + 1);
		}

		public float GetChanceOfShield(float x)
        {
			// Quadratic: x = 10 gives 0.6.
			return 0.006f * Mathf.Pow(x, 2);
		}

		public int GetNumberOfTurrets(int x)
		{
			// The low bound is negative for small x, so early trials often clamp to 0; at x = 8
			// the range is 0 to about 2.14.
			return Mathf.RoundToInt(Mathf.Clamp(Random.Range((0.125f * x) - 1, (Mathf.Pow(x, 0.55f)) - 1), 0, 15));
		}

		protected ArcadeResources resources
		{
			get { return ArcadeDirector.ArcadeResources; }
		}

		#endregion
	}
}
