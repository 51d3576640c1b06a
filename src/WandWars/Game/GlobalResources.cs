/*
 * A Create-menu ScriptableObject asset that holds shared prefab, sprite, material, sound, stage
 * and text references for the game. OnEnable turns the serialized lists into lookup dictionaries:
 * characters by ShortName, items by Name, button sprites by control type, stages by lowercased
 * scene name, and emojis by Tag. It also deserializes AI movement patterns from a Resources text
 * asset and reserves a spell tag for each team. Those dictionaries and AIMovementPatterns stay
 * null until OnEnable has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
	[CreateAssetMenu]
	public class GlobalResources : ScriptableObject
	{
		[Header("Game Progress"), Space(10)]
		public int UnlockPool = 400000;

		/// <summary>
		/// Same value as UnlockPool; there is no separate maximum.
		/// </summary>
		public int UnlockPointsMax
		{
			get { return UnlockPool; }
		}

		public Material DefaultSpriteMaterial;
		public PhysicsMaterial2D BouncyMaterial;
		public SpriteRenderer LightPrefab;
		public Material MagicalParticleWhite;
		public Material MagicalParticleBlack;

		[Header("Player Prefabs")]
		public Ball BallPrefab;
		public CatchSpell CatchSpellPrefab;
		public Spell ArcaneShot;
		public Spell ArcaneShotHexout;
		public GameObject DefaultDeathPrefab;
		public GameObject DeathByLightningPrefab;
		public ParticleSystem DeathSoulParticles;
		public PlayerNumberIndicator PlayerNumberIndicatorPrefab;
		public CourtReturnTracker CourtReturnTrackerPrefab;
		public SimpleAnimation PlayerDashEffectPrefab;
		public ParticleSystem PlayerDashParticleTrailPrefab;
		public ParticleSystem PlayerDustPrefab;
		public Transform PlayerAimerPrefab;
		public EntityInventoryDisplay InventoryDisplayPrefab;
		public CharacterSpeechBubble SpeechBubble;

		[Header("General Effects")]
		public GameObject TeleportEffect;
		public GameObject BallSpawnEffect;
		public GameObject FireTrailEffect;
		public GameObject FreezePlayerEffect;
		public GameObject DefrostEffect;
		public GameObject SlowDownEffect;
		public GameObject SmokeEffect;
		public GameObject ItemSmokeEffect;
		public GameObject ItemSpawnEffect;

		[Header("Avatars")]
		public EntityAvatar DefaultChickenAvatar;
		public EntityAvatar EggAvatar;

		[Header("Other")]
		public ItemBubble TreasureChestPrefab;
		public Sprite BadgeNormal;
		public Sprite BadgeLegendary;
		public Sprite BadgeArcaneArena;
		public Sprite BadgeTeamArena;
		public Sprite BadgeMerlinball;
		public Sprite BadgeHexout;
		public Sprite BadgeTeamHexout;
		public Sprite BadgeEggnarok;
		public VersusScreen VersusScreenPrefab;
		public HexoutHud HexoutHudPrefab;
		public LeaderboardBrowser LeaderboardBrowserPrefab;

		[Header("Eggnarok")]
		public Spell HenHuntBeastSpellPrefab;
		public Turret TurretPrefab;
		public HexoutHud HenHuntHudPrefab;
		public string[] RefereeModeSelectionText;
		public string[] RefereeModeSelectionSpellStormText;
		public string[] RefereeModeSelectionMedleyText;
		public string[] RefereeTextKingOfTheCoop;
		public string[] RefereeTextLastHenStanding;
		public string[] RefereeTextHenHunt;

		[Header("Items"), Space(10)]
		public List<WeightedItem> SpawnList;

		public Dictionary<string, WeightedItem> Items { get; private set; }

		[Header("Teams and Characters"), Space(10)]
		public List<Team> Teams;

		[SerializeField]
		private List<Character> _characters;

		/// <summary>
		/// With includeLocked true, every character except those flagged IsNotPlayable is returned.
		/// With false, only Locked is checked, so an unlocked character flagged IsNotPlayable is
		/// still included.
		/// </summary>
		public Character[] GetCharacters(bool includeLocked = false)
		{
			if (includeLocked)
			{
				return _characters.Where(x => !x.IsNotPlayable).ToArray();
			}
			else
			{
				return _characters.Where(x => !x.Locked).ToArray();
			}
		}

		public Character FindCharacter(string query)
		{
			// Matches case-insensitively against each Name after dropping its first four
			// characters. For example, "abcdWizard" matches the query "wiz". Returns the first
			// match or null, and a Name shorter than four characters makes Substring throw.
			return _characters.FirstOrDefault(x => x.Name.ToLower().Substring(4).StartsWith(query.ToLower()));
		}

		public Character GetReferee()
		{
			// Picks, with PickRandom, among the characters whose ShortName begins with "referee".
			return _characters.Where(x => x.ShortName.StartsWith("referee")).ToList().PickRandom();
		}

		public Character GetRandomCharacter()
		{
			return _characters.Where(x => !x.Locked).ToList().PickRandom();
		}

		public Dictionary<string, Character> Characters { get; private set; }

		[Header("Styles"), Space(10)]
		public List<TileStyle> DefaultTileStyles;

		[Header("Sounds"), Space(10)]
		public AudioClip DefaultDeathSound;
		public AudioClip[] HexSounds;

		[Header("Stages"), Space(10)]
		public List<Stage> Stages;

		[Header("Input"), Space(10)]
		[SerializeField]
		private DeviceButtonSpriteSet[] _deviceButtonSpriteSets;

		/// <summary>
		/// Button sprites for one control type, in normal and small sizes for Xbox controllers,
		/// keyboard and PlayStation.
		/// </summary>
		[Serializable]
		public class DeviceButtonSpriteSet
		{
			public InControl.InputControlType ControlType;
			public Sprite XBoxController;
			public Sprite XBoxControllerSmall;
			public Sprite Keyboard;
			public Sprite KeyboardSmall;
			public Sprite PlayStation;
			public Sprite PlaystationSmall;
		}

		public Dictionary<InControl.InputControlType, DeviceButtonSpriteSet> DeviceButtonSpriteSets { get; private set; }

		public AnimationCurve UnlockProgressCurve;
		public UnlockItem[] Unlocks;
		public string[] DefaultUnlockedContent;

		[Header("Emojis"), Space(10)]
		public Image EmojiPrefab;

		[SerializeField]
		private Emoji[] _emojis;
		public Dictionary<string, Emoji> Emojis { get; private set; }

		[Header("PS4"), Space(10)]
		public Color[] PS4LightpadCharacterColors;

		public AIMovementPatterns AIMovementPatterns { get; private set; }

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so a repeated character ShortName, item Name,
		/// control type, emoji Tag or scene name stops OnEnable partway. Scene names are compared
		/// case-insensitively because they are lowercased. When that happens, the dictionaries
		/// built later stay unset.
		/// </summary>
		private void OnEnable()
		{
			Characters = new Dictionary<string, Character>();

			foreach (var character in _characters)
			{
				Characters.Add(character.ShortName, character);
			}

			Items = new Dictionary<string, WeightedItem>();

			foreach (var item in SpawnList)
			{
				Items.Add(item.Name, item);
			}

			DeviceButtonSpriteSets = new Dictionary<InControl.InputControlType, DeviceButtonSpriteSet>();

			foreach (var buttonSpriteSet in _deviceButtonSpriteSets)
			{
				DeviceButtonSpriteSets.Add(buttonSpriteSet.ControlType, buttonSpriteSet);
			}

			// A text asset named movement_patterns must exist in a Resources folder; if Load
			// returns null, reading .text throws.
			var movementDataAsset = Resources.Load<TextAsset>("movement_patterns");
			AIMovementPatterns = DataSerializer.Deserialize<AIMovementPatterns>(movementDataAsset.text);

			StagesBySceneName = new Dictionary<string, Stage>();

			foreach (var stage in Stages)
			{
				// Keys are lowercased, so callers must lowercase the scene name before looking it
				// up.
				StagesBySceneName.Add(stage.SceneName.ToLower(), stage);
			}

			Emojis = new Dictionary<string, Emoji>();

			foreach (var emoji in _emojis)
			{
				Emojis.Add(emoji.Tag, emoji);
			}

			foreach (var team in Teams)
			{
				// A tag is reserved again every time the asset is enabled, overwriting each team's
				// previous TeamTag.
				team.TeamTag = SpellTags.GetAndReserveTag();
			}
		}

		public Dictionary<string, Stage> StagesBySceneName { get; private set; }
	}
}
