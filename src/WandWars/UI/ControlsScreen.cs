/*
 * Shows the controls overlay. It fades its CanvasGroup in over 0.4 s, waits another 0.4 s, waits
 * for any button on the active device, then fades out over 0.8 s and deactivates itself. Show
 * returns the coroutine so callers can wait until the screen is dismissed.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class ControlsScreen : MonoBehaviour
    {
        private CanvasGroup canvasGroup;

        private void Awake()
        {
            // A CanvasGroup is needed on this object, since both fades write its alpha.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public Coroutine Show()
        {
            gameObject.SetActive(true);

            return StartCoroutine(ShowRoutine());
        }

        IEnumerator ShowRoutine()
        {
            yield return StartCoroutine(Auto.Float(0f, 1f, 0.4f,
                val => canvasGroup.alpha = val));
            yield return new WaitForSeconds(0.4f);

            // Presses during the fade-in and the 0.4 s pause aren't checked.
            while (!InputManager.ActiveDevice.AnyButton)
            {
                yield return null;
            }

            yield return StartCoroutine(Auto.Float(1f, 0f, 0.8f, val => { canvasGroup.alpha = val; }));

            gameObject.SetActive(false);
        }
    }
}
