/*
 * A loadout button that toggles Loadout.SpellCinematicDisabled instead of adding an item, and
 * swaps its icon sprite and display name to match. Show and Hide scale the Icon rather than
 * DisplayItem.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class LoadoutItemCinematicMode : LoadoutItem
    {
        public Image Icon;
        public AudioClip PressSound;
        public Sprite OnSprite;
        public Sprite OffSprite;

        public override void OnSubmit(BaseEventData eventData)
        {
            RunScaleEffect();

            Loadout.SpellCinematicDisabled = !Loadout.SpellCinematicDisabled;

            UpdateAppearance();

            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(PressSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup);
            // The text field is rewritten because UpdateAppearance just changed DisplayName while
            // this button is selected.
            DisplayNameTextField.text = DisplayName;
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
        }

        public override Coroutine Show()
        {
            StopAllCoroutines();
            Icon.transform.localScale = Vector3.zero;
            UpdateAppearance();
            return StartCoroutine(Auto.ScaleTo(Icon.transform, Vector3.one, ScaleInDuration,
                ScaleInEaseType));
        }

        public override void Hide()
        {
            StopAllCoroutines();
            Icon.transform.localScale = Vector3.zero;
            SelectedImage.gameObject.SetActive(false);
        }

        private void UpdateAppearance()
        {
            // Appearance is read from the loadout, so Show reflects a value set elsewhere.
            DisplayName = Loadout.SpellCinematicDisabled ? "Powerup cinematics OFF" : "Powerup cinematics ON";
            Icon.sprite = Loadout.SpellCinematicDisabled ? OffSprite : OnSprite;
            Icon.SetNativeSize();
        }
    }
}
