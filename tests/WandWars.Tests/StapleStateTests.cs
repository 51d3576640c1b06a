/*
 * Runs GameStateMachine through state changes and logs into one shared list. The list holds each
 * state's start, run and end, the machine's transition and change events, and SceneLoader's before
 * and after scene events. Scene loads are met by a builder that makes the next scene's root once
 * the old scene is cleared. A fade transition shows in the log as covering a load when it is fully
 * on. Each test compares the whole log with the order a change must keep: end, transition, load
 * behind the cover, start, change event, run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class StapleStateTests
    {
        /// <summary>
        /// A state that records its calls under its name. With QuitInStart set, it clears its own
        /// transition and quits from inside Start.
        /// </summary>
        private class LoggedState : GameState
        {
            private readonly string name;
            private readonly List<string> log;

            public bool QuitInStart;

            public LoggedState(string name, string sceneToLoad, bool loadAsync, List<string> log)
                : base(sceneToLoad, loadAsync)
            {
                this.name = name;
                this.log = log;
            }

            public override void Start()
            {
                log.Add("start " + name);
                if (QuitInStart)
                {
                    Transition = null;
                    Quit = true;
                }
            }

            /// <summary>
            /// Never finishes on its own, so a state ends only by quitting or by another Start of
            /// the machine.
            /// </summary>
            public override IEnumerator Run()
            {
                log.Add("run " + name);
                while (true)
                    yield return null;
            }

            public override void End()
            {
                log.Add("end " + name);
            }

            public override string ToString()
            {
                return name;
            }
        }

        // Kept through loads: when a load has cleared the scene, it makes the next scene's root, as a scene file
        // would hold it, before the loader looks for it.
        private class SceneBuilder : MonoBehaviour
        {
            public List<string> Log;
            public Queue<string> Scenes = new Queue<string>();
            /// <summary>
            /// The builder's sign of a load: the marker is not kept through loads, so it is gone
            /// once a load clears the scene.
            /// </summary>
            private GameObject marker;

            private void Awake()
            {
                marker = new GameObject("scene object");
            }

            private void Update()
            {
                if (marker != null)
                    return;
                marker = new GameObject("scene object");
                // Each load needs one name: Dequeue throws on an empty queue, so a test's scene
                // list must match its loads.
                string scene = Scenes.Dequeue();
                Log.Add("loaded " + scene);
                new GameObject(scene).AddComponent<Staple.Scene>();
            }
        }

        private readonly List<string> log = new List<string>();
        private CanvasGroup fade;

        // Builds the game's persistent objects (the fade transition, the machine's owner and the scene builder, which
        // makes the given scenes' roots in turn); runs the test, then unhooks the static events.
        private void WithMachine(string[] scenes, Action<GameStateMachine, ITransition> test)
        {
            FrameRunner.Reset();
            var transitionObject = new GameObject("fade");
            // Built inactive so that the fade time is set before MainTransition wakes.
            transitionObject.SetActive(false);
            fade = transitionObject.AddComponent<CanvasGroup>();
            transitionObject.AddComponent<MainTransition>().FadeTime = 0.2f;
            transitionObject.SetActive(true);
            UnityEngine.Object.DontDestroyOnLoad(transitionObject);

            var builder = new GameObject("scene builder").AddComponent<SceneBuilder>();
            builder.Log = log;
            builder.Scenes = new Queue<string>(scenes);
            UnityEngine.Object.DontDestroyOnLoad(builder);
            // Adds covered only when the fade object is on and fully opaque, which shows whether a
            // load happened behind the transition.
            Action before = () => log.Add("before scene" + (fade.gameObject.activeSelf && fade.alpha == 1f ? ", covered" : ""));
            Action changed = () => log.Add("scene " + SceneLoader.CurrentScene.name);
            SceneLoader.BeforeSceneChanged += before;
            SceneLoader.SceneChanged += changed;
            try
            {
                var machine = new GameStateMachine(new GameObject("game").AddComponent<RoutineHelper>());
                machine.NextStateTransitionStarted += state => log.Add("transition " + state);
                machine.StateChanged += state => log.Add("changed " + state);
                test(machine, Transitions.GetTransitionOfType(TransitionType.Fade));
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                // The events are static, so they are unhooked even when the test fails; left in
                // place, later scene changes would log into this list.
                SceneLoader.BeforeSceneChanged -= before;
                SceneLoader.SceneChanged -= changed;
                FrameRunner.Reset();
            }
        }

        [Fact]
        public void QuittingStateIsEndedAndTheNextComesInBehindItsTransitionWithItsScene()
        {
            WithMachine(new[] { "GameLobby", "Arena" }, (machine, fadeTransition) =>
            {
                var lobby = new LoggedState("lobby", "GameLobby", true, log);
                var match = new LoggedState("match", "Arena", false, log);
                lobby.NextState = match;
                match.Transition = fadeTransition;

                machine.Start(lobby);
                // The lobby has no transition, so its first load is logged without cover.
                Assert.True(FrameRunner.RunUntil(() => log.Contains("run lobby"), 10));
                Assert.Same(lobby, machine.CurrentState);
                var lobbyObject = new GameObject("menu");
                GameObject game = GameObject.FindObjectOfType<RoutineHelper>().gameObject;

                // Quitting hands over to NextState, and the match's fade must cover its load.
                lobby.Quit = true;
                Assert.True(FrameRunner.RunUntil(() => log.Contains("run match"), 120));

                Assert.Equal(new[]
                {
                    "transition lobby", "before scene", "loaded GameLobby", "scene GameLobby", "start lobby", "changed lobby", "run lobby",
                    "end lobby", "transition match", "before scene, covered", "loaded Arena", "scene Arena", "start match", "changed match", "run match",
                }, log);
                Assert.Same(match, machine.CurrentState);
                Assert.Equal("Arena", Staple.Scene.CurrentScene.name);
                // The scene load destroys the lobby's menu object, while the machine's own object
                // is still there.
                Assert.True(lobbyObject == null);
                Assert.True(game != null);

                // Once the new state runs, the fade lifts: its object turns off with alpha back at
                // 0.
                Assert.True(FrameRunner.RunUntil(() => !fade.gameObject.activeSelf, 60));
                Assert.Equal(0f, fade.alpha);
            });
        }

        [Fact]
        public void StateWithoutSceneThatQuitsInStartPassesOnAndStartEndsTheRunningState()
        {
            WithMachine(new[] { "EggArena_A", "GameLobby" }, (machine, fadeTransition) =>
            {
                // With no scene name, no load comes between the medley's start and end in the log.
                var medley = new LoggedState("medley", string.Empty, true, log) { QuitInStart = true };
                var round = new LoggedState("round", "EggArena_A", true, log);
                medley.Transition = fadeTransition;
                medley.NextState = round;

                machine.Start(medley);
                Assert.True(FrameRunner.RunUntil(() => log.Contains("run round"), 120));
                Assert.Equal(new[]
                {
                    "transition medley", "start medley", "changed medley", "run medley", "end medley",
                    "transition round", "before scene, covered", "loaded EggArena_A", "scene EggArena_A", "start round", "changed round", "run round",
                }, log);
                FrameRunner.Run(30);
                // Nothing has taken the cover down: thirty frames after the round runs, the fade
                // object is still on.
                Assert.True(fade.gameObject.activeSelf);

                log.Clear();
                var lobby = new LoggedState("lobby", "GameLobby", true, log);
                machine.Start(lobby);
                Assert.True(FrameRunner.RunUntil(() => log.Contains("run lobby"), 10));
                // Starting a new state while one runs ends the running one first.
                Assert.Equal("end round", log[0]);
                Assert.Same(lobby, machine.CurrentState);
            });
        }
    }
}
