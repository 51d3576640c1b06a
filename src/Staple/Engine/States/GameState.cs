using System.Collections;

namespace Staple
{
    // One stage of the game (the lobby, a match ...), run by the GameStateMachine: its scene is loaded, Start is
    // called, Run is run as a coroutine until Quit is set, End is called and the machine goes on to NextState.
    public abstract class GameState
    {
        protected GameState(string sceneToLoad, bool loadAsync = false)
        {
            SceneToLoad = sceneToLoad;
            LoadAsync = loadAsync;
        }

        // The scene that the machine loads before Start; none when empty.
        public string SceneToLoad { get; private set; }

        // True to load the scene with SceneManager.LoadSceneAsync rather than LoadScene.
        internal bool LoadAsync { get; private set; }

        /// <summary>
        /// Read by the machine only after End, so a state may set or change it at any time while it
        /// runs.
        /// </summary>
        public GameState NextState { get; set; }

        // Covers the screen (In) once the machine has ended the previous state, while it loads this one, and
        // uncovers it (Out) once this state has started.
        public ITransition Transition { get; set; }

        /// <summary>
        /// Setting this is how a state ends itself; Run need not finish on its own.
        /// </summary>
        public bool Quit { get; set; }

        public abstract void Start();

        public abstract IEnumerator Run();

        public abstract void End();
    }
}
