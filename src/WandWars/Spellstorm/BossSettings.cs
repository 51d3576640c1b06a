/*
 * Serializable per-boss configuration that BossFight reads at spawn time; the drop ranges are per
 * player and are multiplied by the player count.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace WandWars
{
	[Serializable]
	public class BossSettings
	{
		public string Name;

		/// <summary>
		/// BossFight scales a random value from this range by 100 to set the bot difficulty.
		/// </summary>
		public FloatRange SkillRange;

		public GameObject[] Prefabs;
		public int AbilitiesLevel;
		public int BaseHealth = 3;
		public FloatRange HeartDropRangePerPlayer = new FloatRange(2, 2);
		public FloatRange ItemDropRangePerPlayer = new FloatRange(4, 4);

		public string[] Rants;

		public string[] SmackTalk;

		[TextArea]
		public string RefereeVictoryText;

		public List<KnightPassive> BlacklistedPassives;
	}
}
