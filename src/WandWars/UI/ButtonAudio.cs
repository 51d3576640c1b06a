/*
 * Plays a clip on the object's AudioSource when the button is selected, submitted or moved on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace WandWars
{
    /// <summary>
    /// This component plays specific audio clips based on a selectable's selection state.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ButtonAudio : MonoBehaviour, ISubmitHandler, ISelectHandler
    {
        public AudioClip OnMoveSound;
        public AudioClip OnSubmitSound;
        public AudioClip OnSelectSound;

        private AudioSource audioSource;

        void Awake()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public void OnMove(AxisEventData eventData)
        {
            audioSource.PlayOneShot(OnMoveSound);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            audioSource.PlayOneShot(OnSubmitSound);
        }

        public void OnSelect(BaseEventData eventData)
        {
            // MenuButton.DisableNextEnterSound is a one-shot flag. It is cleared here, so only the
            // next selection on any ButtonAudio stays silent.
            if (MenuButton.DisableNextEnterSound)
            {
                MenuButton.DisableNextEnterSound = false;
                return;
            }

            audioSource.PlayOneShot(OnSelectSound);
        }
    }
}
