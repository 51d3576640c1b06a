/*
 * Logo effects for the menu, triggered from outside. Flash blinks a flash colour on each listed
 * graphic and shakes the camera, and the two sound methods play their clips through this object's
 * AudioSource.
 */
namespace WandWars
{
    using Staple;
    using Staple.Effects;
    using UnityEngine;
    using UnityEngine.UI;

    public class MenuLogoBehaviour : MonoBehaviour
    {
        public float BlinkTime = 0.1f;
        public int BlinkCycles = 2;
        public Color Start = new Color(1, 1, 1, 0);
        public Color End = Color.white;
        public Graphic[] GraphicsToFlash;

        [Header("Shake")]
        public float ShakeAmount = 0.6f;
        public float ShakeTime = 0.4f;

        [Header("Audio")]
        public AudioClip LogoSound;
        public AudioClip WandsSound;
   
        void Awake()
        {
            // Gives each graphic its own copy of its material, so blinking _FlashColor leaves the
            // shared asset and its other users alone.
            foreach (Graphic graphic in GraphicsToFlash)
            {
                graphic.material = new Material(graphic.material);
            }           
        }

        public void Flash()
        {
            if (GraphicsToFlash.Length > 0)
            {
                foreach (Graphic graphic in GraphicsToFlash)
                {
                    // The last argument is the total blink time: 2 cycles of 0.1 s on and 0.1 s
                    // off give 0.4 s.
                    RendererRoutines.BlinkColor(graphic, "_FlashColor", BlinkTime, Start, End, BlinkCycles * BlinkTime * 2);
                }
            }

            CameraController.Camera.Shake(ShakeAmount, ShakeTime);
        }

        public void PlayLogoSound()
        {
            GetComponent<AudioSource>().PlayOneShot(LogoSound);
        }

        public void PlayWandsSound()
        {
            GetComponent<AudioSource>().PlayOneShot(WandsSound);
        }
    }
}
