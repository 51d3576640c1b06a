/*
 * Displays a single leaderboard row whose visible content lives under `Container`. Showing the row
 * picks its background, hiding it just deactivates the container.
 */
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class LeaderboardBrowserEntry : MonoBehaviour
    {
        public GameObject Container;
        public Image Background;
        public Image Portrait;
        public Image SecondPortrait;
        public Text Rank;
        public Text Name;
        public Text Score;
        public Text TrialNumber;
        public Sprite[] BackgroundSprites;
        public Sprite HighlightedSprite;

        public bool IsHighlighted;

        /// <summary>
        /// When showing, it uses the highlighted sprite if `IsHighlighted` is set, otherwise a
        /// random sprite from `BackgroundSprites`. It then resizes the image to that sprite's
        /// native size. The flag is read only at this moment, so it must be set before the call.
        /// </summary>
        public void Enable(bool value)
        {
            if (value)
            {
                if (IsHighlighted)
                {
                    Background.sprite = HighlightedSprite;
                }
                else
                {
                    Background.sprite = RandomUtility.PickRandom(BackgroundSprites);
                }
                Background.SetNativeSize();
            }

            Container.SetActive(value);
        }
    }
}
