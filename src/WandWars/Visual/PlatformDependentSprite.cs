using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class PlatformDependentSprite : MonoBehaviour
    {
        public Sprite PlaystationSprite;
        public Sprite XBoxSprite;

        private void Awake()
        {
#if PLAYSTATION
            SetSprite(PlaystationSprite);
#elif XBOX
            SetSprite(XBoxSprite);
#endif
        }

        private void SetSprite(Sprite sprite)
        {
            var renderer = GetComponent<SpriteRenderer>();

            if (renderer != null)
            {
                renderer.sprite = sprite;
            }
            else
            {
                var img = GetComponent<Image>();
                if (img != null)
                {
                    img.sprite = sprite;
                }
            }
        }
    }
}
