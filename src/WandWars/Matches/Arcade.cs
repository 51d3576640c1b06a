/*
 * Runs the arcade trial mode as a match. Start builds the trial HUD, perk card decks, spawner and
 * waypoint providers, puts every player on the same team, and starts the current trial. Run
 * alternates RunBeforeWave and RunWave until matchEnded. It then advances Session.TrialIndex and
 * hands off to the next challenge match. A wave ends with perk cleanup, a portal exit and
 * per-player perk picks. When every player is out of lives and entities, OnPlayerDeath switches to
 * failure: HandleFailure records the score locally and on the leaderboard, then shows the loser
 * screen.
 */
using System;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using Staple;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace WandWars
{

    public class Arcade : MatchBase
    {
        #region Members
        /// <summary>
        /// Round winner for the base match logic. EndRoundCondition and FindRoundWinner only read
        /// this field.
        /// </summary>
        private IScoreProvider gameWinner;

        private ArcadeScreen arcadeScreen;

        private TrialHUD trialHUD;

        private bool failure;

        /// <summary>
        /// Bloom threshold saved when the pause menu opens and restored when it closes.
        /// </summary>
        private float savedBloom;
        #endregion

        #region Constructor
        public Arcade(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
        {

        }
        #endregion

        #region Properties
        ArcadeResources resources { get { return ArcadeDirector.ArcadeResources; } }
        #endregion

        #region Methods
        public override void Start()
        {
            base.Start();
            // Tells the Level it is in trial mode before any HUD or spawner is created.
            SingletonBehaviour<Level>.Instance.IsInTrialMode = true;


            trialHUD = Scene.InstantiateInScene<TrialHUD>(resources.TrialHUD);
            trialHUD.ConfigureColors(players);

            foreach (var player in players)
            {
                // Every player gets Teams[1] with team outlines hidden, so all players share one
                // side.
                player.Team = Game.GlobalResources.Teams[1];
                player.IgnoreTeamOutline = true;
                player.CardDeck = Scene.InstantiateInScene<PerkCardDeck>(resources.PerkCardDeck);
                // Each deck is parented under the HUD's container with worldPositionStays false.
                // It therefore takes on the container's local layout.
                player.CardDeck.transform.SetParent(trialHUD.PerkDeckContainer, false);
                player.CardDeck.SetPerkMetaData(player.SelectedPerks);
                player.CardDeck.SetPlayer(player);
            }

            this.arcadeScreen = Scene.InstantiateInScene<ArcadeScreen>(resources.ArcadeUIPrefab);

            var spawner = Scene.InstantiateInScene<TrialSpawner>(resources.TrialSpawner);

            // Instantiate waypoints
            foreach (var wayPointPrefab in resources.WayPointProviders)
            {
                Scene.InstantiateInScene<WayPointProvider>(wayPointPrefab);
            }

            // The trial is started only after the HUD, screens, spawner and waypoints exist in the
            // scene.
            ArcadeDirector.CurrentTrial.Start();
        }

        public override void End()
        {
            base.End();
            // Unhooks this match's death handler from every player's Died event so no later death
            // reaches it.
            players.ForEach(x => x.Died -= OnPlayerDeath);
        }

        public override IEnumerator Run()
        {
            inGameMenuRoutine = StartCoroutine(InGameMenu());
            // Spell card cooldowns tick in their own loop, separate from the wave loop.
            StartCoroutine(UpdateSpellCard());

            // Trial preparation finishes once before the first wave begins.
            yield return StartCoroutine(ArcadeDirector.CurrentTrial.Prepare());
            while (!matchEnded)
            {
                yield return StartCoroutine(RunBeforeWave(ArcadeDirector.CurrentTrial));
                yield return StartCoroutine(RunWave(ArcadeDirector.CurrentTrial));
            }

            StopCoroutine(cameraFollowRoutine);
            StopCoroutine(inGameMenuRoutine);
            // Reached once matchEnded is set. The session moves to the next trial index, and the
            // next state is a fresh challenge match.
            ArcadeDirector.Session.TrialIndex++;
            this.NextState = ArcadeDirector.CreateChallengeMatch();
            this.MatchState = WandWars.MatchState.ScoreScreen;
            Quit = true;
        }

        protected virtual IEnumerator RunBeforeWave(TrialBase trial)
        {
            // Allows the pause menu during the spawn and announce phase. RunWave turns it off
            // again before the match ends.
            menuEnabled = true;

            yield return StartCoroutine(SpawnPlayers());
            if (cameraFollowRoutine != null)
            {
                // Stops any earlier camera follow first, so only one follow coroutine runs at a
                // time.
                StopCoroutine(cameraFollowRoutine);
            }
            cameraFollowRoutine = StartCoroutine(CameraFollow());


            yield return new WaitForSeconds(1f);
            yield return StartCoroutine(trial.AfterPlayersSpawned());

            // The wave announcement is shown only for a session trial index of zero or more.
            if (ArcadeDirector.Session.TrialIndex >= 0)
            {
                yield return arcadeScreen.AnnounceWave(ArcadeDirector.CurrentTrial);
            }

            // Input is enabled only after spawning, the trial's post-spawn step and any
            // announcement have finished.
            PlayerInput.Enabled = true;
        }

        protected virtual IEnumerator SpawnPlayers()
        {
            // Player i takes shuffled point i. The spawn point list must therefore hold at least
            // as many points as there are players.
            var shuffledPoints = PlayerSpawn.SpawnPoints.Shuffle();
            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];

                // Players who still have entities from an earlier wave are not spawned again.
                if (!player.HasEntities)
                {
                    SpawnCharacter(player, false, false, shuffledPoints[i], false);
                    yield return new WaitForSeconds(spawnInterval);
                }
            }
        }

        protected virtual IEnumerator RunWave(TrialBase trial)
        {
            Level.StartLevel();

            // Ticks the trial once per frame while it reports progress and the match has not
            // ended.
            while (trial.IsTrialInProgress() && !matchEnded)
            {
                trial.Tick();
                yield return null;
            }

            if (ArcadeDirector.Session.TrialIndex > -1)
            {
                // Queues a death-type cinematic that pauses the Game and Intense clocks for
                // finalRoundVictoryPauseDuration. This happens only for a session trial index
                // above -1.
                Singleton<SpellDirector>.Instance.QueueCinematicEvent(new CinematicEvent()
                {
                    EventType = CinematicEventType.Death,
                    Duration = finalRoundVictoryPauseDuration,
                    ClockIDsToPause = new int[] { TimeClock.Game, TimeClock.Intense }

                });
            }

            // clean temp perks
            foreach (var player in Players)
            {
                foreach (var perk in player.SelectedPerks)
                {
                    // Every selected perk gets the trial-end callback, so temporary perk effects
                    // can be cleared.
                    perk.OnTrialEnded(trial, this);
                }
            }

            Level.TrialSpawner.EnabledPosition.transform.position = new Vector3(0, -0.2f, 0);
            // The spawner is enabled at a fixed spot just below the origin. After 1.5 s its
            // crystal is sent behind the players.
            Level.TrialSpawner.Enabled = true;
            yield return new WaitForSeconds(1.5f);

            Level.TrialSpawner.CenterCrystalGraphic.sortingLayerName = "BehindPlayers";
            Level.TrialSpawner.CenterCrystalGraphic.sortingOrder = -10;

            var portal = Scene.InstantiateInScene<TrialPortal>(ArcadeDirector.ArcadeResources.TrialPortal, Vector3.zero, Quaternion.identity);
            // Waits without a time limit until the portal reports Closed.
            while (portal.State != TrialPortal.PortalState.Closed)
            {
                yield return null;
            }

            foreach (var player in players)
            {
                if (player.SpellCard != null)
                {
                    // Spell card cooldowns are reset to zero before despawning, so each wave
                    // starts with the card ready.
                    player.SpellCard.SetCooldown(0f);
                }
                player.DespawnEntities();
            }
            trial.OnTeleportedOut();

            yield return new WaitForSeconds(1.2f);
            CameraController.GetBloom().bloomThreshold = 1.05f;
            ArcadeDirector.CleanupPerks();

            // Perk selection reads the current trial's own TrialIndex, not the session's.
            if (ArcadeDirector.CurrentTrial.TrialIndex >= 0)
            {
                foreach (var player in players)
                {
                    var perkScreen = Scene.InstantiateInScene<PerkScreen>(resources.PerkScreenPrefab);
                    // Rolls resources.NumPerksToRoll perks from each player's pool. Players choose
                    // one after another.
                    var rolledPerks = ArcadeDirector.RollPerks(resources.NumPerksToRoll, player, player.PerkPool);
                    perkScreen.SetPerkMetaData(rolledPerks, player.SelectedPerks);
                    perkScreen.Enabled = true;
                    perkScreen.SetPlayer(player);
                    yield return perkScreen.ShowAvailableCards();
                    perkScreen.ShowExistingCards();
                    yield return new WaitForSeconds(0.3f);
                    // Waits until the player closes the perk screen before the next player's
                    // screen is created.
                    while (perkScreen.Enabled) { yield return null; }
                }
            }
            menuEnabled = false;


            // Ends the match after the perk picks, then plays the round transition.
            EndMatch();

            yield return StartCoroutine(roundTransition.In());
        }

        protected override IEnumerator SpawnBall(Player playerWithBall)
        {
            // Arcade spawns no ball.
            yield break;
        }

        protected override bool EndRoundCondition()
        {
            return gameWinner != null;
        }

        protected override IScoreProvider FindRoundWinner()
        {
            return gameWinner;
        }

        public override void SpawnCharacter(Player player, bool spawnBall, bool isInitial = false, PlayerSpawnPoint spawnPoint = null, bool activateImmunity = true)
        {
            // Always spawns with the visual effect. The spawn voice plays only when isInitial is
            // true.
            var entity = PlayerSpawn.SpawnCharacter(player, spawnPoint, activateImmunity, withEffect: true, playVoice: isInitial);
            OnCharacterSpawned(player, isInitial, spawnBall, entity);
        }

        protected override void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
        {
            base.OnCharacterSpawned(player, isInitial, spawnBall, entity);
            if (spawnBall)
            {
                PlayerSpawn.SpawnBall(player.PrimaryEntity);
            }

            // Perks get this callback on every spawn, respawns included.
            foreach (var perk in player.SelectedPerks)
            {
                perk.OnPlayerSpawned(player, entity);
            }

            var playerController = entity as PlayerController;
            if (playerController != null)
            {
                // Disables the spell cinematic, shortens the ultimate cast to 0.1 s, and shares
                // the player's SpellCard with the spawned controller.
                playerController.DisableSpellCinematic = true;
                playerController.UltimateCastTime = 0.1f;
                playerController.SpellCard = player.SpellCard;
            }
        }

        protected override void OnPlayerDeath(Player deadPlayer, GameObject killSource, Player killer)
        {
            // A death with Lives at zero or less is final for that player. Otherwise the player
            // respawns.
            if (deadPlayer.Lives <= 0)
            {
                CameraController.AddToAberrationAndIntensity(30f,4f);
                bool allPlayersDead = true;
                foreach (var p in players)
                {
                    // Failure needs every player to have no lives left and no entities still
                    // alive.
                    if (p.Lives > 0 || p.HasEntities)
                    {
                        allPlayersDead = false;
                    }
                }

                if (allPlayersDead)
                {
                    this.MatchState = WandWars.MatchState.Failure;
                    ArcadeDirector.CurrentTrial.OnFailure();
                    // Sets the Failure state and notifies the trial before the failure sequence
                    // starts.
                    StartCoroutine(HandleFailure());
                }
            }
            else
            {
                // Lives are taken at respawn time, not at death. A player who dies with 1 life
                // respawns 1 s later with 0, and the next death is final.
                ExecuteAfter(1f, () =>
                {
                    deadPlayer.Lives--;
                    SpawnCharacter(deadPlayer, false, isInitial: false, spawnPoint: null, activateImmunity: true);
                });
            }     
        }

        private IEnumerator UpdateSpellCard()
        {
            while (true)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    var player = players[i];
                    if (player.SpellCard != null)
                    {
                        // The cooldown bonus is reapplied every frame, so bonus changes take
                        // effect at once. The card then advances by the scaled frame time.
                        player.SpellCard.SetCooldownBonus(player.SpellCardCooldownBonus);
                        player.SpellCard.Update(Time.deltaTime);
                    }
                }
                yield return null;
            }
        }

        private IEnumerator HandleFailure()
        {
            var leaderboardType = LeaderboardType.Solo;
            // Two or more players post to the Duo leaderboard. One player posts to Solo.
            if (Players.Count > 1)
            {
                leaderboardType = LeaderboardType.Duo;
            }

            // Check if score is higher than current highscore
            var currentHighScore = Game.ScoreSave.GetHighScore(leaderboardType);
            var overwriteScore = ArcadeDirector.Session.Points > currentHighScore.Score;
            // TrialNumber is one-based: session index 0 is stored as trial 1. The second character
            // ID is empty for a single player.
            var rank = new WWRank()
            {
                Rank = 0,
                Score = ArcadeDirector.Session.Points,
                TrialNumber = ArcadeDirector.Session.TrialIndex + 1,
                CharacterID = Players[0].Character.ShortName,
                SecondCharacterID = (Players.Count > 1 ? Players[1].Character.ShortName : string.Empty),
            };

            // The local high score table changes only when the session beats the stored best.
            if (overwriteScore)
            {
                Game.ScoreSave.InsertScore(rank, leaderboardType);
                Game.ScoreSave.Save();
            }

            Statistics.TrialsEnded(rank);

            var wait = 2.5f;
            // The loser screen appears after 2.5 s. Time spent waiting for the leaderboard counts
            // against that delay.
            if (Game.LeaderboardAvailable)
            {
                if (Game.SetLeaderboardType(leaderboardType))
                {
                    // When the leaderboard type switch needs it, this waits without a limit until
                    // the leaderboard is ready.
                    while (!Game.Leaderboard.IsReady)
                    {
                        yield return null;
                    }
                }
                var request = Game.Leaderboard.UpdateScore(rank);
                var maxWait = 4f;
                // Polls for at most 4 s of unscaled time. For example, an answer after 1 s leaves
                // 1.5 s of the wait. An answer after 3 s or more leaves none.
                while (!request.Resolved && maxWait > 0f)
                {
                    wait = Mathf.Max(wait - Time.unscaledDeltaTime, 0f);
                    maxWait -= Time.unscaledDeltaTime;
                    yield return null;
                }

                // The leaderboard's answer replaces the local comparison as the new-record flag
                // passed to the loser screen.
                overwriteScore = request.Data;
            }

          
            // WaitForSeconds uses scaled time, while the polling above counted unscaled time.
            yield return new WaitForSeconds(wait);         
       
            UnityEngine.Object.Destroy(trialHUD.gameObject);

            menuEnabled = false;
            var loserScreen = Scene.InstantiateInScene<LoserScreen>(resources.LoserScreen);
            loserScreen.SetPlayers(players.ToArray());
            // Both options leave the score screen. Retry reloads the challenge with fresh players,
            // and Menu quits to the main menu.
            loserScreen.AddMenuOption("Retry", Retry, exitScoreScreen: true);
            loserScreen.AddMenuOption("Menu", QuitToMainMenu,exitScoreScreen: true);

            yield return loserScreen.Show(rank, overwriteScore);
            // You lose! Retry or return to menu
        }



        #region InGameMenu
        protected override IEnumerator InGameMenu()
        {
            // Options are rebuilt from scratch. RETRY and QUIT close the menu before they act.
            pauseDialog.CleanUp();
            pauseDialog.AddOption("RESUME", ToggleFightMenu);
            pauseDialog.AddOption("RETRY", () => { ToggleFightMenu(); Retry();});
            pauseDialog.AddOption("QUIT", () => { ToggleFightMenu(); QuitToMainMenu();});

            // Polls every frame until Quit is set. The menu toggles only while menuEnabled is
            // true.
            while (!Quit)
            {
                if (menuEnabled && menuWasPressed)
                {
                    ToggleFightMenu();
                }
                yield return null;
            }
        }

        public override void ToggleFightMenu()
        {
            var bloom = CameraController.GetBloom();
            // This runs before base.ToggleFightMenu, so PauseDialogActive is read before the base
            // call. The true branch handles closing.
            if (PauseDialogActive)
            {
                if (bloom != null)
                {
                    bloom.bloomThreshold = savedBloom;
                }              
                foreach (var player in players)
                {
                    player.CardDeck.Enabled = false;
                }
            }
            else
            {
                if (bloom != null)
                {
                    savedBloom = bloom.bloomThreshold;
                    // Sets the threshold to 1.05 while paused. The previous value is restored when
                    // the menu closes.
                    bloom.bloomThreshold = 1.05f;
                }             
                foreach (var player in players)
                {
                    // Decks are refreshed with the current perks each time the menu opens.
                    player.CardDeck.SetPerkMetaData(player.SelectedPerks);
                    player.CardDeck.Enabled = true;
                }
            }
            base.ToggleFightMenu();
        }

        private void Retry()
        {
            var newPlayerData = new List<Player>();
            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];
                // Only the character, player number and input device pass to the new Player
                // objects.
                newPlayerData.Add(new Player(player.Character, player.PlayerNumber, player.InputDevice));
            }
            menuEnabled = false;

            this.NextState = ArcadeDirector.LoadChallenge(newPlayerData);
            // Setting Quit ends the InGameMenu loop. The match then moves to NextState.
            Quit = true;   
        }
        #endregion
        #endregion
    }
}
