/*
 * Hooks for start, game state changes, next-state transitions and scene changes, plus the
 * component's GameObject.
 */
using UnityEngine;

namespace WandWars
{
    public interface IGameComponent
    {
        GameObject gameObject { get; }

        void OnStart();

        void OnGameStateChanged(Staple.GameState state);

        void OnBeforeSceneChanged();

        void OnSceneChanged();

        void OnNextStateTransitionStarted(Staple.GameState state);
    }
}
