/*
 * Trial stage used as an introduction before the Endless Trials. It spawns a referee character
 * that cannot be collided with and talks through a series of lines, each waiting for the first
 * player's Y action. It has no waves, never reports being in progress, and lists a single stage.
 */
using Staple;

using System.Collections;

using UnityEngine;

namespace WandWars
{
    public class TrialTutorial : TrialBase
    {
        PlayerController tutor;
        CharacterSpeechBubble speechBox;

        public override void Start()
        {
            // Spawned at (7, -3), facing left, with both its own collider and its avatar's
            // collider disabled so players cannot bump into it or hit it.
            GameObject tutorObject = Scene.InstantiateInScene(Game.GlobalResources.GetReferee().Prefab, new Vector3(7F, -3F, 0)) as GameObject;
            tutor = tutorObject.GetComponent<PlayerController>();
            tutor.SetStartingDirection(Vector2.left);
            tutor.GetComponent<Collider2D>().enabled = false;
            tutor.Avatar.Collider.enabled = false;

            speechBox = tutor.SpeechBubble;
            // Scales the bubble down to 0.05 of its size.
            speechBox.transform.localScale = Vector3.one * 0.05F;

            speechBox.Speech.Button.ControlType = InControl.InputControlType.Action4;
            // Only player 0's Y action advances the dialogue; the button icon shown is Action4.
            speechBox.Speech.Action = Match.Players[0].Actions.Y;

            Scene.InstantiateInScene(resources.HighScoreDisplay);
        }

        IEnumerator Talking()
        {
            // Each line is yielded, so the next one waits for the button press.
            yield return speechBox.Speech.SayAndWaitForButton("Welcome to the Endless Trials!");
            yield return speechBox.Speech.SayAndWaitForButton("If you're familiar with the basics, go ahead and enter the portal...");
            yield return speechBox.Speech.SayAndWaitForButton("You're still here... you must be curious about the trials!");

            yield return speechBox.Speech.SayAndWaitForButton("That's understandable...");
            yield return speechBox.Speech.SayAndWaitForButton("The portal will transport you from challenge to challenge.");
            yield return speechBox.Speech.SayAndWaitForButton("Each trial will be more difficult than the last...");
            yield return speechBox.Speech.SayAndWaitForButton("Even so, you must grow stronger as you collect magical cards.");
            yield return speechBox.Speech.SayAndWaitForButton("You will pick a new perk card after every trial you complete.; Most cards stay in your deck, but some are single use.");
            yield return speechBox.Speech.SayAndWaitForButton("You will also find spell cards which will greatly aid you in the challenges!");
            yield return speechBox.Speech.SayAndWaitForButton("But... you can only hold one such spell card at a time!");

            yield return speechBox.Speech.SayAndWaitForButton("Hmmm, what else?...");
            yield return speechBox.Speech.SayAndWaitForButton("Ah!... Beware of the mad knights!");
            yield return speechBox.Speech.SayAndWaitForButton("Their magic is... QUITE unpredictable!");
            yield return speechBox.Speech.SayAndWaitForButton("Defeating them will occassionaly reward you with strange and unique perk cards...");

            // The last line is not yielded, so the coroutine ends as soon as the line starts.
            speechBox.Speech.SayAndWait("Go on... enter the portal and see how far you can get!");
        }

        public override void OnTeleportedOut() { }
        public override void OnFailure() { }

        /// <summary>
        /// Always returns false, so the trial never counts as running.
        /// </summary>
        public override bool IsTrialInProgress()
        {
            return false;
        }

        public override void Tick() { }

        public IEnumerator SpawnWave(Wave wave)
        {
            yield break;
        }

        public override IEnumerator AfterPlayersSpawned()
        {
            // The dialogue runs as a coroutine on Match, not on this object.
            Match.StartCoroutine(Talking());
            yield break;
        }

        public override IEnumerator Prepare()
        {
            yield break;
        }

        /// <summary>
        /// The only stage is "Pretrialgrounds".
        /// </summary>
        public override string[] GetStages()
        {
            return new string[] { "Pretrialgrounds" };
        }
    }
}
