/*
 * Runs one multiplayer match as a game state, made of repeated rounds, and afterwards picks the
 * next state. The constructor registers players, and SetHelpers wires the HUD, announcer, pause
 * dialog and score screen. Start resets scores and creates the helper object that every coroutine
 * runs on, so both must happen before Run. Run repeats RunBeforeRound and RunRound until EndMatch
 * sets matchEnded, with subclasses supplying the round-end test and the round winner through
 * virtual hooks. It then scores statistics and achievements and branches to the medley, Eggnarok,
 * campaign, score-screen or lobby path before setting Quit.
 */
using InControl;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace WandWars
{
    /// <summary>
    /// Base match state. EndRoundCondition, FindRoundWinner, FindFastForwardRoundWinner,
    /// OnRoundStart and OnPlayerDeath do nothing here, so a round ends only through matchEnded
    /// unless a subclass overrides them.
    /// </summary>
    public abstract class MatchBase : GameState
    {
        /// <summary>
        /// Order matters: Spawn pairs players[i] with the i-th shuffled spawn point, so there must
        /// be at least as many spawn points as players.
        /// </summary>
        protected List<Player> players = new List<Player>();
        /// <summary>
        /// Gates EnsureBall; when false, no replacement ball is ever spawned.
        /// </summary>
        protected bool ensureBall = true;

        /// <summary>
        /// EnsureBall spawns a ball once no ball has existed for more than spawnDelay + 0.5
        /// seconds, which is 1.5 seconds with the default.
        /// </summary>
        protected float spawnDelay = 1f;
        /// <summary>
        /// Gap after each character spawn in round 1; later rounds use spawnInterval instead.
        /// </summary>
        protected float firstSpawnInterval = 0.5f;
        protected float spawnInterval = 0.2f;
        /// <summary>
        /// Wait after the round-end condition before the round winner is read, so late deaths still
        /// count.
        /// </summary>
        protected float roundWinGracePeriod = 1f;
        /// <summary>
        /// Length of the game-clock pause in the death cinematic queued when a round ends normally.
        /// </summary>
        protected float finalRoundVictoryPauseDuration = 0.2f;
        protected RoundScoreModule roundScoreModule;
        protected RoutineHelper routineHelper;
        protected AnnouncerController announcer;
        protected Dialog pauseDialog;
        protected Canvas hudCanvas;
        protected SkipInstructions skipInstructions;
        /// <summary>
        /// When null, Spawn picks a random player to receive the ball.
        /// </summary>
        protected Player playerWithBallNextRound;
        /// <summary>
        /// Set only by EndMatch; it stops both Run's round loop and RunRound's inner loops.
        /// </summary>
        protected bool matchEnded;
        /// <summary>
        /// Lets the menu button open the pause dialog; cleared at round end so scoring sequences
        /// can't be paused.
        /// </summary>
        protected bool menuEnabled;
        /// <summary>
        /// Seconds accumulated with no ball in the scene; reset whenever a ball exists.
        /// </summary>
        private float timeWithoutBall;
        /// <summary>
        /// Fixed camera target; z of -10 keeps the camera in front of the 2D scene.
        /// </summary>
        protected Vector3 cameraPosition = new Vector3(0f, 0f, -10f);
        protected Coroutine cameraFollowRoutine;
        protected Coroutine inGameMenuRoutine;
        /// <summary>
        /// Stays null unless CreateVersusScreen is called, in which case Run shows it before the
        /// first round.
        /// </summary>
        protected VersusScreen versusScreen;

        public MatchBase(string levelName, List<Player> playerList, MatchConfig config = null)
            : base(levelName, true)
        {
            // Config must be set before the AddPlayer loop below, because AddPlayer reads
            // Config.MatchType to decide team membership.
            Config = config ?? new MatchConfig();

            // apply values from match config
            CatchSpell.BallSpeed = Config.BallSpeed;

            // Default destination; Run, the pause menu and SetRetryState may replace it before
            // Quit is set.
            NextState = new GameLobby("GameLobby");
            NextState.Transition = Transitions.GetTransitionOfType(TransitionType.Diamond);

            // Teams are shared global objects that outlive a match, so their rosters are emptied
            // before this match's players are re-added.
            foreach (Team team in Teams)
            {
                team.ClearPlayers();
            }

            if (playerList != null)
            {
                foreach (Player player in playerList)
                {
                    AddPlayer(player);
                }
            }
        }

        // data

        public string LevelName
        {
            get { return SceneToLoad; }
        }

        /// <summary>
        /// Set only by CheckIfMatchWinner; stays null on a draw or when no round winner reaches its
        /// score maximum.
        /// </summary>
        public IScoreProvider Winner { get; set; }

        public List<Player> Players
        {
            get { return players; }
        }

        public List<Team> Teams
        {
            get { return Game.GlobalResources.Teams; }
        }

        public MatchConfig Config { get; protected set; }

        public int RoundNumber { get; protected set; }

        /// <summary>
        /// Advanced only by Tick, so it counts time while rounds run, not announcements or scoring
        /// sequences.
        /// </summary>
        public float MatchTime { get; private set; }

        public MatchState MatchState { get; protected set; }

        public bool CanBePaused
        {
            get
            {
                return menuEnabled;
            }
        }

        public ScoreScreen ScoreScreen { get; protected set; }

        public Dialog PauseDialog
        {
            get
            {
                return pauseDialog;
            }
        }

        /// <summary>
        /// Indexed by (int)PlayerNumber. It is null-dereferencing until SetHelpers has assigned
        /// roundScoreModule.
        /// </summary>
        protected HUDModule[] hudModules
        {
            get
            {
                return roundScoreModule.Modules;
            }
        }

        public PlayerSpawn PlayerSpawn
        {
            get { return Level.PlayerSpawn; }
        }

        protected ITransition roundTransition
        {
            // Fetched on each access; RunRound uses it to cover the screen at round end and to
            // reveal it again afterwards.
            get { return Transitions.GetTransitionOfType(TransitionType.Swipe); }
        }

        // setup

        public void SetHelpers(AnnouncerController announcerController, Canvas hudCanvas, Dialog pauseDialog, ScoreScreen scoreScreen, SkipInstructions skipInstructions)
        {
            // Must be called before Start and Run. Every HUD element starts hidden and is shown
            // later by the round and score sequences.
            this.announcer = announcerController;
            this.hudCanvas = hudCanvas;
            this.pauseDialog = pauseDialog;
            this.ScoreScreen = scoreScreen;

            this.hudCanvas.gameObject.SetActive(true);

            // FirstOrDefault yields null when the canvas has no RoundScoreModule, and the lines
            // below dereference it.
            roundScoreModule = hudCanvas.GetComponentsInChildren<RoundScoreModule>(true).FirstOrDefault();

            foreach (var module in hudModules)
            {
                module.gameObject.SetActive(false);
            }

            roundScoreModule.gameObject.SetActive(false);
            announcer.gameObject.SetActive(true);
            this.pauseDialog.gameObject.SetActive(false);
            this.skipInstructions = skipInstructions;
            this.skipInstructions.gameObject.SetActive(false);
        }

        // game state life cycle

        public override void Start()
        {
            MatchState = MatchState.InProgress;

            // All coroutines of this state run on this object through the overridden
            // StartCoroutine, so nothing can be started before Start.
            routineHelper = new GameObject("_SessionHelper").AddComponent<RoutineHelper>();

            // reset player score on a new match
            if (!Config.MatchType.DoesntRequireScoreReset() || Config.IsMedleyMode)
            {
                // Union removes duplicates across teams and players. Medley always resets; other
                // types reset unless their match type opts out. Max becomes the threshold
                // CheckIfMatchWinner compares against.
                foreach (IScoreProvider scoreProvider in Teams.Cast<IScoreProvider>().Union(players.Cast<IScoreProvider>()))
                {
                    scoreProvider.Reset();
                    scoreProvider.Score.Max = Config.ScoreLimit;
                }
            }

            // Snaps the camera into place; CameraFollow later only eases toward the same point.
            CameraController.ForcePosition(cameraPosition);

            // Cutscene levels do not get the campaign match-start notification.
            if (Config.IsCampaign && !CampaignDirector.CampaignLevel.IsCutscene)
            {
                CampaignDirector.OnCampaignMatchStart(this);
            }
        }

        public override void End()
        {
            hudCanvas.gameObject.SetActive(false);

            announcer.Reset();
            announcer.StopAllCoroutines();
            announcer.gameObject.SetActive(false);

            ScoreScreen.gameObject.SetActive(false);
            ScoreScreen.Progress.gameObject.SetActive(false);

            skipInstructions.gameObject.SetActive(false);

            Transitions.GetTransitionOfType(TransitionType.Swipe).gameObject.SetActive(false);

            pauseDialog.CleanUp();

            CameraController.Camera.StopShake(false);

            // Handlers are also removed in EndMatch; removing a handler that is no longer attached
            // is a no-op for C# events.
            players.ForEach(x => { x.Died -= OnPlayerDeath; });

            // Destroying the helper object also stops every coroutine still running on it,
            // including InGameMenu and CameraFollow.
            GameObject.Destroy(routineHelper.gameObject);
        }

        // coroutines

        public override IEnumerator Run()
        {
            // Pause-menu polling runs in parallel with the rounds for the whole match.
            inGameMenuRoutine = StartCoroutine(InGameMenu());

            if (versusScreen != null)
            {
                yield return versusScreen.Show();
            }

            // Each pass runs one full round; the loop ends after a round in which EndMatch was
            // called, or on REMATCH from the pause menu.
            while (!matchEnded)
            {
                yield return StartCoroutine(RunBeforeRound());
                yield return StartCoroutine(RunRound());
            }

            // The wrapper ignores null, which covers a match that ended before any round started
            // the camera follow.
            StopCoroutine(cameraFollowRoutine);
            StopCoroutine(inGameMenuRoutine);
            ProcessStatistics();
            ProcessEndOfMatchAchievements();

            // Score screen options are prepared before any of the branches below may show it.
            if (Config.IsCampaign)
            {
                CampaignDirector.SaveCampaignProgress(this);
                CampaignDirector.SetupCampaignScoreMenu(this);
            }
            else
            {
                SetupVersusMenu();
            }

            // Under Medley rules, ends with new MatchState if not the last round
            if (Config.IsMedleyMode)
            {
                // remove hudModules
                for (int i = 0; i < hudModules.Length; i++)
                {
                    hudModules[i].gameObject.SetActive(false);
                }

                // In medley mode the HUD is rebound to each player's MedleyScore with the coin
                // prefab, so the round-score sequence shows medley totals.
                for (int i = 0; i < players.Count; i++)
                {
                    var player = players[i];
                    player.Score = player.MedleyScore;
                    var module = hudModules[(int)player.PlayerNumber];
                    module.SetScoreProvider(player, module.ScoreItemPrefabCoin, false);
                }

                Medley.OnMatchEnded(this);
                yield return StartCoroutine(ShowRoundScore(Winner));

                // Only the last medley match continues to the score screen; earlier ones hand over
                // to the next medley state and exit at once.
                if (Medley.IsLastMatch(players))
                {
                    // after that fall through to score screen
                    Medley.SetFinalPlayerStats(players);
                }
                else
                {
                    NextState = Medley.GetNextState(players, Config);
                    Quit = true;
                    yield break;
                }
            }

            // A non-final Eggnarok match also skips the score screen and goes straight to the next
            // Eggnarok state.
            if (!Config.IsCampaign && Config.IsEggnarok && !Eggnarok.IsLastMatch(players))
            {
                NextState = Eggnarok.GetNextState(players, Config);
                Quit = true;
                yield break;
            }

            bool skipScoreScreen = Config.IsCampaign && CampaignDirector.CampaignLevel.SkipScoreScreen;

            if (!skipScoreScreen)
            {
                MatchState = MatchState.ScoreScreen;
                yield return ScoreScreen.Show(this);
            }

            // Campaign matches run the failure handling first and then build the next campaign
            // state, overriding NextState.
            if (Config.IsCampaign)
            {
                yield return StartCoroutine(CampaignDirector.HandleScorelessCampaignFailure(this));
                CampaignDirector.CreateNextCampaignState(this);
            }

            Quit = true;
        }

        protected virtual IEnumerator RunBeforeRound()
        {
            // Incremented before spawning, so the first round is 1; Spawn treats RoundNumber <= 1
            // as the initial spawn.
            RoundNumber++;

            // Input stays off through spawning and announcements; the menu remains usable.
            PlayerInput.Enabled = false;
            menuEnabled = true;

            yield return StartCoroutine(Spawn(playerWithBallNextRound));

            yield return StartCoroutine(BeforeRoundAnnounce());
            yield return announcer.AnnounceRound(RoundNumber);
            yield return announcer.AnnounceFight();

            // Stopping the old follow routine first avoids two routines steering the camera at
            // once.
            if (cameraFollowRoutine != null)
            {
                StopCoroutine(cameraFollowRoutine);
            }

            cameraFollowRoutine = StartCoroutine(CameraFollow());

            PlayerInput.Enabled = true;
        }

        protected virtual IEnumerator Spawn(Player playerWithBall = null)
        {
            // Spawn points are shuffled each round so players start in different places.
            var shuffledPoints = this.PlayerSpawn.SpawnPoints.Shuffle();

            if (playerWithBall == null)
            {
                playerWithBall = players.PickRandom();
            }

            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];

                // Only the AllGetBall rule sets this to true. It reaches OnCharacterSpawned, which
                // ignores it in this class.
                bool spawnBall = false;

                if (this.PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.AllGetBall)
                {
                    spawnBall = true;
                }
                else if (this.PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.NoBall)
                {
                    spawnBall = false;
                }

                SpawnCharacter(player, spawnBall, RoundNumber <= 1, shuffledPoints[i], false);
                // Staggered entrances: with 4 players, round 1 waits 4 × 0.5 = 2 s, and later
                // rounds wait 4 × 0.2 = 0.8 s.
                yield return new WaitForSeconds(RoundNumber > 1 ? spawnInterval : firstSpawnInterval);
            }
            yield return StartCoroutine(SpawnBall(playerWithBall));
        }

        protected virtual IEnumerator SpawnBall(Player playerWithBall)
        {
            // Only the Specific rule hands a ball to the chosen player, with 0.3 s before and 0.5
            // s after.
            if (PlayerSpawn.BallSpawnRuleType == BallSpawnRuleType.Specific)
            {
                yield return new WaitForSeconds(0.3f);
                PlayerSpawn.SpawnBall(playerWithBall.PrimaryEntity);
                yield return new WaitForSeconds(0.5f);
            }
        }

        protected virtual IEnumerator BeforeRoundAnnounce()
        {
            if (Config.IsCampaign)
            {
                yield return StartCoroutine(CampaignDirector.OnBeforeRoundAnnounce(this));
            }
        }

        protected virtual IEnumerator RunRound()
        {
            // reset level
            Level.StartLevel();
            // The level is restarted before subclasses get their round-start hook.
            OnRoundStart(RoundNumber);

            bool fastForward = false;

            while (!EndRoundCondition() && !matchEnded)
            {
                // Runs every frame while the round continues: match time, possession and the input
                // check.
                Tick();

                // In skippable match types, once no human has any entity left, a 1 second grace
                // period keeps ticking. The skip prompt then waits for Action1 on the active
                // device, and that press fast-forwards the round.
                if (MatchTypeExtensions.IsSkippable(Config.MatchType))
                {
                    // check if there is at least one living human player in the game
                    bool anyHumanAlive = false;
                    for (int i = 0; i < Players.Count; i++)
                    {
                        Player player = Players[i];
                        if (!player.IsBot && player.Entities.Count > 0)
                        {
                            anyHumanAlive = true;
                            break;
                        }
                    }

                    // check end round condition only here ignoring loss of all bot players
                    if (!anyHumanAlive && !EndRoundCondition() && !matchEnded)
                    {
                        // grace period
                        float time = 1f;
                        while (time > 0f)
                        {
                            time -= Time.deltaTime;
                            Tick();
                            yield return null;
                        }

                        // process skip functionality
                        Player lastDeadHuman = GetLastDeadHumanPlayer();
                        // The prompt shows the button of the most recently dead human;
                        // GetLastDeadHumanPlayer returns null if there are no humans.
                        if (lastDeadHuman != null)
                        {
                            skipInstructions.DeviceButton.SetInputDevice(lastDeadHuman.InputDevice);
                        }
                        skipInstructions.Show();
                        while (!matchEnded && !EndRoundCondition() && !matchEnded)
                        {
                            Tick();
                            // Presses made while the pause dialog is open are ignored.
                            if (!PauseDialogActive && InputManager.ActiveDevice.Action1.WasPressed)
                            {
                                fastForward = true;
                                skipInstructions.PressButton();
                                break;
                            }
                            yield return null;
                        }
                    }
                }

                // A fast-forward leaves the round loop immediately without waiting for
                // EndRoundCondition.
                if (fastForward)
                {
                    break;
                }

                yield return null;
            }

            skipInstructions.Hide();

            IScoreProvider roundWinner = null;

            if (!fastForward)
            {
                if (!MatchTypeExtensions.IsPartOfEggnarok(Config.MatchType))
                {
                    // Eggnarok types skip the death cinematic pause.
                    Singleton<SpellDirector>.Instance.QueueCinematicEvent(new CinematicEvent
                    {
                        EventType = CinematicEventType.Death,
                        Duration = finalRoundVictoryPauseDuration,
                        ClockIDsToPause = new[] { TimeClock.Game, TimeClock.Intense }
                    });
                }

                yield return new WaitForSeconds(roundWinGracePeriod);

                menuEnabled = false;

                // The winner is read only after the grace wait and after menuEnabled is cleared.
                roundWinner = FindRoundWinner();

                ProcessEndOfRoundAchievements(roundWinner);

                // The taunt and the campaign notification happen while characters still exist,
                // before the despawn loop below.
                if (CheckIfMatchWinner(roundWinner))
                {
                    EndMatch();
                    yield return StartCoroutine(DoWinnerTaunt(roundWinner));

                    // campaignDirector needs to know about the winner before killing the characters
                    if (Config.IsCampaign)
                    {
                        yield return StartCoroutine(CampaignDirector.OnMatchWon(this, true));
                    }
                }

                // despawn remaining entity
                foreach (Player p in players)
                {
                    p.DespawnEntities();
                }

                yield return new WaitForSeconds(0.5f);

                if (!ShouldSkipRoundEndScoreSequence())
                {
                    yield return StartCoroutine(ShowRoundScore(roundWinner));
                }
                // The transition covers the screen before DoRoundCleanup removes entities and
                // resets the level.
                yield return StartCoroutine(roundTransition.In());

                DoRoundCleanup();
            }
            else
            {
                // Fast-forward path: the winner comes from FindFastForwardRoundWinner, with no
                // achievements and no taunt.
                menuEnabled = false;

                roundWinner = FindFastForwardRoundWinner();
                if (CheckIfMatchWinner(roundWinner))
                {
                    EndMatch();
                }


                // Game time is paused while the transition plays so the simulation doesn't advance
                // behind it.
                GameTime.Instance.Pause();
                yield return StartCoroutine(roundTransition.In());
                GameTime.Instance.Unpause();


                // Unlike the normal path, cleanup here happens before the round score is shown.
                DoRoundCleanup();

                if (!ShouldSkipRoundEndScoreSequence())
                {
                    yield return StartCoroutine(ShowRoundScore(roundWinner));
                }
            }

            // The reveal is started without waiting, so the next RunBeforeRound spawns while the
            // transition plays out.
            if (!matchEnded)
            {
                StartCoroutine(roundTransition.Out());
            }
        }

        protected virtual bool CheckIfMatchWinner(IScoreProvider roundWinner)
        {
            // With ScoreLimit 5, a provider at 5 (or more) wins the match; a null round winner
            // never does.
            if (roundWinner != null && roundWinner.Score.Value >= roundWinner.Score.Max)
            {
                Winner = roundWinner;
                return true;
            }
            return false;
        }

        protected IEnumerator DoWinnerTaunt(IScoreProvider roundWinner)
        {
            if (roundWinner != null && !Config.IsCampaign)
            {
                // Reads Winner rather than roundWinner, and relies on CheckIfMatchWinner having
                // just set it.
                var winnerEntities = (from x in Winner.PlayerList
                                      where x.PrimaryEntity != null
                                      select x.PrimaryEntity).ToArray();
                if (winnerEntities.Length > 0)
                {
                    // All winning entities get 10 s of immunity; one random active
                    // PlayerController then taunts, followed by a 4 s hold.
                    Array.ForEach(winnerEntities, x => x.ActivateImmunity(10f));
                    var entity = winnerEntities.PickRandom();
                    if (entity != null && entity.gameObject.activeInHierarchy && entity is PlayerController)
                    {
                        yield return ((PlayerController)entity).Taunt();
                        yield return new WaitForSeconds(4f);
                    }
                }
            }
        }

        protected virtual IEnumerator ShowRoundScore(IScoreProvider scoreProvider)
        {
            yield return roundScoreModule.Show();

            // A round with no winner just holds for 1 s. Otherwise each player's module plays its
            // increment animation in turn, in list order.
            if (scoreProvider == null)
            {
                yield return new WaitForSeconds(1f);
            }
            else
            {
                foreach (var player in players)
                {
                    yield return hudModules[(int)player.PlayerNumber].IncrementScore();
                }
            }

            yield return roundScoreModule.Hide();
        }

        protected virtual void Tick()
        {
            MatchTime += Time.deltaTime;

            for (var i = 0; i < Ball.Balls.Count; i++)
            {
                Ball ball = Ball.Balls[i];
                if (ball != null && ball.Owner != null)
                {
                    // Each owned ball adds this frame's time to its owner's player, so a player
                    // holding two balls accrues double.
                    ball.Owner.Player.PosessionTime += Time.deltaTime;
                }
            }

            for (var i = 0; i < Players.Count; i++)
            {
                Player player = Players[i];
                if (!player.IsBot && player.InputDevice != null)
                {
                    // A new routine starts on each fresh left-trigger press by a human player.
                    if (player.InputDevice.LeftTrigger.WasPressed)
                    {
                        StartCoroutine(Hax(player));
                    }
                }
            }
        }

        private IEnumerator Hax(Player player)
        {
            // Flags latch each button pressed while the left trigger is held; once all five have
            // been pressed, every entity of the player gets 1000 s immunity on each frame until
            // the trigger is released.
            bool a1 = false;
            bool a2 = false;
            bool a3 = false;
            bool a4 = false;
            bool rb = false;

            while (player.InputDevice.LeftTrigger.IsPressed)
            {
                a1 = a1 || player.InputDevice.Action1.WasPressed;
                a2 = a2 || player.InputDevice.Action2.WasPressed;
                a3 = a3 || player.InputDevice.Action3.WasPressed;
                a4 = a4 || player.InputDevice.Action4.WasPressed;
                rb = rb || player.InputDevice.RightBumper.WasPressed;

                if (a1 && a2 && a3 && a4 && rb)
                {
                    foreach (var entity in player.Entities)
                    {
                        entity.ActivateImmunity(1000f);
                    }
                }

                yield return null;
            }
        }

        protected virtual void EnsureBall()
        {
            // if there are no balls in the scene, spawn one after a short delay
            if (ensureBall)
            {
                // Any ball present resets the counter, so only a continuous stretch without balls
                // counts toward a respawn.
                if (Ball.Balls.Count > 0)
                {
                    timeWithoutBall = 0;
                }
                else
                {
                    timeWithoutBall += Time.deltaTime;
                }

                // The counter is zeroed before spawning, so at most one ball appears per stretch.
                if (timeWithoutBall > spawnDelay + 0.5f)
                {
                    timeWithoutBall = 0;
                    SpawnRandomBall();
                }
            }
        }

        public virtual void SpawnCharacter(Player player, bool spawnBall = false, bool isInitial = false,
            PlayerSpawnPoint spawnPoint = null, bool activateImmunity = true)
        {
            // The spawn voice plays only on the initial spawn; Spawn passes activateImmunity
            // false.
            GameEntity entity = this.PlayerSpawn.SpawnCharacter(player, spawnPoint,
                useImmunity: activateImmunity, playVoice: isInitial);
            OnCharacterSpawned(player, isInitial, spawnBall, entity);
        }

        protected virtual bool EndRoundCondition()
        {
            return false;
        }

        protected virtual void OnRoundStart(int roundNumber)
        {
        }

        protected virtual IScoreProvider FindRoundWinner()
        {
            return null;
        }

        protected virtual IScoreProvider FindFastForwardRoundWinner()
        {
            return null;
        }

        protected virtual void OnCharacterSpawned(Player player, bool isInitial, bool spawnBall, GameEntity entity)
        {
            // Delayed past CharacterShowDelay so the primary entity exists. Eggnarok types get no
            // loadout, and item names missing from Items are skipped.
            this.ExecuteAfter(this.PlayerSpawn.CharacterShowDelay + 0.05f, () =>
            {
                if (!MatchTypeExtensions.IsPartOfEggnarok(Config.MatchType) && Config.Loadout != null && player.PrimaryEntity != null)
                {
                    if (Config.Loadout.SpellCinematicDisabled && player.PrimaryEntity is PlayerController)
                    {
                        (player.PrimaryEntity as PlayerController).SpellCinematicType = CinematicEventType.NonCinematicSpell;
                    }

                    foreach (string itemName in Config.Loadout.Items)
                    {
                        WeightedItem item;
                        if (Game.GlobalResources.Items.TryGetValue(itemName, out item))
                        {
                            PowerupItem powerup = Scene.InstantiateInScene<PowerupItem>(item.Prefab, player.PrimaryEntity.Feet.position, Quaternion.identity);
                            player.PrimaryEntity.Inventory.AddPowerupToInventory(powerup, true);
                        }
                    }
                }
            });


            // Human controllers are recolored to match the player.
            if (!player.IsBot && player.InputDevice != null)
            {
                player.InputDevice.SetDeviceColor(player);
            }
        }

        protected virtual void OnPlayerDeath(Player player, GameObject killSource, Player killer)
        {
        }

        protected virtual void SpawnGhost(Player player)
        {
            // Only humans with a primary entity get a ghost, placed where that entity is.
            if (!player.IsBot && player.PrimaryEntity != null)
            {
                var ghost = Scene.InstantiateInScene(player.Character.GhostPrefab, player.PrimaryEntity.transform.position, Quaternion.identity) as GameObject;
                var entity = ghost.GetComponent<GameEntity>();
                player.AddEntity(entity, true);
            }
        }

        protected void ConfigureScoreModule(int i, IScoreProvider scoreProvider, bool showLives = false)
        {
            var module = hudModules[i];
            module.SetScoreProvider(scoreProvider, null, true);
        }

        public virtual void SpawnRandomBall()
        {
            // The ball is spawned at a randomly chosen player's primary entity.
            var randomPlayer = players.PickRandom();
            PlayerSpawn.SpawnBall(randomPlayer.PrimaryEntity);
        }

        protected void CreateVersusScreen()
        {
            // Must run before Run so the versus screen is shown before round 1.
            versusScreen = Scene.InstantiateInScene<VersusScreen>(Game.GlobalResources.VersusScreenPrefab);
            versusScreen.Prepare(this);
        }

        public void AddPlayer(Player player)
        {
            players.Add(player);

            // Team modes add the player to the roster of the team already set on them; other modes
            // clear Team.
            if (Config.MatchType.IsTeam())
            {
                player.Team.AddPlayer(player);
            }
            else
            {
                player.Team = null;
            }

            if (!player.IsBot && player.InputDevice != null)
            {
                player.InputDevice.SetDeviceColor(player);
            }

            // Unsubscribed in EndMatch and End.
            player.Died += OnPlayerDeath;
        }

        public virtual void SetRetryState(string newLevel = null)
        {
            // A rematch defaults to the current scene.
            newLevel = newLevel ?? LevelName;

            if (Config.IsCampaign)
            {
                NextState = CampaignDirector.CreateCampaignMatch(CampaignDirector.LevelIndex);
            }
            else if (Config.IsMedleyMode)
            {
                // Medley restores the original score limit from the first player's MedleyScore
                // maximum before restarting.
                Config.ScoreLimit = players.First().MedleyScore.Max;
                NextState = new Medley(string.Empty, players, Config);
            }
            else if (this is Deathmatch)
            {
                NextState = new Deathmatch(newLevel, Players, Config);
            }
            else if (this is TeamDeathmatch)
            {
                NextState = new TeamDeathmatch(newLevel, Players, Config);
            }
            else if (this is MerlinBall)
            {
                NextState = new MerlinBall(newLevel, Players, Config);
            }
            else if (this is HexOut)
            {
                NextState = new HexOut(newLevel, Players, Config);
            }
            else if (this is TeamHexout)
            {
                NextState = new TeamHexout(newLevel, Players, Config);
            }
            else if (this is KingOfTheCoop || this is LastHenStanding || this is HenHunt)
            {
                // Any Eggnarok match type restarts the whole Eggnarok sequence. A type not listed
                // here leaves NextState unchanged.
                NextState = new Eggnarok(string.Empty, Players, Config);
            }
            else if (this is Spellstorm)
            {
                NextState = Spellstorm.New(Players, Config);
            }
        }

        public virtual void EndMatch()
        {
            // Subscriptions are dropped at once so deaths during the taunt and cleanup no longer
            // reach OnPlayerDeath.
            matchEnded = true;
            players.ForEach(x => { x.Died -= OnPlayerDeath; });
        }

        protected virtual void DoRoundCleanup()
        {
            // Removes the players' entities, then level state, powerups and spells.
            foreach (Player p in players)
            {
                p.DestroyEntities();
            }

            Level.ResetLevel();

            PowerupItem.DestroyAll();

            Spell.CleanUpAllSpells();

            // The tracker's collection is copied first so destroying entities doesn't change it
            // during iteration.
            var entities = SingletonBehaviour<EntityTracker>.Instance.Entities.ToArray();
            Array.ForEach(entities, e => { GameObject.Destroy(e.gameObject); });
        }

        public Coroutine StartCameraFollow()
        {
            // Overwrites the handle without stopping a follow routine that is already running.
            cameraFollowRoutine = StartCoroutine(CameraFollow());
            return cameraFollowRoutine;
        }

        protected IEnumerator CameraFollow()
        {
            while (true)
            {
                // Eases 10% of the way toward cameraPosition each frame, except during a death
                // cinematic.
                if (Singleton<SpellDirector>.Instance.CurrentCinematicEvent == null ||
                    Singleton<SpellDirector>.Instance.CurrentCinematicEvent.EventType != CinematicEventType.Death)
                {
                    CameraController.Camera.MoveTowardsPosition(cameraPosition, 0.1f);
                }
                yield return null;
            }
        }

        public void SetMenuEnabled(bool val)
        {
            menuEnabled = val;
        }

        // in game menu

        protected virtual IEnumerator InGameMenu()
        {
            // Menu options are rebuilt from scratch for this match.
            menuEnabled = true;

            pauseDialog.CleanUp();
            pauseDialog.AddOption("RESUME", ToggleFightMenu);

            if (Config.IsCampaign)
            {
                // Cutscenes offer SKIP except on the last level; playable campaign levels offer
                // RETRY instead.
                if (CampaignDirector.CampaignLevel.IsCutscene)
                {
                    // can't skip last cutscene
                    if (!CampaignDirector.IsThisLastLevel)
                    {
                        pauseDialog.AddOption("SKIP", SkipCutscene);
                    }
                }
                else
                {
                    pauseDialog.AddOption("RETRY", () =>
                    {
                        ToggleFightMenu();
                        RetryCampaignLevel();
                    });
                }

            }
            else if (LevelName.ToLower() != "tutorial")
            {
                // NextState is set first, then the dialog closes and unpauses, then EndMatch stops
                // the round loop before Quit.
                pauseDialog.AddOption("REMATCH", () =>
                {
                    SetRetryState();
                    ToggleFightMenu();
                    EndMatch();
                    Quit = true;
                });
            }

            // QUIT closes the dialog, which also restores time and audio, before leaving for the
            // lobby.
            pauseDialog.AddOption("QUIT", () =>
            {
                ToggleFightMenu();
                QuitToMainMenu();
            });

            // The menu button is polled each frame until the state quits, and only while
            // menuEnabled.
            while (!Quit)
            {
                if (menuEnabled && menuWasPressed)
                {
                    ToggleFightMenu();
                }

                yield return null;
            }

            menuEnabled = false;
        }

        public void RetryCampaignLevel()
        {
            SetRetryState();
            Quit = true;
        }

        protected void SkipCutscene()
        {
            ToggleFightMenu();
            CampaignDirector.SaveCampaignProgress(this);
            CampaignDirector.CreateNextCampaignState(this);
            Quit = true;
        }

        public virtual void ToggleFightMenu()
        {
            // The state is read before Toggle, so the dialog always flips to the opposite of its
            // current visibility, and game time and audio follow it.
            if (PauseDialogActive)
            {
                GameTime.Instance.Unpause();
                AudioListener.pause = false;
            }
            else
            {
                AudioListener.pause = true;
                GameTime.Instance.Pause();
            }
            pauseDialog.Toggle(!PauseDialogActive, false);
        }

        public void QuitToMainMenu()
        {
            NextState = new GameLobby("GameLobby");
            Quit = true;
        }

        protected bool menuWasPressed
        {
            // True for the controller Command button or the Escape key.
            get { return InputManager.ActiveDevice.CommandWasPressed || Input.GetKeyDown(KeyCode.Escape); }
        }

        public bool PauseDialogActive
        {
            // The dialog's active flag is the single source of the pause state.
            get { return pauseDialog.gameObject.activeSelf; }
        }

        protected void SetupVersusMenu()
        {
            ScoreScreen.ClearMenuOptions();

            // new arena only applies to non-merlinball matches
            if (Config.MatchType != MatchType.Merlinball && !Config.IsEggnarok && !Config.IsMedleyMode)
            {
                // New Arena is offered for every match type except Merlinball, Eggnarok and
                // medley.
                ScoreScreen.AddMenuOption("New Arena", () => { ScoreScreen.EnterStageSelection(); }, false);
            }

            // Rematch prepares NextState through SetRetryState; Menu has no action and leaves the
            // lobby default.
            ScoreScreen.AddMenuOption("Rematch", () => { SetRetryState(); }, true);
            ScoreScreen.AddMenuOption("Menu", null, true);
        }

        // routines

        public new Coroutine StartCoroutine(IEnumerator routine)
        {
            // Hides the base method so coroutines live on routineHelper and end when End destroys
            // it.
            return routineHelper.StartCoroutine(routine);
        }

        public new void StopCoroutine(IEnumerator routine)
        {
            // Null handles are ignored.
            if (routine != null)
            {
                routineHelper.StopCoroutine(routine);
            }
        }

        public new void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routineHelper.StopCoroutine(routine);
            }
        }

        public void ExecuteAfter(float time, Action action)
        {
            routineHelper.ExecuteAfter(time, action);
        }

        protected virtual void ProcessStatistics()
        {
            // Total possession across all players, used to turn each player's time into a share.
            float possessionSum = 0;

            foreach (Player player in players)
            {
                possessionSum += player.PosessionTime;
            }

            // The ball bonus pool scales with the player count: 4 players give 800.
            int possessionMaxBonus = 200 * players.Count;

            IEnumerable<IScoreProvider> scoreProviders = Config.MatchType.IsTeam() ? Teams.Cast<IScoreProvider>() : Players.Cast<IScoreProvider>();

            for (int i = 0; i < players.Count; i++)
            {
                Player player = players[i];

                // Out-based modes score 1000 × HexAccuracy plus 150 per multi-kill count; Eggnarok
                // modes score 30 per count; other modes score 50 per hex hit plus 150 per count.
                if (MatchTypeExtensions.IsOutBased(Config.MatchType))
                {
                    player.Points += (int)(1000f * player.HexAccuracy);

                    foreach (KillInfo entry in player.Kills)
                    {
                        player.Points += entry.MultiKillCount * 150;
                    }
                }
                else if (MatchTypeExtensions.IsPartOfEggnarok(Config.MatchType))
                {
                    foreach (KillInfo entry in player.Kills)
                    {
                        player.Points += entry.MultiKillCount * 30;
                    }
                }
                else
                {
                    player.Points += player.HexesHit * 50;

                    foreach (KillInfo entry in player.Kills)
                    {
                        player.Points += entry.MultiKillCount * 150;
                    }
                }
                // Every mode adds 200 per goal.
                player.Points += 200 * player.Goals;

                if (Config.MatchType.HasBall())
                {
                    // With zero total possession, the normalized value is left as it was.
                    if (possessionSum > 0)
                        player.PosessionNormalized = player.PosessionTime / possessionSum;

                    // For example, 30 s out of 60 s total with 4 players gives 0.5 × 800 = 400
                    // points.
                    player.Points += Mathf.RoundToInt(possessionMaxBonus * player.PosessionNormalized);
                }

                if (IsPlayerWinner(player))
                {
                    // Match winners get 500. They get another 500 when every score provider but
                    // one is at zero or below, for example 3 of 4.
                    player.Points += 500;

                    // perfect score—carried all the way:
                    if (scoreProviders.Count(x => x.Score.Value <= 0) == scoreProviders.Count() - 1)
                    {
                        player.Points += 500;
                    }
                }
            }

            // Outside out-based modes, each player gets 200 per point of their team's or own
            // score.
            if (!MatchTypeExtensions.IsOutBased(Config.MatchType))
            {
                foreach (IScoreProvider scoreProvider in scoreProviders)
                {
                    foreach (Player player in scoreProvider.PlayerList)
                    {
                        player.Points += scoreProvider.Score.Value * 200;
                    }
                }
            }

            if (Config.IsCampaign && CampaignDirector.Session.CampaignDifficulty == CampaignDifficulty.Legendary)
            {
                for (int i = 0; i < players.Count; i++)
                {
                    Player player = players[i];
                    // Legendary campaign scales points by 1.2 and truncates: 1005 becomes 1206.
                    player.Points = (int)(player.Points * 1.2f);
                }
            }
        }

        protected void ProcessEndOfMatchAchievements()
        {
            // A draw or a bot-only winner awards nothing.
            if (Winner == null)
            {
                return;
            }

            Player[] winners = GetWinners(Winner);
            if (!winners.Any())
            {
                return;
            }

            // Awarded when every human winner finished with no deaths.
            if (winners.All(x => x.Deaths <= 0))
            {
                SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.ULTIMATE_MAGICAL_TRIUMPH, false);
            }

            if (Config.MatchType == MatchType.TeamDeathmatch)
            {
                Player winner = winners[0];
                // Awarded when exactly three bots at difficulty 100 or more were on teams other
                // than the first human winner's.
                if (players.Count(x => x.IsBot && x.BotDifficulty >= 100 && x.Team != winner.Team) == 3)
                {
                    SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.NAPPA, false);
                }
            }
        }

        protected void ProcessEndOfRoundAchievements(IScoreProvider roundWinner)
        {
            // Round achievements consider only human members of the round winner.
            if (roundWinner == null)
            {
                return;
            }

            Player[] winners = GetWinners(roundWinner);

            if (!winners.Any())
            {
                return;
            }

            // doppelgangers
            if (winners.Any(w => w.Entities.Count(x => x is PlayerController) >= 2))
            {
                // Awarded when any human winner has two or more PlayerController entities at once.
                SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.DOPPELGANGERS, false);
            }

            if (Config.MatchType != MatchType.Hexout && Config.MatchType != MatchType.TeamHexout)
            {
                // prime directive
                if (winners.All(w => w.Entities.All(x => x is PlayerController ? (x as PlayerController).CatchSpell.CatchCount == 0 : false)))
                {
                    // Outside Hexout modes, awarded when every winner entity is a PlayerController
                    // that caught nothing; any other entity type fails the check.
                    SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.PRIME_DIRECTIVE, false);
                }
            }

            // beam me up scotty
            for (int i = 0; i < winners.Length; i++)
            {
                // Winners whose primary entity is gone or inactive are skipped.
                GameEntity entity = winners[i].PrimaryEntity;
                if (entity == null || !entity.gameObject.activeInHierarchy)
                {
                    continue;
                }


                // Awarded once, for the first winner standing on a path node whose danger value is
                // above 0.85.
                Node node = Pathfinding.Instance.NodeGraph.GetNode(winners[i].PrimaryEntity.ColliderCenter);
                if (node != null && node.TileDangerValue > 0.85f)
                {
                    SingletonBehaviour<AchievementManager>.Instance.CompleteAchievement(AchievementID.BEAM_ME_UP_SCOTTY, false);
                    break;
                }
            }
        }

        private Player[] GetWinners(IScoreProvider scoreProvider)
        {
            // Bots are filtered out, so an all-bot provider yields an empty array.
            return scoreProvider.PlayerList.Where(x => !x.IsBot).ToArray();
        }

        protected Player GetLastDeadHumanPlayer()
        {
            // Picks the human with the latest LastDeathTime, or null when there are no humans.
            return players.OrderByDescending(x => x.LastDeathTime).FirstOrDefault(x => !x.IsBot);
        }

        public bool IsPlayerWinner(Player player)
        {
            var isWinner = false;
            // winner can be null on draw
            if (Winner != null)
            {
                // A draw leaves Winner null, so nobody is a winner.
                isWinner = Winner.PlayerList.ToArray().Contains(player);
            }
            return isWinner;
        }

        protected virtual bool ShouldSkipRoundEndScoreSequence()
        {
            // The round score sequence is skipped only for Eggnarok match types played inside a
            // medley.
            return Config.IsMedleyMode && MatchTypeExtensions.IsPartOfEggnarok(Config.MatchType);
        }
    }
}
