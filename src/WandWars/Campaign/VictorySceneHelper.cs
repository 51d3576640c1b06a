/*
 * Holds the victory scene's inspector references for VictoryScene to fill in. It also offers two
 * effect methods that play the medal clip and flash and shake the camera with the configured
 * times.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class VictorySceneHelper : MonoBehaviour
    {
        public float ShakeAmount;
        public float ShakeTime;
        public float FlashTime;

        public AudioClip MedalSound;

        public UIDeviceButton DeviceButton;
        public MenuButton EndButton;

        public Sprite NormalMedalSprite;
        public Sprite LegendaryMedalSprite;

        public Image MedalImage;
        public Image Portrait;

        public ParticleSystem BackgroundParticles;
        public Text VictoryText;
        public GameObject ChallengerSmiley;

        private AudioSource audioSource;

        void Awake()
        {
            // An AudioSource is needed on the same object for PlayMedalSound to work.
            audioSource = GetComponent<AudioSource>();
        }

        public void PlayMedalSound()
        {
            audioSource.PlayOneShot(MedalSound);
        }

        public void ShakeCamera()
        {
            CameraController.Camera.Flash(FlashTime);
            CameraController.Camera.Shake(ShakeAmount, ShakeTime, null, true);
        }
    }
}
