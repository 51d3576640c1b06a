/*
 * Fades its CanvasGroup toward alpha 1 while Enabled and toward 0 otherwise, using unscaled time
 * so the fade runs at time scale zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class LoadingPrompt : MonoBehaviour
    {
        public float ShowSpeed = 6;
        public bool Enabled;
        public Text Text;

        private CanvasGroup canvasGroup;



        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Update()
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1 : 0, Time.unscaledDeltaTime*ShowSpeed);
        }
    }
}
