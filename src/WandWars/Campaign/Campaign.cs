/*
 * Plain data types describing a campaign: a character and an ordered array of levels, each
 * carrying match rules, the entities to place and the dialogue shown at its start and end. The
 * array fields on levels and entities default to zero-length arrays, so a level that lists none
 * still yields an empty array rather than null.
 */
using Staple;

namespace WandWars
{
	public class Campaign
	{
		public string Character;
		/// <summary>
		/// Unlike the arrays inside each level, this has no default and stays null until assigned.
		/// </summary>
		public CampaignLevel[] Levels;
	}

	public class CampaignLevel
	{
		public string LevelName;
		public bool IsCutscene;
		public bool ForceZoom;
		public bool DisableDialogueCameraLook;
		public int ScoreLimit = 4;
		public bool SkipScoreScreen;
		public MatchType MatchType;
		public int PlayerTeamIndex = -1;
		public bool DisableSpawners;
		public string[] CustomItemList = new string[0];
		public CampaignEntity[] Entities = new CampaignEntity[0];
		public DialogueEntry[] StartDialogue = new DialogueEntry[0];
		public DialogueEntry[] EndDialogue = new DialogueEntry[0];

		public int NumberOfRetries { get; set; }
		public string BossSettingsResourceName = string.Empty;
		public int SpellstormStartingLives = 3;
		public bool SpellstormSkipBossIntro;
	}

	public class CampaignEntity
	{
		public string Name;
		public string Skin;
		public bool IsPlayer;
		public int Difficulty;
		public string[][] Powerups;
		public bool SpawnManually;
		public int TeamIndex = -1;
		public CampaignEntityMinion[] Minions = new CampaignEntityMinion[0];
		public bool RandomizePowerups = true;
		public UnityEngine.Vector2[] AltSpawnPoints = new UnityEngine.Vector2[0];
	}

	public class CampaignEntityMinion
	{
		public string Name;
		public int Difficulty;
	}

	public class DialogueEntry
	{
		public string Name;
		public string Text;
	}
}
