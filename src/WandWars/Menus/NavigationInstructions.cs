/*
 * Instruction overlay that fades in, waits for the active device's Action1, presses its button,
 * then fades out and deactivates itself. Show restarts the sequence and returns the coroutine so
 * callers can wait on it. That coroutine ends after the 0.2 s pause, before the fade-out and
 * deactivation finish.
 */
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class NavigationInstructions : MonoBehaviour
    {
        public MenuButton ZButton;
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            canvasGroup = GetComponentInChildren<CanvasGroup>();
            // Starts fully transparent; Show fades it in.
            canvasGroup.alpha = 0f;
        }

        public Coroutine Show()
        {
            gameObject.SetActive(true);
            // Stops a sequence already running so two fades do not fight over alpha.
            StopAllCoroutines();
            return StartCoroutine(ShowAsync());
        }

        private IEnumerator ShowAsync()
        {
            yield return StartCoroutine(Auto.Float(0f, 1f, 0.5f, (val) =>
            {
                canvasGroup.alpha = val;
            }));
            
            ZButton.Highlight();
            
            while(true)
            {
                if(InControl.InputManager.ActiveDevice.Action1.WasPressed)
                {
                    ZButton.Select();
                    break;
                }
                yield return null;
            }

            yield return new WaitForSeconds(0.2f);

            // The fade lasts 0.4 s and the object is deactivated at 0.45 s, just after it
            // finishes.
            StartCoroutine(Auto.Float(canvasGroup.alpha, 0f, 0.4f, (val) =>
            {
                canvasGroup.alpha = val;
            }));

            this.ExecuteAfter(0.45f, () =>
            {
                gameObject.SetActive(false);
            });
        }
    }
}
