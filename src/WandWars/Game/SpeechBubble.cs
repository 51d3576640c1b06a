/*
 * Say, SayAndWait and SayAndWaitForButton all go through Speak. Speak cancels what the bubble was
 * doing, scales it open and runs SpeakAsync. Callers can yield on the returned Coroutine until the
 * speech ends, including the hide for Say and the button form. A part starting with "wait=" is
 * printed with no voice and no reading pause.
 */
using System.Collections;
using InControl;
using Staple;
using UnityEngine;

namespace WandWars
{
    // A character's speech bubble: it pops up, prints what is said (parts split by ';' one after another, the
    // speaker's voice along) with its TextPrinter, and goes after a while (Say), stays (SayAndWait) or waits for
    // the player's Action button (SayAndWaitForButton).
    public class SpeechBubble : MonoBehaviour
    {
        private const float ReadTime = 1.5f;
        private const float PopTime = 0.2f;

        public PlayerAction Action;
        public UIDeviceButton Button;

        private TextPrinter printer;

        public GameEntity Entity { get; set; }

        public float PrintInterval
        {
            get { return printer.PrintInterval; }
        }

        private void Awake()
        {
            printer = GetComponentInChildren<TextPrinter>();
            Button.gameObject.SetActive(false);
            // Starts at zero scale, so the bubble stays unseen until it speaks.
            transform.localScale = Vector3.zero;
        }

        public Coroutine Say(string text)
        {
            return Speak(text, false, true);
        }

        public Coroutine SayAndWait(string text)
        {
            return Speak(text, false, false);
        }

        public Coroutine SayAndWaitForButton(string text)
        {
            return Speak(text, true, true);
        }

        public Coroutine Hide()
        {
            Button.gameObject.SetActive(false);
            return StartCoroutine(Auto.ScaleTo(transform, Vector3.zero, PopTime, EaseType.BackIn));
        }

        private Coroutine Speak(string text, bool waitForButton, bool hide)
        {
            // Stops any earlier speech and running scale, so a new line replaces the old one.
            StopAllCoroutines();
            Button.gameObject.SetActive(false);
            StartCoroutine(Auto.ScaleTo(transform, Vector3.one, PopTime, EaseType.BackOut));
            return StartCoroutine(SpeakAsync(text.Split(';'), waitForButton, hide));
        }

        private IEnumerator SpeakAsync(string[] parts, bool waitForButton, bool hide)
        {
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                // Printing starts at once; the voice clips play alongside it.
                Coroutine printing = printer.Print(part);
                if (part.ToLower().StartsWith("wait="))
                {
                    yield return printing;
                    continue;
                }
                if (Entity != null && Entity.Avatar != null)
                {
                    EntityAudio audio = Entity.Avatar.Audio;
                    // One clip per CharactersPerClip characters. For 10 characters at 4 per clip,
                    // clips play at counts 10, 6 and 2, so 3 clips, each followed by a wait of 4
                    // print intervals.
                    for (int count = part.Length; count > 0; count -= audio.CharactersPerClip)
                    {
                        audio.PlayRandomVoiceClip();
                        yield return new WaitForSeconds(PrintInterval * audio.CharactersPerClip);
                    }
                }
                // Waits for printing to finish in case the voice ran shorter.
                yield return printing;

                // With no Action set, the part falls through to the reading pause.
                if (waitForButton && Action != null)
                {
                    Button.SetInputDevice(InputManager.ActiveDevice);
                    Button.gameObject.SetActive(true);
                    // At least one frame passes before the press is checked.
                    do
                    {
                        yield return null;
                    }
                    while (!Action.WasPressed);
                    Button.gameObject.SetActive(false);
                }
                else if (hide || i < parts.Length - 1)
                {
                    // When not hiding, the pause comes only between parts, so SayAndWait leaves
                    // the last part up with no wait.
                    yield return new WaitForSeconds(ReadTime);
                }
            }

            if (hide)
            {
                yield return Hide();
            }
        }
    }
}
