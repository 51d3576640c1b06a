/*
 * Start stops any running loop and starts Run on the owner. Run ends the previous state and raises
 * NextStateTransitionStarted, then waits for the transition's In. It then sets CurrentState, waits
 * for the scene load, starts the state and raises StateChanged. Out plays without being waited on
 * while the state's own Run coroutine goes. Run then polls Quit each frame and moves to NextState.
 * A null next state stops the loop.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Staple
{
    // Runs the game's states one after another on its owner, which it keeps through scene loads.
    public class GameStateMachine
    {
        private readonly MonoBehaviour owner;
        private Coroutine machine;
        private Coroutine stateRoutine;
        private bool stateRunning;

        public GameStateMachine(MonoBehaviour owner)
        {
            this.owner = owner;
            UnityEngine.Object.DontDestroyOnLoad(owner.gameObject);
        }

        public GameState CurrentState { get; private set; }

        public event Action<GameState> StateChanged;

        // Raised with the next state when its transition starts, before its scene is loaded.
        public event Action<GameState> NextStateTransitionStarted;

        // Ends the running state, if any, and goes to the given one.
        public void Start(GameState state)
        {
            // stateRunning stays true when the old loop is stopped, so the new loop's first pass
            // still stops the old state's routine and calls End on it.
            if (machine != null)
                owner.StopCoroutine(machine);

            machine = owner.StartCoroutine(Run(state));
        }

        private IEnumerator Run(GameState state)
        {
            while (true)
            {
                if (stateRunning)
                {
                    stateRunning = false;
                    owner.StopCoroutine(stateRoutine);
                    CurrentState.End();
                }

                // CurrentState keeps the ended state here.
                if (state == null)
                    yield break;

                if (NextStateTransitionStarted != null)
                    NextStateTransitionStarted(state);

                if (state.Transition != null)
                    yield return owner.StartCoroutine(state.Transition.In());

                // Set after the transition covers the screen but before the scene loads.
                CurrentState = state;

                if (!string.IsNullOrEmpty(state.SceneToLoad))
                    yield return owner.StartCoroutine(SceneLoader.Load(state.SceneToLoad, state.LoadAsync));

                state.Start();
                stateRunning = true;

                if (StateChanged != null)
                    StateChanged(state);

                if (state.Transition != null)
                    owner.StartCoroutine(state.Transition.Out());

                stateRoutine = owner.StartCoroutine(state.Run());

                // Polled once a frame; the state ends itself by setting Quit.
                while (!state.Quit)
                    yield return null;

                state = state.NextState;
            }
        }
    }
}
