/*
 * Shows one slot of a fraction display as on or off by swapping the Image sprite between OnState
 * and OffState.
 */
using UnityEngine;
using UnityEngine.UI;
using Staple.UI;

namespace WandWars
{
    [RequireComponent(typeof(Image))]
    public class ScoreBubble : UIFractionDisplayItem
    {
        public Sprite OnState;
        public Sprite OffState;

        private Image image;
        private bool turnedOn;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        public override void TurnOn(bool value)
        {
            // A repeated state does nothing, so with turnedOn starting false, a first
            // TurnOn(false) keeps the authored sprite.
            if (value == turnedOn) return;

            turnedOn = value;
            if (value) image.sprite = OnState;
            else image.sprite = OffState;
        }
    }
}
