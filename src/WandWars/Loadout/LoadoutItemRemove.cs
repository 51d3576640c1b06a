/*
 * A loadout button that undoes the latest addition. It takes the last Loadout.Items entry and
 * removes that powerup from the inventory by name and from the loadout, or plays the failure sound
 * when the list is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Staple;

namespace WandWars
{
    public class LoadoutItemRemove : LoadoutItem
    {
        public Transform Icon;
        public AudioClip RemoveSound;

        public override void OnSubmit(BaseEventData eventData)
        {
            RunScaleEffect();

            if (Loadout.Items.Count > 0)
            {
                var lastItem = Loadout.Items[Loadout.Items.Count - 1];
                PlayerController.Inventory.RemovePowerupByName(lastItem);
                // List.Remove drops the first equal string, which, with duplicate names, is an
                // equal entry rather than the last slot.
                Loadout.Items.Remove(lastItem);
                SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(RemoveSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup);
            }
            else
            {
                SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(FailureSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup);
            }
        }

        public override Coroutine Show()
        {
            StopAllCoroutines();
            Icon.localScale = Vector3.zero;
            return StartCoroutine(Auto.ScaleTo(Icon.transform, Vector3.one,
                ScaleInDuration, ScaleInEaseType));
        }

        public override void Hide()
        {
            StopAllCoroutines();
            Icon.localScale = Vector3.zero;
            SelectedImage.gameObject.SetActive(false);
        }
    }
}
