/*
 * Starts the tutorial once: the started flag drops repeat calls, and after StageLoadDelay seconds
 * the lobby is asked to create its next state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class TutorialCharacterSelection : CharacterSelection
    {
        bool started;
        public float StageLoadDelay = 0.5f;
        public void StartTutorial()
        {
            if (started)
            {
                return;
            }
            started = true;
            this.ExecuteAfter(StageLoadDelay, () =>
            {
                GameLobby.Instance.CreateNextState();
            });
        }
    }
}
