/*
 * Item variant that, after base.Awake has created its logic, copies its spell settings into that
 * logic if it is an UltimatePowerup.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class UltimateItem : PowerupItem
	{
		[Header("Spell Meta Data")]
		public string SpellCinematicName;
		public Spell SpellPrefab;
		public Spell[] SpellPrefabs;
		public Color SpellColor;
		public AudioClip CinematicSound;
		public bool Directional = true;

		protected override void Awake()
		{
			base.Awake();

			var powerup = Powerup as UltimatePowerup;
			if (powerup != null)
			{
				// A single SpellPrefab takes priority. Otherwise one entry from SpellPrefabs is
				// picked at random, once per item in Awake. If neither is set, the logic keeps its
				// own value.
				if (SpellPrefab != null)
				{
					powerup.SpellPrefab = SpellPrefab;
				}
				else if (SpellPrefabs != null && SpellPrefabs.Length > 0)
				{
					powerup.SpellPrefab = SpellPrefabs.PickRandom();
				}

				powerup.SpellCinematicName = SpellCinematicName;
				powerup.SpellColor = SpellColor;
				powerup.Directional = Directional;
				powerup.CinematicSound = CinematicSound;
			}
		}
	}
}
