/*
 * A base for game components that implements each IGameComponent hook as an empty virtual method,
 * so a subclass overrides only the hooks it needs.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public abstract class GameComponent : MonoBehaviour, IGameComponent
    {
        public virtual void OnStart()
        {
        }

        public virtual void OnGameStateChanged(GameState state)
        {
        }

        public virtual void OnBeforeSceneChanged()
        {
        }

        public virtual void OnSceneChanged()
        {
        }

        public virtual void OnNextStateTransitionStarted(GameState state)
        {
        }
    }
}
