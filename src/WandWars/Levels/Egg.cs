/*
 * An egg that is registered in a static list while enabled. Each frame it works out which player's
 * hold zone, if any, is holding it. A zone with PlayerNumber.None that contains the egg blocks
 * scoring altogether. Otherwise, the first enabled player zone containing the egg gains game-clock
 * time, or loses it for a rotten egg, and that player becomes the holder.
 */
using UnityEngine;
using System.Collections.Generic;
using Staple;
using UnityEngine.Events;

namespace WandWars
{
	public class Egg : MonoBehaviour, ISmackable
	{
		public enum EggState
		{
			Normal,
			Hatching
		}

		public EggState State;
		public Transform CenterLocation;
		public bool RottenEgg;

		public UnityEvent OnPickedUp;
		public UnityEvent OnDropped;

		List<EggHoldZone> candidateZones = new List<EggHoldZone>();

		public static List<Egg> All = new List<Egg>();

		public PlayerNumber CurrentlyHeldByPlayerNumber {
			get;
			set;
		}

		void OnEnable() {
			All.Add(this);
		}

		void OnDisable() {
			All.Remove(this);
		}

		/// <summary>
		/// A smack is applied as an impulse on the egg's Rigidbody2D, and the egg always reports
		/// that it accepted it.
		/// </summary>
		public bool ReceiveSmack(Vector2 force, GameObject source) {
			GetComponent<Rigidbody2D>().AddForce(force, ForceMode2D.Impulse);
			return true;
		}

		void Update() {
			candidateZones.Clear();
			CurrentlyHeldByPlayerNumber = PlayerNumber.None;

			bool seen = false;
			for (int i = 0; i < EggHoldZone.All.Count; i++) {
				var zone = EggHoldZone.All[i];

				// Each egg rewrites every zone's lit flag from the other eggs' holders, so a zone
				// stays lit if any other egg already claims its player.
				zone.IsEggInside = zone.PlayerNumber != PlayerNumber.None && All.Exists(egg => egg != this && egg.CurrentlyHeldByPlayerNumber == zone.PlayerNumber);

				if (zone.Enabled && zone.IsInside(CenterLocation.position)) {
					if (zone.PlayerNumber == PlayerNumber.None) {
						seen = true;
					}
					else {
						candidateZones.Add(zone);
					}
				}
			}

			// Only candidateZones[0] scores, so an egg inside overlapping player zones counts for
			// whichever was registered first in EggHoldZone.All.
			if (!seen && candidateZones.Count > 0) {
				candidateZones[0].TimeInsideZone.Value += (RottenEgg ? -1 : 1) * SingletonBehaviour<GameTime>.Instance.DeltaTime(TimeClock.Game);
				candidateZones[0].IsEggInside = true;
				CurrentlyHeldByPlayerNumber = candidateZones[0].PlayerNumber;
			}
		}
	}
}
