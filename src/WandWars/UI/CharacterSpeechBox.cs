/*
 * Slides a speech box with a portrait between its placed position and a hidden position below it,
 * and prints text through its TextPrinter. Awake records the placed position and moves the box out
 * of sight, so it starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class CharacterSpeechBox : MonoBehaviour
    {
        public TextPrinter TextPrinter;
        public Image Portrait;

        [Header("Animations")]
        public float ShowAnimationDuration = 0.5f;
        public EaseType ShowEaseType = EaseType.BackOut;
        public float HideAnimationDuration = 0.5f;
        public EaseType HideEaseType = EaseType.BackIn;

        private Vector3 visiblePos;
        private Vector3 hiddenPos;

        private void Awake()
        {
            visiblePos = transform.localPosition;

            var height = LayoutUtility.GetMinHeight(transform as RectTransform);
            // The hidden position is 1.2 times the minimum layout height lower, so a box 100 high
            // moves down 120.
            hiddenPos = transform.localPosition - new Vector3(0f, height * 1.2f);

            transform.localPosition = hiddenPos;
        }

        public Coroutine Show()
        {
            // Stopping first lets Show and Hide interrupt each other mid-slide. It also stops any
            // other coroutine on this object.
            StopAllCoroutines();
            return StartCoroutine(Auto.MoveTo(transform, visiblePos, ShowAnimationDuration, ShowEaseType));
        }

        public Coroutine Hide()
        {
            StopAllCoroutines();
            return StartCoroutine(Auto.MoveTo(transform, hiddenPos, HideAnimationDuration, HideEaseType));
        }

        public Coroutine Print(string message)
        {
            return TextPrinter.Print(message);
        }
    }
}
