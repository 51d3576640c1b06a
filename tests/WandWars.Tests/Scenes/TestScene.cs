using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

// Each test ends as the program's process would end, so that the next one starts afresh.
[assembly: WandWars.Tests.ShutdownAfterTest]

namespace WandWars.Tests
{
    /// <summary>
    /// Used as an assembly attribute, it makes After run after every test in the assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ShutdownAfterTestAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(MethodInfo methodUnderTest)
        {
            TestScene.Shutdown();
        }
    }

    // The test scene helper: builds in code what Unity's scenes and prefabs hold, so that a job
    // test boots the game, starts the job as the program does and gives input as a player gives it. This part: the boot
    // with the splash scene's kept objects, the input helpers and the way to the lobby.
    public static partial class TestScene
    {
        /// <summary>
        /// NonPublic is needed so that End and Restart can reach private statics.
        /// </summary>
        private const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private static SplashScreen splash;
        private static string tempDataPath;

        /// <summary>The seed of the game's random draws at each boot, so that a run of a test draws as the last one did.</summary>
        private const int Seed = 1;

        /// <summary>
        /// These bodies come from other parts of this partial class. A call to one that has no body
        /// does nothing.
        /// </summary>
        static partial void BuildMatchHelpers(Game game);
        static partial void RegisterArenas();
        static partial void BuildPrefabs();

        /// <summary>A fresh start of the program: the splash scene's objects with the save files under dataPath (a new
        /// temporary folder when null), run until the saves are loaded and the game components have started.</summary>
        public static Game Boot(string dataPath = null)
        {
            // End gets the folder to keep, so a reboot onto the last boot's folder leaves its
            // saves in place.
            End(dataPath);
            // The seed is set before anything draws, so every boot draws the same numbers.
            UnityEngine.Random.InitState(Seed);
            if (dataPath == null)
                dataPath = tempDataPath = Path.Combine(Path.GetTempPath(), "WandWarsTest_" + Path.GetRandomFileName());
            Application.dataPath = dataPath;

            Game game = BuildSplashScene();
            // Whenever the lobby scene loads, its objects come from BuildLobby.
            SceneManager.SetContent(game.GameLobbySceneName, BuildLobby);
            RegisterArenas();
            FrameRunner.RunUntil(() => Game.IsSaveLoaded, 60);
            BuildPrefabs();
            // These frames let the game components run Start.
            FrameRunner.Run(3);
            return game;
        }

        /// <summary>The program's process ends: a test after this one starts afresh (called after each test).</summary>
        public static void Shutdown()
        {
            End(null);
        }

        /// <summary>Every object destroyed, the devices detached, and the statics that a new process starts afresh given
        /// their first values: handlers and components of the destroyed scenes (InputManager's events, Game, SceneLoader,
        /// Level, AudioManager), the players' input switch, the lobby's first run; the temporary save folder deleted unless kept.</summary>
        private static void End(string keptDataPath)
        {
            FrameRunner.Reset();
            // Every static event of InputManager is cleared, so handlers on destroyed objects are
            // not called in the next test.
            foreach (FieldInfo handlers in typeof(InputManager).GetFields(Statics).Where(field => typeof(Delegate).IsAssignableFrom(field.FieldType)))
                handlers.SetValue(null, null);
            // ToArray takes a copy, because DetachDevice changes Devices during the loop.
            foreach (InputDevice device in InputManager.Devices.ToArray())
                InputManager.DetachDevice(device);
            Restart(typeof(Game));
            Restart(typeof(SceneLoader));
            Restart(typeof(Level));
            Restart(typeof(AudioManager));
            Restart(typeof(MenuButton));
            Restart(typeof(PlayerInput));
            // This is the backing field of the auto-property MatchConfig. It gets a fresh config
            // with Medley, as a new process has.
            Restart(typeof(GameLobby), ("firstRun", true), ("<MatchConfig>k__BackingField", new MatchConfig { MatchType = MatchType.Medley }));
            Restart(typeof(MainMenuPanel), ("firstLoad", true));
            // The folder is deleted unless it is the one the next boot keeps. Shutdown passes
            // null, so there it is always deleted.
            if (tempDataPath != null && tempDataPath != keptDataPath && Directory.Exists(tempDataPath))
                Directory.Delete(tempDataPath, true);
        }

        /// <summary>The splash screen goes on to the lobby; runs until the lobby's main menu takes input (on a keyboard
        /// alone the player first confirms the navigation instructions, as asked).</summary>
        public static void ToLobby()
        {
            splash.LoadLobby();
            // The prompt counts as shown only when its group is fully opaque. When there is no
            // NavigationInstructions, the comparison is null >= 1f, which is false.
            Func<bool> prompted = () => Object.FindObjectOfType<NavigationInstructions>()?.GetComponent<CanvasGroup>().alpha >= 1f;
            // This stops at whichever comes first, the ready menu or the keyboard prompt.
            FrameRunner.RunUntil(() => IsReady<MainMenuPanel>() || prompted(), 600);
            if (prompted())
                PressKey(KeyCode.Return);
            FrameRunner.RunUntil(IsReady<MainMenuPanel>, 600);
        }

        /// <summary>Runs until a panel of the type is the lobby's current one and takes input; returns it (null if it never does).</summary>
        public static T WaitForPanel<T>(int maxFrames = 600) where T : Panel
        {
            // Returns null when the panel is not ready within maxFrames.
            return FrameRunner.RunUntil(IsReady<T>, maxFrames) ? (T)GameLobby.CurrentPanel : null;
        }

        private static bool IsReady<T>() where T : Panel
        {
            // Being shown is not enough: the panel counts as ready only once navigation events are
            // on.
            return Game.State is GameLobby && GameLobby.CurrentPanel is T panel && panel.gameObject.activeInHierarchy
                && EventSystem.current.sendNavigationEvents;
        }

        /// <summary>Runs (in coarse frames) until a menu or dialog takes a choice: navigation on and an option selected.</summary>
        public static void WaitForMenu()
        {
            // At 1/20 s, 600 frames cover 30 seconds of game time. The rate is restored before the
            // assert, so a failure does not leave coarse frames behind.
            FrameRunner.FrameTime = 1f / 20f;
            bool shown = FrameRunner.RunUntil(() => EventSystem.current.sendNavigationEvents && EventSystem.current.currentSelectedGameObject != null, 600);
            FrameRunner.FrameTime = 1f / 60f;
            Assert.True(shown);
        }

        /// <summary>A game pad plugged in.</summary>
        public static InputDevice AttachPad(string name = "Pad")
        {
            var pad = new InputDevice(name);
            InputManager.AttachDevice(pad);
            return pad;
        }

        /// <summary>Holds a control of the device for the frames, lets it go and runs one more frame.</summary>
        public static void Press(InputDevice device, InputControlType control, int frames = 1)
        {
            device.SetControlValue(control, 1f);
            FrameRunner.Run(frames);
            // The release happens in its own frame, so the game sees the press end.
            device.SetControlValue(control, 0f);
            FrameRunner.Run(1);
        }

        /// <summary>Holds a key for the frames, lets it go and runs one more frame.</summary>
        public static void PressKey(KeyCode key, int frames = 1)
        {
            Input.PressKey(key);
            FrameRunner.Run(frames);
            Input.ReleaseKey(key);
            FrameRunner.Run(1);
        }

        /// <summary>The type's statics as a new process has them: lists and dictionaries emptied, other fields their
        /// defaults, then the first values that their declarations give.</summary>
        private static void Restart(Type type, params (string field, object value)[] firstValues)
        {
            // Lists and dictionaries are emptied in place. Other fields, including value types,
            // are set to their defaults. Const and readonly fields are left alone.
            foreach (FieldInfo field in type.GetFields(Statics))
                if (field.GetValue(null) is IList list)
                    list.Clear();
                else if (field.GetValue(null) is IDictionary dictionary)
                    dictionary.Clear();
                else if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, null);
            // These fields get the non-default first values their declarations would give, looked
            // up by field name.
            foreach (var (field, value) in firstValues)
                type.GetField(field, Statics).SetValue(null, value);
        }

        /// <summary>The splash scene: the Game object with what it keeps across loads, and the splash screen.</summary>
        private static Game BuildSplashScene()
        {
            var root = new GameObject("Game");
            // The root is inactive while components are added, so their Awake runs only at
            // SetActive(true), after every field is wired.
            root.SetActive(false);
            Game game = root.AddComponent<Game>();

            var mixer = new AudioMixer();
            mixer.SetFloat("game_volume", 0f);
            mixer.SetFloat("music_volume", 0f);
            Func<string, AudioMixerGroup> group = name => new AudioMixerGroup { name = name, audioMixer = mixer };
            var audio = Node<AudioManager>("AudioManager", root);
            audio.DefaultMixerGroup = group("Master");
            audio.GameMixerGroup = group("Game");
            audio.MusicMixerGroup = group("Music");
            audio.VoiceMixerGroup = group("Voice");
            audio.UIMixerGroup = group("UI");
            // Both keys have tangent 1, so the curve is linear and its output equals its input,
            // e.g. 0.5 gives 0.5.
            audio.VolumeChangeCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            audio.MenuTrack = new AudioClip { name = "menu_track", length = 90f };
            audio.GameTracks = new[] { new AudioClip { name = "game_track_1", length = 120f }, new AudioClip { name = "game_track_2", length = 120f } };
            Node<AudioSourcePool>("AudioSourcePool", root);
            Node<AchievementManager>("AchievementManager", root);
            Node<GameTime>("GameTime", root);

            var effects = Node<EffectsPool>("EffectsPool", root);
            effects.DestructibleTileHitParticles = Node<ParticleSystem>("TileHit", effects);
            effects.DestructibleTileDebrisParticles = Node<ParticleSystem>("TileDebris", effects);
            effects.EdgeSplashPrefab = Effect<EdgeSplashEffect>("EdgeSplash");

            var spells = Node<SpellDirector>("SpellDirector", root);
            spells.UltimateBackground = Node("UltimateBackground", spells);
            spells.BackgroundScroller = Node<SpriteScroller>("Scroller", spells.UltimateBackground);
            Node<SpriteRenderer>("Background", spells.BackgroundScroller);
            spells.RadialBackground = Node("RadialBackground", spells);
            Node<SpriteRenderer>("Background", spells.RadialBackground);
            spells.SpellNameText = Ui<Text>("SpellName", Ui<Canvas>("Canvas", spells));

            var gameRenderer = Node<GameRenderer>("GameRenderer", root);
            gameRenderer.GameCamera = Node<Camera>("GameCamera", gameRenderer);
            Node("EventSystem", root, typeof(EventSystem), typeof(InControlInputModule));

            var transitions = Ui<Canvas>("Transitions", root);
            var diamond = Ui<DiamondTransition>("Diamond", transitions, typeof(AudioSource));
            diamond.Graphic = Ui<Image>("Graphic", diamond).transform;
            diamond.Mask = Ui<Image>("Mask", diamond).transform;
            diamond.TransitionSound = Art<AudioClip>("Audio/transition_diamond");
            var swipe = Ui<SwipeTransition>("Swipe", transitions, typeof(AudioSource));
            swipe.GetComponent<AudioSource>().clip = Art<AudioClip>("Audio/transition_swipe");
            Node<ParticleSystem>("Particles", swipe);
            Ui<MainTransition>("Fade", transitions, typeof(CanvasGroup));

            // All the built components wake together here.
            root.SetActive(true);
            BuildMatchHelpers(game);
            // The splash screen has no parent, so it is not a child of the Game object.
            splash = Node<SplashScreen>("SplashScreen", null, typeof(AudioSource));
            splash.GetComponent<AudioSource>().clip = Art<AudioClip>("Audio/splash");
            return game;
        }
    }
}
