/*
 * Holds the spell settings that UltimateItem fills in. Use raises Expired and destroys the logic
 * object, while Drop destroys the whole item.
 */
using UnityEngine;

namespace WandWars
{
	public class UltimatePowerup : PowerupLogic
	{
		public string SpellCinematicName { get; set; }
		public Spell SpellPrefab { get; set; }
		public Color SpellColor { get; set; }
		public bool Directional { get; set; }
		public AudioClip CinematicSound { get; set; }

		public override void Use()
		{
			NotifyExpired();
			Destroy(gameObject);
		}

		public override void Drop()
		{
			Destroy(Item.gameObject);
		}
	}
}
