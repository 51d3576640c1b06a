/*
 * Tracks one participant in a match: match statistics, input binding or bot settings, and the game
 * entities it controls. The constructor sets up identity and input, then calls Reset, so Entities
 * and the spell tag must exist before that call. AddEntity prepares a spawned entity (skin, input
 * or AI, colors, spell tag, number marker) and, unless told not to, adds it to Entities and
 * listens for its death. OnEntityDeath works out the killer, records kills and achievements,
 * counts deaths, and raises Died only when the last tracked entity is gone.
 */
using InControl;
using Staple;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace WandWars
{
	public class Player : IScoreProvider
	{
		/// <summary>
		/// Spell tag for this player alone, from SpellTags.GetNewTag; used in AddEntity only when
		/// the player has no Team.
		/// </summary>
		private int tag;

		private PlayerActions actions;

		public event Action<Player, GameObject, Player> Died;

		public event Action<KillInfo> KilledPlayer;

		public PlayerNumber PlayerNumber { get; set; }

		public Team Team { get; set; }

		public string Name => Character.Name;

		public Staple.FractionInt Score { get; set; }

		public Staple.FractionInt MedleyScore { get; set; }

		public Color Color => (Team != null && !IgnoreTeamColor) ? Team.Color : Character.Color;

		public bool IgnoreTeamColor { get; set; }

		public bool IgnoreTeamOutline { get; set; }

		/// <summary>
		/// A one-item sequence holding only this player.
		/// </summary>
		public IEnumerable<Player> PlayerList
		{
			get
			{
				yield return this;
			}
		}

		public bool HasEntities => Entities.Count > 0;

		public CharacterSpeechBubble SpeechBubble
		{
			get
			{
				if (PrimaryEntity != null && PrimaryEntity is PlayerController)
				{
					return (PrimaryEntity as PlayerController).SpeechBubble;
				}
				return null;
			}
		}

		public List<KillInfo> Kills { get; set; }

		public int Goals { get; set; }

		public int Deaths { get; set; }

		public int Suicides { get; set; }

		public float LastDeathTime { get; private set; }

		public float PosessionTime { get; set; }

		public float PosessionNormalized { get; set; }

		public int HexesCast { get; set; }

		public int HexesHit { get; set; }

		public int Hexed { get; set; }

		/// <summary>
		/// Max(1, ...) keeps the divisor at least 1, so zero casts give 0 instead of a divide by
		/// zero; for example 3 hits from 4 casts gives 0.75.
		/// </summary>
		public float HexAccuracy => (float)HexesHit / Mathf.Max(1, HexesCast);

		public int Points { get; set; }

		public int TrialsPoints { get; set; }

		public int Lives { get; set; }

		/// <summary>
		/// A player counts as alive while lives remain or while any tracked entity is still
		/// present.
		/// </summary>
		public bool IsAlive => Lives > 0 || HasEntities;

		public Sprite HUDPortrait => (CharacterSkin != null && CharacterSkin.HudPortrait != null) ? CharacterSkin.HudPortrait : Character.HUDPortrait;

		public Sprite BigPortrait => Character.BigPortrait;

		public bool EnteredPortal { get; set; }

		public bool DisableHud { get; set; }

		public Staple.FractionInt ChickensEaten { get; set; }

		public int TotalChickensEaten { get; set; }

		public Character Character { get; set; }

		public PlayerActions Actions => actions;

		public InputDevice InputDevice { get; private set; }

		public bool IsBot { get; private set; }

		public int BotDifficulty { get; set; }

		public string BotDifficultyName => CharacterSelectionConfig.GetDifficultyString(BotDifficulty);

		public List<GameEntity> Entities { get; private set; }

		public GameEntity PrimaryEntity { get; private set; }

		public PlayerSpawnPoint StartingSpawnPoint { get; set; }

		public SpellCard SpellCard { get; set; }

		public float SpellCardCooldownBonus { get; set; }

		public PerkCardDeck CardDeck { get; set; }

		public List<PerkMetaData> PerkPool = new List<PerkMetaData>();

		public List<PerkMetaData> DroppablePool = new List<PerkMetaData>();

		public List<Perk> SelectedPerks = new List<Perk>();

		public List<string> Loadout = new List<string>();

		public CharacterSkin CharacterSkin { get; set; }

		public bool NumberIndicatorDisabled { get; set; }

		public Player(Character character, PlayerNumber playerNumber, InputDevice inputDevice = null, Team team = null, bool isBot = false)
		{
			Character = character;
			PlayerNumber = playerNumber;
			InputDevice = inputDevice;
			Team = team;
			Entities = new List<GameEntity>();
			tag = SpellTags.GetNewTag();
			Reset();
			IsBot = isBot;
			BotDifficulty = GameLobby.MatchConfig.BotDifficulty;
			// A human player with no device given takes the device at the index of its player
			// number, so a number that casts to 2 with three devices connected gets Devices[2];
			// with fewer devices it keeps none and gets no actions.
			if (!isBot && InputDevice == null && (int)PlayerNumber < InputManager.Devices.Count)
			{
				InputDevice = InputManager.Devices[(int)PlayerNumber];
			}
			if (InputDevice != null)
			{
				actions = PlayerInput.GetActionsForDevice(InputDevice);
			}
		}

		public void Reset()
		{
			Kills = new List<KillInfo>();
			Deaths = 0;
			Suicides = 0;
			Goals = 0;
			Score = new Staple.FractionInt(0, 0);
			PosessionTime = 0f;
			PosessionNormalized = 0f;
			Hexed = 0;
			HexesCast = 0;
			HexesHit = 0;
			Points = 0;
			ChickensEaten = new Staple.FractionInt(0, 0);
			TotalChickensEaten = 0;
			// Copied to an array because RemoveEntity changes Entities during the loop.
			GameEntity[] entities = Entities.ToArray();
			foreach (GameEntity entity in entities)
			{
				RemoveEntity(entity);
			}
		}

		public void AddEntity(GameEntity entity, bool dontTrack = false)
		{
			if (CharacterSkin != null)
			{
				CharacterSkin.Apply(entity);
			}
			// Human players get a PlayerInput; bots and GabeInputDevice players get an EntityAI
			// instead.
			if (!IsBot && !(InputDevice is GabeInputDevice))
			{
				PlayerInput playerInput = entity.gameObject.AddComponent<PlayerInput>();
				playerInput.Setup(InputDevice);
			}
			else
			{
				if (InputDevice is GabeInputDevice)
				{
					// GabeInputDevice always forces the highest difficulty, so the AI below gets
					// 1.0.
					BotDifficulty = 100;
				}
				EntityAI entityAI = entity.gameObject.AddComponent<EntityAI>();
				// The 0 to 100 difficulty is scaled to a fraction, so 50 becomes 0.5.
				entityAI.SetDifficulty(BotDifficulty / 100f);
			}
			entity.SpellOwner.Player = this;
			if (Team != null)
			{
				if (!IgnoreTeamColor)
				{
					entity.DefaultColor = Team.Color;
					if (!IgnoreTeamOutline)
					{
						entity.OutlineColor = Team.OutlineColor;
					}
					PlayerAimer aimer = entity.GetComponent<PlayerAimer>();
					if (aimer != null)
					{
						aimer.AimerColor = Team.Color;
					}
				}
				// Teammates share the team tag, while solo players use their own tag.
				entity.SpellOwner.SetTag(Team.TeamTag);
			}
			else
			{
				entity.SpellOwner.SetTag(tag);
			}
			if (!NumberIndicatorDisabled && !dontTrack && !IsBot)
			{
				SetupPlayerNumberIndicator(entity);
			}
			// With dontTrack the entity still gets skin, control, color and tag, but is left out
			// of Entities, its death is not handled here, and it gets no number marker.
			if (!dontTrack)
			{
				// The first tracked entity becomes PrimaryEntity.
				if (Entities.Count < 1)
				{
					PrimaryEntity = entity;
				}
				entity.Died += OnEntityDeath;
				Entities.Add(entity);
			}
		}

		/// <summary>
		/// Registers an entity that is already set up: it skips skin, input, color, tag and the
		/// number marker that AddEntity applies.
		/// </summary>
		public void TrackAlreadySetupEntity(GameEntity entity)
		{
			if (Entities.Count < 1)
			{
				PrimaryEntity = entity;
			}
			entity.SpellOwner.Player = this;
			entity.Died += OnEntityDeath;
			Entities.Add(entity);
		}

		public void RemoveEntity(GameEntity entity)
		{
			entity.Died -= OnEntityDeath;
			Entities.Remove(entity);
			// When the last entity is removed, PrimaryEntity keeps its old value.
			if (Entities.Count > 0)
			{
				PrimaryEntity = Entities.First();
			}
		}

		public void DespawnEntities()
		{
			foreach (GameEntity entity in Entities)
			{
				// Unsubscribing before TeleportOut keeps these removals out of death counting.
				entity.Died -= OnEntityDeath;
				entity.TeleportOut();
			}
			Entities.Clear();
		}

		public void DestroyEntities()
		{
			foreach (GameEntity entity in Entities)
			{
				entity.TeleportOut(destroyInstantly: true);
				entity.Died -= OnEntityDeath;
			}
			Entities.Clear();
		}

		public void KillPlayer()
		{
			// Each pass stays at index 0 (i-- then i++), so the loop ends once the Died handler,
			// OnEntityDeath, has taken each entity out of Entities.
			for (int i = 0; i < Entities.Count; i++)
			{
				GameEntity gameEntity = Entities[i];
				gameEntity.Die(gameEntity.gameObject);
				i--;
			}
		}

		/// <summary>
		/// Only this method raises KilledPlayer; OnEntityDeath adds to the killer's Kills directly,
		/// without raising it.
		/// </summary>
		public void AddKill(KillInfo killInfo)
		{
			Kills.Add(killInfo);
			if (this.KilledPlayer != null)
			{
				this.KilledPlayer(killInfo);
			}
		}

		public void ChangeInputDevice(InputDevice device)
		{
			InputDevice = device;
			if (InputDevice != null)
			{
				actions = PlayerInput.GetActionsForDevice(InputDevice);
				foreach (GameEntity entity in Entities)
				{
					if (entity != null)
					{
						PlayerInput playerInput = entity.GetComponent<PlayerInput>();
						if (playerInput != null)
						{
							playerInput.Setup(device);
						}
					}
				}
			}
		}

		public void SetupPlayerNumberIndicator(GameEntity entity, int numberOfBounces = 2, PlayerNumber? overridePlayerNumber = null)
		{
			PlayerNumberIndicator playerNumberIndicator = entity.InstantiateAndParent<PlayerNumberIndicator>(Game.GlobalResources.PlayerNumberIndicatorPrefab, new Vector3(0f, 0.9f, 0f));
			playerNumberIndicator.Setup(entity.DefaultColor, overridePlayerNumber.HasValue ? overridePlayerNumber.Value : PlayerNumber, numberOfBounces);
		}

		/// <summary>
		/// Runs once for each tracked entity that dies. A null kill source, or one with no owning
		/// player, counts as a suicide; otherwise the killer is the owner of the Ball or Spell.
		/// </summary>
		private void OnEntityDeath(GameEntity entity, GameObject killSource)
		{
			RemoveEntity(entity);
			int spellID = -1;
			Player player = null;
			bool suicide = false;
			Spell spell = null;
			if (killSource == null)
			{
				suicide = true;
			}
			else
			{
				Ball ball = killSource.GetComponent<Ball>();
				if (ball != null)
				{
					if (ball.Owner != null)
					{
						player = ball.Owner.Player;
					}
				}
				else
				{
					spell = killSource.GetComponent<Spell>();
					if (spell != null && spell.Owner != null && spell.Owner.Player != null)
					{
						player = spell.Owner.Player;
						spellID = spell.ID;
					}
				}
				if (player != null)
				{
					KillInfo killInfo = player.Kills.LastOrDefault();
					int multiKillCount = 1;
					// A kill within 1 second of the killer's previous kill extends the streak:
					// kills at 10.0 and 10.8 give MultiKillCount 2.
					if (killInfo != null && Time.time - killInfo.Time <= 1f)
					{
						multiKillCount = killInfo.MultiKillCount + 1;
						// Here the previous kill in the streak was also against this player, who
						// must have lost another entity.
						if (!player.IsBot && killInfo.Victim == this)
						{
							SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.TWO_FOR_ONE);
						}
					}
					KillInfo kill = new KillInfo
					{
						Time = Time.time,
						Victim = this,
						Killer = player,
						MultiKillCount = multiKillCount,
						SpellID = spellID
					};
					player.Kills.Add(kill);
					if (!player.IsBot)
					{
						if (spell != null)
						{
							if (spell is PacmanDamager)
							{
								if (entity.AnyRoutinesRunning("hex"))
								{
									SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.LEAN_MEAT);
								}
								if (entity.Frozen)
								{
									SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.MAGESICLE);
								}
								if (entity is Psychic)
								{
									SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.COTTON_CANDY);
								}
							}
							if (entity is Pacman && spell is DamagingProjectile && spell.Owner.Entity != null && spell.Owner.Entity is Psychic)
							{
								SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.PROTECTOR_OF_THE_REALM);
							}
							if (spell is UltimateSpell)
							{
								int killsBySameSpell = 0;
								// Scans back over up to the last 10 kills, including the one just
								// added, and counts those made by this spell ID; with 12 kills it
								// checks indices 11 down to 2, and 3 or more matches complete the
								// achievement.
								if (player.Kills.Count >= 3)
								{
									int firstKill = Mathf.Max(0, player.Kills.Count - 10);
									for (int k = player.Kills.Count - 1; k >= firstKill; k--)
									{
										KillInfo previousKill = player.Kills[k];
										if (previousKill.SpellID > -1 && previousKill.SpellID == spell.ID)
										{
											killsBySameSpell++;
										}
									}
								}
								if (killsBySameSpell >= 3)
								{
									SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.FULLY_OPERATIONAL);
								}
							}
						}
						// The killer has no entities left, so the spell landed after its caster
						// had died.
						if (player.Entities.Count == 0)
						{
							SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.FROM_BEYOND_THE_GRAVE);
						}
						else
						{
							for (int i = 0; i < player.Entities.Count; i++)
							{
								if (player.Entities[i].AnyRoutinesRunning("hex"))
								{
									SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.ILL_BE_BOK);
									break;
								}
							}
						}
					}
				}
				else
				{
					suicide = true;
				}
			}
			// Deaths counts every entity lost, so a player with two entities can gain two deaths
			// in one round.
			Deaths++;
			if (suicide)
			{
				Suicides++;
			}
			// Only losing the last entity counts as the player going down: the device light dims
			// to 10% of the player color, the time is stored and Died fires with the killer, or
			// null.
			if (Entities.Count <= 0)
			{
				if (!IsBot && InputDevice != null)
				{
					InputDevice.SetDeviceColor(Color * 0.1f);
				}
				LastDeathTime = Time.time;
				if (this.Died != null)
				{
					this.Died(this, killSource, player);
				}
			}
		}
	}
}
