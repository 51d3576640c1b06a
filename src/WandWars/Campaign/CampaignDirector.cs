/*
 * Loads a serialized campaign, builds the players for each level from its entity list, and returns
 * a cutscene or match as the next game state. LoadCampaign must run before any other member,
 * because they read Session, Campaign and CampaignLevel, which it sets. Shared static state
 * includes the human Player and three name-keyed maps that CreateCampaignMatch rebuilds for each
 * level. Round hooks use these maps to place characters, play start and end dialogue, spawn
 * minions and hand out powerups. Dialogue entries named "custom_event" run scripted coroutines
 * from a table. SaveCampaignProgress advances the saved level index, and CreateNextCampaignState
 * reads it, so saving has to happen first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.UI;
using Function = System.Func<Staple.GameState>;

namespace WandWars {
  public static class CampaignDirector {
    /// <summary>
    /// Signature for scripted events: the match, plus the colon-separated arguments that follow the
    /// event name in the dialogue text.
    /// </summary>
    private delegate IEnumerator CoroutineDelegate(MatchBase match, params string[] arg);

    /// <summary>
    /// Entity definitions of the current level, keyed by the same unique names as playerByCharName,
    /// so one key finds both the definition and its player.
    /// </summary>
    static Dictionary<string, CampaignEntity> campaignEntities = new Dictionary<string, CampaignEntity>();

    /// <summary>
    /// Players built for the current level; dialogue entries and event arguments address them by
    /// these keys.
    /// </summary>
    static Dictionary<string, Player> playerByCharName = new Dictionary<string, Player>();
    /// <summary>
    /// Controllers created by spawn_entity events, keyed by GameObject name, so dialogue lines can
    /// name them as speakers.
    /// </summary>
    static Dictionary<string, PlayerController> spawnedEntities = new Dictionary<string, PlayerController>();

    public static CampaignSession Session { get; private set; }

    public static Character Character { get; private set; }

    public static Campaign Campaign { get; private set; }

    public static CampaignLevel CampaignLevel { get; private set; }

    /// <summary>
    /// Reads -1 once the last level has been completed (see SaveCampaignProgress).
    /// </summary>
    public static int LevelIndex { get { return Session.LevelIndex; } }
    
    public static Player Player { get; private set; }

    /// <summary>
    /// Device handed to the human player of every level built until the next LoadCampaign.
    /// </summary>
    static InputDevice campaignInputDevice;
    static string campaignID;

    /// <summary>
    /// Keys match the text before the first colon of a custom_event dialogue entry.
    /// </summary>
    private static Dictionary<string, CoroutineDelegate> customEvents = new Dictionary<string, CoroutineDelegate> {
      {"puff_out", PuffOut},
      {"destroy_treasure_tiles", DestroyTiles},
      {"show_portal", ShowPortal},
      {"enable_input", EnableInput},
      {"move_character_to", MoveCharacterTo},
      {"teleport_out", TeleportOut},
      {"wait", Wait},
      {"set_drama", SetDrama},
      {"spawn_prefab", SpawnPrefab},
      {"cast_spell", CastSpell},
      {"spawn_entity", SpawnEntity},
      {"zoom", Zoom},
      {"lock_camera", LockCamera},
      {"spawn_player", SpawnPlayer}    
    };

    public static GameState LoadCampaign(string campaignName, CampaignDifficulty difficulty = CampaignDifficulty.Normal, InputDevice inputDevice = null) {
      campaignInputDevice = null;

      Player = null;

      // A missing campaign asset falls back to the "Campaign/test" asset rather than failing.
      var resource = Resources.Load<TextAsset>("Campaign/" + campaignName);
      if (resource == null) {
        resource = Resources.Load<TextAsset>("Campaign/test");
      }

      Session = Game.Progress.GetCampaignSession(campaignName, difficulty);
      // Zero or below, including the -1 left after finishing, triggers Session.Reset() before the
      // level is built.
      if (Session.LevelIndex <= 0) {
        Session.Reset();
      }

      Campaign = DataSerializer.Deserialize<Campaign>(resource.text);
      Character = Game.GlobalResources.Characters[Campaign.Character];
      campaignInputDevice = inputDevice;

      // Builds the level at the saved index, so a session already in progress resumes where it
      // stopped.
      return CreateCampaignMatch(Session.LevelIndex);
    }

    /// <summary>
    /// Empties only the three name maps; the session, campaign and current level stay set.
    /// </summary>
    public static void ClearDictionaries() {
      campaignEntities.Clear();
      playerByCharName.Clear();
      spawnedEntities.Clear();
    }

    public static GameState CreateNextCampaignState() {
      // -1 means the last level was completed, so the victory scene is shown instead of another
      // level.
      if (Session.LevelIndex == -1) {
        return new VictoryScene("VictoryScene", Session, Player);
      }

      return CreateCampaignMatch(Session.LevelIndex);
    }

    public static MatchBase CreateCampaignMatch(int levelIndex) {
      CampaignLevel level = Campaign.Levels[levelIndex];
      // Reference comparison: building the same level object twice in a row counts as a retry, and
      // OnBeforeRoundAnnounce skips the start dialogue once NumberOfRetries is above zero.
      if (CampaignLevel == level) {
        CampaignLevel.NumberOfRetries++;
      }
      CampaignLevel = level;

      List<Player> players = new List<Player>();

      campaignEntities.Clear();
      playerByCharName.Clear();
      spawnedEntities.Clear();

      // i also becomes the PlayerNumber of a bot, so a bot's number is its position in the entity
      // array.
      for (int i = 0; i < CampaignLevel.Entities.Length; i++) {
        CampaignEntity entity = CampaignLevel.Entities[i];
        Character character = null;
        Team team = null;
        // A TeamIndex of -1 or below leaves the player without a team.
        if (entity.TeamIndex > -1) {
          team = Game.GlobalResources.Teams[entity.TeamIndex];
        }

        // Entities whose lowercased name is not a known character are skipped and get no player
        // and no map entries.
        if (Game.GlobalResources.Characters.TryGetValue(entity.Name.ToLower(), out character)) {
          Player p = null;
          if (entity.IsPlayer) {
            p = new Player(character, PlayerNumber.One, campaignInputDevice, team);            
            // If several entities are marked IsPlayer, Player ends up as the last of them.
            Player = p;
          } else {
            p = new Player(character, (PlayerNumber) i, null, team, true);
            // Legendary scaling example: a difficulty of 50 becomes 70 in out-based modes and 77
            // otherwise (77.5 truncated). A difficulty of 20 becomes 28 or 31, and the floor of 48
            // then raises either to 48.
            int difficulty = Mathf.Clamp(entity.Difficulty, 0, 100);
            if (Session.CampaignDifficulty == CampaignDifficulty.Legendary) {
              if (CampaignLevel.MatchType.IsOutBased()) {
                difficulty = Mathf.Clamp((int)(difficulty * 1.4f), 48, 100);
              } else {
                difficulty = Mathf.Clamp((int)(difficulty * 1.55f), 48, 100);
              }
            }
            p.BotDifficulty = difficulty;
          }

          // Keys stay unique when a character appears more than once: "Goblin", "Goblin1",
          // "Goblin2". These keys, in their original case, are the names that dialogue and events
          // must use.
          string name = entity.Name;
          int count = 0;
          while (playerByCharName.ContainsKey(name)) {
            count++;
            name = entity.Name + count;
          }

          if (!string.IsNullOrEmpty(entity.Skin)) {
            // A skin name with no match sets CharacterSkin to null.
            p.CharacterSkin = p.Character.Skins.FirstOrDefault(s => s.Name == entity.Skin);
          }

          ConfigurePlayer(p);

          players.Add(p);
          playerByCharName.Add(name, p);
          campaignEntities.Add(name, entity);
        }
      }

      MatchConfig config = new MatchConfig();
      config.IsCampaign = true;

      // Cutscenes get only the campaign flag; score limit and match type apply to matches alone.
      if (CampaignLevel.IsCutscene) {
        return new Cutscene(CampaignLevel.LevelName, players, config);
      } else {
        config.ScoreLimit = CampaignLevel.ScoreLimit;
        config.MatchType = CampaignLevel.MatchType;
        MatchBase match = GameLobby.CreateMatch(CampaignLevel.LevelName, players, config);

        if (CampaignLevel.MatchType == MatchType.Spellstorm && !string.IsNullOrEmpty(CampaignLevel.BossSettingsResourceName)) {          
          var bossFightResource = Resources.Load<BossSettingsResource>("Campaign/" + CampaignLevel.BossSettingsResourceName);
          var spellStorm = match as Spellstorm;
          if (spellStorm != null) {
            // Assigned as a callback rather than run here; the lambda holds the loaded boss
            // settings and the level's starting lives.
            spellStorm.BossFightConfiguration = () => spellStorm.SetBossFight(new BossFight(match, new List<BossSettings> { bossFightResource.BossSettings }), CampaignLevel.SpellstormStartingLives);
          }
        }

        return match;
      }
    }

    private static void ConfigurePlayer(Player p) {
      p.NumberIndicatorDisabled = true;
    }

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public static CampaignEntity GetCampaignEntity(string name) {
      CampaignEntity ce = null;
      campaignEntities.TryGetValue(name, out ce);
      return ce;
    }


    /// <summary>
    /// For each player whose entity lists alternative spawn points, moves its existing primary
    /// entity to one chosen at random, in local coordinates.
    /// </summary>
    public static void OnCampaignMatchStart(MatchBase match) {
      foreach (var kvp in playerByCharName) {
        Player p = kvp.Value;        
        CampaignEntity ce = null;
        if (campaignEntities.TryGetValue(kvp.Key, out ce)) {          
          if (ce.AltSpawnPoints.Length > 0) {
            Vector2 randomPoint = ce.AltSpawnPoints.PickRandom();
            p.PrimaryEntity.transform.localPosition = randomPoint;
          }
        }
      }
    }

    public static IEnumerator OnBeforeRoundAnnounce(MatchBase match) {
      float delay = 0.0f;
      // Cutscenes wait one second, counted down frame by frame, before anything else happens.
      if (CampaignLevel.IsCutscene) {
        delay = 1.0f;
      }

      while (delay > 0.0f) {
        delay -= Time.deltaTime;
        yield return null;
      }

      // Start dialogue plays only on the first attempt at a level and only in round 1. Each spoken
      // line spawns its speaker's minions, so the else branch spawns them for everyone when no
      // dialogue plays.
      if (CampaignLevel.NumberOfRetries <= 0 && match.RoundNumber <= 1 && CampaignLevel.StartDialogue.Length > 0) {
        foreach (var kvp in playerByCharName) {
          Player player = kvp.Value;
          if (player.PrimaryEntity == null) continue;
          player.SpeechBubble.SetEntity(player.PrimaryEntity);          
          player.SpeechBubble.Speech.Action = Player.Actions.A;
        }

        if (!CampaignLevel.IsCutscene || CampaignLevel.ForceZoom) {
          CameraController.Camera.Zoom(40f, 0.3f);
        }
        yield return match.StartCoroutine(PlayDialogue(match, CampaignLevel.StartDialogue, true));
      } else {
        foreach (var kvp in playerByCharName) {
          var p = kvp.Value;
          
          // Minions of each player spawn one after another, not in parallel.
          yield return match.StartCoroutine(SpawnMinions(kvp.Key, p));
        }
      }

      if (!CampaignLevel.IsCutscene) {
        if (match.RoundNumber <= 1 && CampaignLevel.StartDialogue.Length > 0) {
          CameraController.Camera.Zoom(20f, 0.3f);
          yield return CameraController.Camera.LookAt(Vector3.zero, 0.2f);          
        }

        foreach (var kvp in campaignEntities) {
          CampaignEntity ce = kvp.Value;
          Player p = playerByCharName[kvp.Key];
                
          // Powerups holds sets of item names. Fixed sets cycle by round: with two sets, rounds 1
          // and 3 use set 0 and round 2 uses set 1.
          string[] itemNames = new string[0];
          if (ce.Powerups != null && ce.Powerups.Length > 0) {
            if (ce.RandomizePowerups) {
              itemNames = ce.Powerups.PickRandom();
            } else {            
              itemNames = ce.Powerups[(match.RoundNumber - 1) % ce.Powerups.Length];
            }
          }

          foreach (var itemName in itemNames) {
            WeightedItem item;
            if (Game.GlobalResources.Items.TryGetValue(itemName, out item)) {
              var inst = Scene.InstantiateInScene<PowerupItem>(item.Prefab, p.PrimaryEntity.Feet.position, Quaternion.identity);
              p.PrimaryEntity.Inventory.AddPowerupToInventory(inst);
            } else {
              // Unknown item names are logged and skipped, so the other items are still granted.
              Debug.LogWarning("Item of name '" + itemName + " not found.");
            }
          }
        }
      }

      if (CampaignLevel.DisableSpawners) {
        Level.PowerupSpawners.ToList().ForEach(x => x.gameObject.SetActive(false));
      }

      // Items in the custom list are looked up with the indexer, so every name must exist in the
      // item table.
      if (CampaignLevel.CustomItemList.Length > 0) {
        SingletonBehaviour<Level>.Instance.EnableCustomSpawnList = true;
        foreach (var itemName in CampaignLevel.CustomItemList) {
          SingletonBehaviour<Level>.Instance.CustomSpawnList.Add(Game.GlobalResources.Items[itemName]);
        }
      }
    }

    public static IEnumerator OnMatchWon(MatchBase match, bool respawnCharacters = true) {
      // Runs only when the human won and the level has end dialogue. It stops all AI and makes
      // every character immune, then optionally respawns dead characters and plays the end
      // dialogue.
      if (match.IsPlayerWinner(Player) && CampaignLevel.EndDialogue.Length > 0) {
        PlayerInput.Enabled = false;
        foreach (var player in match.Players) {
          if (player.PrimaryEntity != null) {
            var ai = player.PrimaryEntity.GetComponent<CharacterAI>();
            if (ai != null) {
              ai.StopAi();
            }
            player.PrimaryEntity.ActivateImmunity(10);
            player.PrimaryEntity.HideImmunityEffect = true;
          }
        }

        yield return new WaitForSeconds(0.7f);

        if (respawnCharacters) {
          foreach (var player in match.Players) {
            if (player.PrimaryEntity == null) {
              match.SpawnCharacter(player);
            }
          }
        }

        // The second immunity pass also covers characters spawned in the step above.
        yield return new WaitForSeconds(match.PlayerSpawn.CharacterShowDelay);
        foreach (var player in match.Players) {
          if (player.PrimaryEntity != null) {
            player.PrimaryEntity.ActivateImmunity(10);
            player.PrimaryEntity.HideImmunityEffect = true;
          }
        }

        foreach (var player in match.Players) {
          if (player.SpeechBubble == null) continue;          
          player.SpeechBubble.SetLargeBubbleSize();
          player.SpeechBubble.ClampToViewport = true;
          player.SpeechBubble.SetEntity(player.PrimaryEntity);          
          player.SpeechBubble.Speech.Action = Player.Actions.A;
        }

        // Input stays disabled afterwards unless the dialogue itself contains an enable_input
        // event.
        yield return match.StartCoroutine(PlayDialogue(match, CampaignLevel.EndDialogue, false));
      }
    }
        
    static IEnumerator PlayDialogue(MatchBase match, DialogueEntry[] entries, bool useZoom) {

      for (int i = 0; i < entries.Length; i++) {
        DialogueEntry entry = entries[i];        
        // Custom events use the form "name:arg:arg", so "wait:1.5" runs Wait with ["1.5"]. Unknown
        // event names are skipped without a message.
        if (entry.Name == "custom_event") {          
          string[] tokens = entry.Text.Split(':');
          CoroutineDelegate action = null;
          if (customEvents.TryGetValue(tokens[0], out action)) {
            yield return match.StartCoroutine(action(match, tokens.Length > 0 ? tokens.Skip(1).ToArray() : new[] { string.Empty }));
          }
        } else {
          Player player = null;
          PlayerController controller = null;
          // The speaker is searched in order: campaign players, then spawned entities, then the
          // Spellstorm match's current boss.
          if (playerByCharName.TryGetValue(entry.Name, out player)) {
            controller = player.PrimaryEntity as PlayerController;
          } else if (spawnedEntities.TryGetValue(entry.Name, out controller)) {
            controller = spawnedEntities[entry.Name];
          } else if (match is Spellstorm) {
            Spellstorm spellStormMatch = (Spellstorm)match;
            spellStormMatch.BossFight.ConfigureBossSpeechForCampaign();
            controller = spellStormMatch.BossFight.CurrentBoss.Entity as PlayerController;
          }

          // The camera moves only for start dialogue in non-cutscene levels. The first line eases
          // in over 0.5 s, and later lines move in 0.3 s.
          if (!CampaignLevel.IsCutscene && useZoom && !CampaignLevel.DisableDialogueCameraLook) {
            var lookPos = controller.transform.position + (Vector3.up * 1f);

            if (i == 0) {
              yield return CameraController.Camera.LookAt(lookPos, 0.5f, 1, EaseType.QuadIn);
            } else {
              yield return CameraController.Camera.LookAt(lookPos, 0.3f);
            }            
          }

          yield return controller.SpeechBubble.Speech.SayAndWaitForButton(entry.Text);

          if (!CampaignLevel.IsCutscene) {
            yield return new WaitForSeconds(0.3f);
          }
          // After each spoken line, that speaker's minions spawn, so they appear right after the
          // character talks.
          yield return match.StartCoroutine(SpawnMinions(entry.Name, player));
        }
      }
    }

    /// <summary>
    /// Minions whose prefab is not found under "Entities/" are skipped silently. Each spawns 1.5
    /// units from its owner in a random direction, after a teleport effect and a 0.3 s pause.
    /// </summary>
    static IEnumerator SpawnMinions(string characterName, Player enemyPlayer) {
      CampaignEntity campaignEntity = null;
      if (campaignEntities.TryGetValue(characterName, out campaignEntity)) {
        foreach (var minion in campaignEntity.Minions) {
          GameEntity minionPrefab = Resources.Load<GameEntity>("Entities/" + minion.Name);
          if (minionPrefab != null) {
            Vector3 pos = enemyPlayer.PrimaryEntity.transform.position + UnityEngine.Random.insideUnitCircle.normalized.ToVector3() * 1.5f;
            Scene.InstantiateInScene(Game.GlobalResources.TeleportEffect, pos, Quaternion.identity);
            yield return new WaitForSeconds(0.3f);
            var minionEntity = Scene.InstantiateInScene<GameEntity>(minionPrefab);
            // Positioned while inactive, so anything that runs on activation sees the final
            // position instead of the prefab's.
            minionEntity.gameObject.SetActive(false);
            minionEntity.transform.position = pos;
            minionEntity.gameObject.SetActive(true);
            minionEntity.BecomeAMinionOf(enemyPlayer.PrimaryEntity);
            EntityAI ai = minionEntity.GetOrAddComponent<EntityAI>();
            // AI difficulty is minion difficulty / 100 times (difficulty enum value + 1); for
            // example, 50 with an enum value of 2 gives 0.5 × 3 = 1.5.
            ai.SetDifficulty(minion.Difficulty / 100f * ((int)Session.CampaignDifficulty + 1));
            yield return new WaitForSeconds(0.3f);
          }
        }
      }
    }

    /// <summary>
    /// On a loss with SkipScoreScreen set, shows a Retry/Menu dialog and holds the caller frame by
    /// frame until the match quits.
    /// </summary>
    public static IEnumerator HandleScorelessCampaignFailure(MatchBase match) {
      if (!match.IsPlayerWinner(Player) && CampaignLevel.SkipScoreScreen) {
        match.SetMenuEnabled(false);
        GameObject loserScreen = Scene.InstantiateInScene(Game.SpellstormResources.LossDialog) as GameObject;
        Dialog dialog = loserScreen.GetComponentInChildren<Dialog>();
        dialog.AddOption("Retry", match.RetryCampaignLevel);
        dialog.AddOption("Menu", match.QuitToMainMenu);
        dialog.Toggle(true, false);

        while (!match.Quit) {
          yield return null;
        }
      }
    }

    public static void SaveCampaignProgress(MatchBase match) {
      bool won = match.IsPlayerWinner(Player);
      // Time and points accumulate only on wins. A lost non-cutscene level saves nothing.
      if (won) {
        Session.Time += match.MatchTime;
        Session.Points += Player.Points;
      }

      if (won || CampaignLevel.IsCutscene) {
        if (IsThisLastLevel) {

          CampaignDifficulty[] difficulties = Game.Progress.CampaignCompletion[Campaign.Character];
          if (!difficulties.ToList().Contains(Session.CampaignDifficulty)) {
            // The first completion at any difficulty grants the character's achievement, parsed
            // case-insensitively from "THE_" plus the uppercased name with spaces turned into
            // underscores.
            if (difficulties.Length == 0) {
              AchievementID achievement = (AchievementID)Enum.Parse(typeof(AchievementID), "THE_" + Campaign.Character.ToUpper().Replace(' ', '_'), true);
              SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(achievement);
            }

            List<CampaignDifficulty> list = difficulties.ToList();
            list.Add(Session.CampaignDifficulty);
            Game.Progress.CampaignCompletion[Campaign.Character] = list.ToArray();
          }

          // Counts characters with a Legendary completion, excluding the three listed keys; six or
          // more grant ZERO_TO_HERO.
          int completedLegendary = Game.Progress.CampaignCompletion.Where(x => x.Value.Contains(CampaignDifficulty.Legendary) && x.Key != "wizard" && x.Key != "vampire" && x.Key != "sorcerer").Count();
          if (completedLegendary >= 6) {
            SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.ZERO_TO_HERO);
          }

          Statistics.UpdateGameProgress();
          // Marks the campaign finished: CreateNextCampaignState then returns the victory scene,
          // and the next LoadCampaign resets the session.
          Session.LevelIndex = -1;
        } else {
          Session.LevelIndex++;
        }

        Game.Progress.Save();
      }
    }

    public static void SetupCampaignScoreMenu(MatchBase match) {
      if (CampaignLevel.IsCutscene) {
        return;
      }

      match.ScoreScreen.ClearMenuOptions();
      if (match.IsPlayerWinner(Player)) {
        // Continue has no action of its own; moving on relies on NextState being set by
        // CreateNextCampaignState.
        match.ScoreScreen.AddMenuOption("Continue", null);
      } else {
        match.ScoreScreen.AddMenuOption("Retry", () => { match.SetRetryState(); });
      }

      // Quit is left off only after winning the last level.
      if (!IsThisLastLevel || !match.IsPlayerWinner(Player)) {
        match.ScoreScreen.AddMenuOption("Quit", match.QuitToMainMenu);
      }
    }

    /// <summary>
    /// Sets NextState only on a win or a cutscene. It must run after SaveCampaignProgress;
    /// otherwise it would rebuild the same level and count the attempt as a retry.
    /// </summary>
    public static void CreateNextCampaignState(MatchBase match) {
      if (match.IsPlayerWinner(Player) || CampaignLevel.IsCutscene) {
        match.NextState = CreateNextCampaignState();
      }
    }

    /// <summary>
    /// With five levels this is true at index 4, and false at -1.
    /// </summary>
    public static bool IsThisLastLevel { get { return Session.LevelIndex >= Campaign.Levels.Length - 1; } }

    private static IEnumerator PuffOut(MatchBase match, params string[] args) {
      Player player = null;
      // args[0] is a player key; nothing happens if the player is unknown or has no entity.
      if (playerByCharName.TryGetValue(args[0], out player) && player.PrimaryEntity != null) {
        GameObject effect = Scene.InstantiateInScene(Game.GlobalResources.SmokeEffect) as GameObject;
        effect.transform.position = player.PrimaryEntity.transform.position;
        player.PrimaryEntity.TeleportOut(true);
      }

      yield break;
    }

    private static IEnumerator DestroyTiles(MatchBase match, params string[] args) {
      float tileDestroyInterval = 0.02f;

      // Shake length equals tile count × 0.02 s, matching the per-tile wait: 50 tiles give one
      // second.
      CameraController.Camera.Shake(0.25f, TileMap.Tiles[TileType.DestructibleTreasure].Count * tileDestroyInterval);
      SingletonBehaviour<DramaDirector>.Instance.ManualDrama = true;
      SingletonBehaviour<DramaDirector>.Instance.DramaAmount = 0.8f;

      // One WaitForSeconds instance is reused for every tile.
      WaitForSeconds waitFor = new WaitForSeconds(tileDestroyInterval);
      foreach (var tile in TileMap.Tiles[TileType.DestructibleTreasure]) {
        var damageable = tile as IDamagable;
        // Tiles that cannot take damage are skipped without waiting.
        if (damageable != null) {          
          damageable.TakeDamage(50, null);
          yield return waitFor;
        }
      }
    }

    private static IEnumerator ShowPortal(MatchBase match, params string[] args) {
      TrialPortal portal = Scene.InstantiateInScene<TrialPortal>(Game.SpellstormResources.Portal, Vector3.zero, Quaternion.identity);
      portal.AcceptBots = true;
      yield break;
    }

    private static IEnumerator EnableInput(MatchBase match, params string[] args) {
      // Expects "true" or "false", as in "enable_input:false".
      PlayerInput.Enabled = bool.Parse(args[0]);
      yield break;
    }

    private static IEnumerator MoveCharacterTo(MatchBase match, params string[] args) {
      Player player = playerByCharName[args[0]];
      // A dead character is respawned and given two seconds to appear before pathing starts.
      if (player.PrimaryEntity == null) {
        match.SpawnCharacter(player);
        yield return new WaitForSeconds(2f);
      }

      var pathingAgent = player.PrimaryEntity.GetOrAddComponent<AIPathingAgent>();
      pathingAgent.Configure(player.PrimaryEntity as ICharacterActor, () => player.PrimaryEntity.ColliderCenter);
      pathingAgent.CinematicMode = true;
      // args[1] holds the target position; the coroutine finishes when MoveOnPath reports the path
      // done.
      pathingAgent.FindPath(args[1].ParseToVector3());
      while (pathingAgent.MoveOnPath()) {
        yield return null;
      }
    }

    private static IEnumerator TeleportOut(MatchBase match, params string[] args) {
      // The named player must have a live entity.
      Player player = playerByCharName[args[0]];
      player.PrimaryEntity.TeleportOut();
      yield break;
    }

    private static IEnumerator Wait(MatchBase match, params string[] args) {
      // Invariant culture makes "1.5" parse the same way on every system locale.
      yield return new WaitForSeconds(float.Parse(args[0], CultureInfo.InvariantCulture));
    }

    private static IEnumerator SetDrama(MatchBase match, params string[] args) {
      SingletonBehaviour<DramaDirector>.Instance.ManualDrama = true;
      float target = float.Parse(args[0], CultureInfo.InvariantCulture);
      float speed = 0.7f;
      match.StartCameraFollow();
      // Drama only rises, at 0.7 per second: 0.1 reaches 0.8 in one second. A target at or below
      // the current amount changes nothing beyond switching to manual drama and starting camera
      // follow.
      while (SingletonBehaviour<DramaDirector>.Instance.DramaAmount < target) {
        SingletonBehaviour<DramaDirector>.Instance.DramaAmount = Mathf.MoveTowards(SingletonBehaviour<DramaDirector>.Instance.DramaAmount, target, speed * Time.deltaTime);
        yield return null;
      }
    }

    private static IEnumerator SpawnPrefab(MatchBase match, params string[] args) {
      // Spawns at the origin, or at the named player's collider centre when a second argument is
      // given.
      GameObject prefab = Resources.Load<GameObject>("Campaign/" + args[0]);
      Vector3 location = Vector3.zero;
      if (args.Length > 1) {
        var player = playerByCharName[args[1]];
        location = player.PrimaryEntity.ColliderCenter;
      }

      Scene.InstantiateInScene(prefab, location, Quaternion.identity);
      yield break;
    }

    private static IEnumerator CastSpell(MatchBase match, params string[] args) {
      UnityEngine.Object prefab = Resources.Load(args[0]);
      Vector3 position = args[1].ParseToVector3();
      Spell spell = (Scene.InstantiateInScene(prefab, position, Quaternion.identity) as GameObject).GetComponent<Spell>();
      // The spell gets a fresh owner and is cast facing right from the parsed position.
      spell.Owner = new SpellOwner();
      spell.Direction = Vector2.right;
      spell.Cast();
      yield break;
    }

    private static IEnumerator SpawnEntity(MatchBase match, params string[] args) {
      GameObject prefab = Resources.Load<GameObject>(args[0]);
      Vector3 position = args[1].ParseToVector3();
      // The entity faces from the origin toward the human player, has one health point, and must
      // have a name unique within the level, since Dictionary.Add rejects duplicate keys.
      PlayerController entity = Level.PlayerSpawn.Spawn(prefab, null, null, false, true, true, false, position) as PlayerController;
      entity.SetStartingDirection(Vector3.zero.GetDirection2D(Player.PrimaryEntity.ColliderCenter));
      entity.Health = 1;
      entity.DisableKillPause = true;
      spawnedEntities.Add(entity.name, entity);
      entity.SpeechBubble.SetEntity(entity);
      entity.SpeechBubble.Speech.Action = Player.Actions.A;
      yield return new WaitForSeconds(Level.PlayerSpawn.CharacterShowDelay);
    }

    private static IEnumerator Zoom(MatchBase match, params string[] args) {
      // args[0] is an integer zoom value and args[1] a duration in seconds.
      yield return CameraController.Camera.Zoom(int.Parse(args[0]), float.Parse(args[1], CultureInfo.InvariantCulture));
    }

    private static IEnumerator LockCamera(MatchBase match, params string[] args) {
      match.StartCameraFollow();
      yield break;
    }

    private static IEnumerator SpawnPlayer(MatchBase match, params string[] args) {
      string playerName = args[0];
      var player = playerByCharName[playerName];
      // The spawn point is chosen by the player's position in match.Players, within the layout for
      // the current player count.
      int playerIndex = match.Players.IndexOf(player);
      PlayerSpawn spawner = Cutscene.GetSpawnForNumPlayers(match.Players.Count);      
      GameEntity entity = spawner.SpawnCharacter(player, spawner.SpawnPoints[playerIndex]);
      PlayerController playerController = entity as PlayerController;
      if (playerController != null) {
        playerController.SpeechBubble.SetEntity(entity);
        playerController.SpeechBubble.Speech.Action = Player.Actions.A;
      }

      yield return new WaitForSeconds(spawner.CharacterShowDelay);
    }
  }
}
