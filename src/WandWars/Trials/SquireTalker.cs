/*
 * Keeps the KnightAI on this object idle until a speech finishes. Awake sets WaitToStart before
 * any Start runs. Start grants 10 units of immunity and launches the talk. After TalkDelay, the
 * talk shows a random squire rant in a large, viewport-clamped bubble and waits for it to finish.
 * It then clears immunity and releases the AI.
 */
using System.Collections;
using Staple;
using UnityEngine;

namespace WandWars {
  public class SquireTalker : MonoBehaviour {
    public float TalkDelay = 1;

    private PlayerController playerController;
    private KnightAI knightAI;

    private void Awake() {
      this.knightAI = GetComponent<KnightAI>();

      this.playerController = GetComponent<PlayerController>();
      this.knightAI.WaitToStart = true;
    }

    private void Start() {
      this.playerController.ActivateImmunity(10);
      StartCoroutine(this.TalkAsync());
    }

    private IEnumerator TalkAsync() {
      yield return new WaitForSeconds(this.TalkDelay);

      this.playerController.SpeechBubble.ClampToViewport = true;
      this.playerController.SpeechBubble.SetLargeBubbleSize();
      yield return this.playerController.SpeechBubble.Speech.Say(RandomUtility.PickRandom(ArcadeDirector.ArcadeResources.SquireRants));
      // Immunity ends when the speech ends, even if the 10 units granted in Start have not run
      // out.
      this.playerController.SetImmunityTime(0.0f);
      this.knightAI.WaitToStart = false;
    }
  }
}
