/*
 * Defines a weighted powerup entry used for random selection and the serialisable loadout of item
 * names, display settings and a cinematic toggle.
 */
using System.Collections.Generic;
using FullSerializer;
using Staple;
using UnityEngine;

namespace WandWars
{
	[System.Serializable]
	public struct WeightedItem : RandomUtility.IWeighted
	{
		public string Name;
		public string DisplayName;
		public PowerupItem Prefab;
		public bool AppearsInLoadout;

		[Range(0f, 1f)]
		public float Chance;

		public int Order;
		public AnimationCurve ArcadeChanceCurve;

		/// <summary>
		/// Random weighted picks use Chance directly as the weight, within the 0 to 1 range set by
		/// the Range attribute.
		/// </summary>
		public float Weight
		{
			get { return Chance; }
		}

		public bool Locked
		{
			// Unlock lookups use the lower-cased Name, so progress keys must be stored in lower
			// case.
			get { return !Game.Progress.IsUnlocked(Name.ToLower()); }
		}
	}

	[fsObject]
	[System.Serializable]
	public class Loadout
	{
		public bool SpellCinematicDisabled;

		/// <summary>
		/// Items holds entries as strings rather than prefab references.
		/// </summary>
		public List<string> Items = new List<string>();

		public string Name { get; set; }
	}
}
