/*
 * Starts up the game and relays its lifecycle events. Awake starts StartGame. That coroutine
 * creates the static GameStateMachine, subscribes to its state events and to SceneLoader's scene
 * events, and loads the shared resource assets. It then waits for the save loader to finish,
 * attaches a keyboard device, applies settings and finally starts every registered game component.
 * Each handler forwards its event to every entry of the static IGameComponents list, so components
 * hear nothing until StartGame has added them. The static members give other code one place to
 * reach settings, progress, the leaderboard and the current state.
 */
namespace WandWars
{
    using InControl;
    using Staple;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class Game : SingletonBehaviour<Game>
    {
        public GameComponent[] GameComponents;
        public const int MajorBuild = 1;
        public const int MinorBuild = 3;
        public const int Revision = 0;

        public static GlobalResources GlobalResources;
        public static SpellstormResources SpellstormResources;
        public static KeyboardSettings KeyboardSettings;
        public static GameSettings Settings;
        public static GameProgress Progress;
        public static GameUISettings UISettings;
        public static GameScoreSave ScoreSave;
        public static ILeaderboard Leaderboard;
        public static LeaderboardType LeaderboardType;
        public static ISaveLoader SaveLoader;

        public string GameLobbySceneName = "GameLobby";

        public AnnouncerController Announcer;
        public Canvas HudCanvas;
        public Dialog PauseDialog;
        public ScoreScreen ScoreScreen;
        public SkipInstructions SkipInstructions;

        /// <summary>
        /// Static, so it outlives this instance. Each StartGame run adds the inspector's
        /// GameComponents to it.
        /// </summary>
        public static List<IGameComponent> IGameComponents = new List<IGameComponent>();

        public static bool LeaderboardAvailable { get { return Leaderboard != null && Leaderboard.IsReady; } }
        public static GameStateMachine GameStateMachine { get; private set; }
        /// <summary>
        /// Reads through GameStateMachine, which exists once Awake has run StartGame up to its
        /// first yield.
        /// </summary>
        public static GameState State { get { return GameStateMachine.CurrentState; } }
        /// <summary>
        /// Null whenever the current state is not a match.
        /// </summary>
        public static MatchBase Match { get { return State as MatchBase; } }
        public static bool IsSaveLoaded { get { return SaveLoader == null ? false : SaveLoader.IsLoaded; } }

        public static bool TestChristmas { get; set;}

        /// <summary>
        /// StartCoroutine runs StartGame synchronously up to its first yield. The state machine,
        /// the event hooks and the loaded resources are therefore in place when Awake returns.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            StartCoroutine(StartGame());
        }

        void OnDestroy()
        {
            UISettings.Save();
        }

        IEnumerator StartGame()
        {
            GameStateMachine = new GameStateMachine(this);
            GameStateMachine.StateChanged += OnGameStateChanged;
            GameStateMachine.NextStateTransitionStarted += OnNextStateTransitionStarted;

            SceneLoader.BeforeSceneChanged += OnBeforeSceneChanged;
            SceneLoader.SceneChanged += OnSceneChanged;

            InitializePlatformSpecificManagers();

            GlobalResources = Resources.Load<GlobalResources>("global_resources");
            SpellstormResources = Resources.Load<SpellstormResources>("spellstorm_resources");
            ArcadeDirector.ArcadeResources = Resources.Load<ArcadeResources>("arcade_resources");

            SaveLoader = CreateSaveLoader();
            // Waits for the whole load to finish before anything that reads settings or save data
            // runs.
            yield return StartCoroutine(SaveLoader.Load());
            InputManager.AttachDevice(new KeyboardDevice());

            InitializeLeaderboards();
            // Reads Settings, so it has to come after the load.
            ApplyGameSettings();

            // One more frame passes before any component gets OnStart.
            yield return null;

            IGameComponents.AddRange(GameComponents);
            foreach (IGameComponent component in IGameComponents)
                component.OnStart();
        }

        private void ApplyGameSettings()
        {
            // Never below 60: a MaxFPS of 30 gives 60, and 144 gives 144.
            Application.targetFrameRate = Mathf.Max(60, Settings.MaxFPS);
            Cursor.visible = false;
        }

        void OnGameStateChanged(Staple.GameState state)
        {
            foreach (IGameComponent component in IGameComponents)
                component.OnGameStateChanged(state);
        }

        void OnBeforeSceneChanged()
        {
            foreach (IGameComponent component in IGameComponents)
                component.OnBeforeSceneChanged();
        }

        void OnSceneChanged()
        {
            foreach (IGameComponent component in IGameComponents)
                component.OnSceneChanged();
        }

        /// <summary>
        /// A match gets its HUD and dialog helpers before the components are told about the
        /// transition.
        /// </summary>
        void OnNextStateTransitionStarted(GameState nextState)
        {
            if (nextState is MatchBase match)
                match.SetHelpers(Announcer, HudCanvas, PauseDialog, ScoreScreen, SkipInstructions);
            foreach (IGameComponent component in IGameComponents)
                component.OnNextStateTransitionStarted(nextState);
        }

        /// <summary>
        /// Maps the mouse into the main camera's world space when the game camera draws into only
        /// part of the screen.
        /// </summary>
        public Vector3 MousePosition
        {
            get
            {
                var mousePosition = Input.mousePosition;
                // Removes the viewport offset in pixels. For example, rect.x of 0.1 on a screen
                // 1920 wide subtracts 192.
                mousePosition.x -= (int)(GameRenderer.Instance.GameCamera.rect.x * Screen.width);
                mousePosition.y -= (int)(GameRenderer.Instance.GameCamera.rect.y * Screen.height);
                mousePosition = GameRenderer.Instance.GameCamera.ScreenToWorldPoint(mousePosition);
                // Moves the point from the game camera's world frame to the main camera's by
                // swapping one camera's position for the other's.
                mousePosition = mousePosition - GameRenderer.Instance.GameCamera.transform.position + Camera.main.transform.position;
                return mousePosition;
            }
        }

        /// <summary>
        /// True when TestChristmas is set. Otherwise true when today falls inside a fixed December
        /// window of the current year; DateTime.Today has no time part, so both end days count.
        /// </summary>
        public bool IsChristmas()
        {
            if (TestChristmas == true)
            {
                return true;
            }
            DateTime now = DateTime.Today;
            DateTime start = new DateTime(now.Year, 12, 14);
            DateTime end = new DateTime(now.Year, 12, 30);
            return (now >= start && now <= end);
        }

        ISaveLoader CreateSaveLoader()
        {
            return new PCSaveLoader();
        }

        void InitializePlatformSpecificManagers()
        {
        }

        void InitializeLeaderboards()
        {
            // Leaves leaderboards off, so LeaderboardAvailable reports false.
            Leaderboard = null;
        }

        /// <summary>
        /// Stores the type and returns true whenever no leaderboard exists or the type differs, and
        /// re-initialises an existing leaderboard. Returns false only for an unchanged type on an
        /// existing leaderboard.
        /// </summary>
        public static bool SetLeaderboardType(LeaderboardType leaderboardType)
        {
            if (Leaderboard == null || leaderboardType != LeaderboardType)
            {
                LeaderboardType = leaderboardType;
                if (Leaderboard != null)
                    Leaderboard.Init();
                return true;
            }
            return false;
        }
    }
}
