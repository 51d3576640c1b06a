/*
 * Asset holding Spellstorm resources: level strings, blacklisted item strings, HUD, portal and
 * effect prefabs, and the regular and final boss settings.
 */
using UnityEngine;

namespace WandWars
{
	[CreateAssetMenu]
	public class SpellstormResources : ScriptableObject
	{
		public string[] Levels;
		public string[] BlacklistedItems;
		public TrialHUD Hud;
		public TrialPortal Portal;
		public GameObject LossDialog;
		public GameObject TrophyPrefab;
		public GameObject ConfettiPrefab;
		public BossSettings[] Bosses;
		public BossSettings[] FinalBosses;
	}
}
