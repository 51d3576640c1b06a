/*
 * A fraction-display element that shows its filled image when switched on and hides it when
 * switched off.
 */
using Staple.UI;
using UnityEngine;

namespace WandWars
{
    public class WindBubble : UIFractionDisplayItem
    {
        public GameObject FilledImage;

        public override void TurnOn(bool value)
        {
            if (value)
            {
                FilledImage.SetActive(true);
            }
            else
            {
                FilledImage.SetActive(false);
            }
        }
    }
}
