/*
 * A selectable loadout button. When submitted, it spawns a copy of its powerup prefab into the
 * player's inventory and records ItemName in the Loadout. Prepare must run first: it stores the
 * prefab and builds a hidden display copy under the container, which Show scales in and Hide
 * hides. Selecting toggles a highlight image whose alpha pulses in Update and writes DisplayName
 * to the shared text field. Highlight, Unhighlight and Select drive the same handlers without
 * EventSystem events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class LoadoutItem : MonoBehaviour, ISubmitHandler, ISelectHandler, IDeselectHandler
    {
        public string DisplayName;
        public string ItemName;

        public Image SelectedImage;
        public AudioClip FailureSound;
        public AudioClip EnterSound;

        public float ScaleInDuration = 0.2f;
        public EaseType ScaleInEaseType = EaseType.BackOut;
        public float SelectionBlink = 0.7f;
        public Vector3 ButtonPressScale = new Vector3(.8f, .75f, 1);
        public float ButtonPressScaleDuration = 0.3f;
        public EaseType ButtonPressEaseType = EaseType.QuadOut;

        private PowerupItem itemPrefab;
        /// <summary>
        /// Spare copy kept when the inventory refuses it, so repeated failed submits reuse one
        /// instance.
        /// </summary>
        private PowerupItem itemToGive;

        public PlayerController PlayerController { get; set; }
        public Loadout Loadout { get; set; }
        public PowerupItem DisplayItem { get; private set; }
        public Transform ItemContainer { get; private set; }
        public Text DisplayNameTextField { get; set; }

        private void Awake()
        {
            SelectedImage.gameObject.SetActive(false);
        }

        public void Prepare(string name, PowerupItem prefab, Transform itemContainer)
        {
            ItemName = name;
            ItemContainer = itemContainer;
            itemPrefab = prefab;

            DisplayItem = CreateItem();
            DisplayItem.transform.SetParent(ItemContainer, false);
            DisplayItem.transform.position = transform.position;
            // Both start effects are turned off on the display copy; Show runs its own scale-in
            // from zero.
            DisplayItem.DisableOnEnableBlink = true;
            DisplayItem.DisableOnStartGrowth = true;
            DisplayItem.gameObject.SetActive(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            SelectedImage.transform.localScale = Vector3.zero;
            SelectedImage.gameObject.SetActive(false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(EnterSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup, 0.5f);

            SelectedImage.transform.localScale = Vector3.one;
            SelectedImage.gameObject.SetActive(true);
            DisplayNameTextField.text = DisplayName;
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            RunScaleEffect();

            if (itemToGive == null)
            {
                itemToGive = CreateItem();
                itemToGive.gameObject.SetActive(false);
            }

            // If item won't exceed limit then add it
            if (PlayerController.Inventory.ItemCount == 6)
            {
                PlayerController.SpeechBubble.transform.localScale = Vector3.one * 0.05f;
                PlayerController.SpeechBubble.Speech.Say(6 + " gems is the limit!");
            }

            // On success the spare is handed over and cleared, so the next submit builds a fresh
            // copy.
            if (PlayerController.Inventory.CanPickupItem(itemToGive))
            {
                itemToGive.gameObject.SetActive(true);
                SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(itemToGive.PickupSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup, 0.5f);
                PlayerController.Inventory.AddPowerupToInventory(itemToGive);
                Loadout.Items.Add(ItemName);
                itemToGive = null;
            }
            // Otherwise play fail sound
            else
            {
                SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(FailureSound, transform.position, 1, 1, false, SingletonBehaviour<AudioManager>.Instance.UIMixerGroup, 0.5f);
            }
        }

        public virtual Coroutine Show()
        {
            // Stops an earlier scale-in so the new one starts from zero cleanly.
            StopAllCoroutines();
            DisplayItem.gameObject.SetActive(true);
            DisplayItem.transform.position = transform.position;
            DisplayItem.transform.localScale = Vector3.zero;
            return StartCoroutine(Auto.ScaleTo(DisplayItem.transform, Vector3.one, ScaleInDuration,
                ScaleInEaseType));
        }

        public virtual void Hide()
        {
            StopAllCoroutines();
            DisplayItem.transform.localScale = Vector3.zero;
            DisplayItem.gameObject.SetActive(false);
            SelectedImage.gameObject.SetActive(false);
        }

        public void Highlight(bool playSound = true)
        {
            // Returns early if already highlighted, so the select sound is not replayed.
            if (SelectedImage.gameObject.activeSelf) return;
            if (playSound) OnSelect(null);
            else
            {
                SelectedImage.transform.localScale = Vector3.one;
                SelectedImage.gameObject.SetActive(true);
                DisplayNameTextField.text = DisplayName;
            }
        }

        public void Unhighlight()
        {
            OnDeselect(null);
        }

        public void Select()
        {
            OnSubmit(null);
        }

        // The item's own input is what the EventSystem sends it, which a disabled behaviour does not hear.
        public void DisableInput(bool disable)
        {
            enabled = !disable;
        }

        // An item's ID is its place in the global spawn list.
        public bool Matches(int itemID)
        {
            // FindIndex yields -1 when no entry has this name, so such an item matches only ID -1.
            return Game.GlobalResources.SpawnList.FindIndex(x => x.Name == ItemName) == itemID;
        }

        public void AddToLoadoutInstantly()
        {
            // Skips the CanPickupItem check and the spare copy.
            PlayerController.Inventory.AddPowerupToInventory(CreateItem(), true);
            Loadout.Items.Add(ItemName);
        }

        private PowerupItem CreateItem()
        {
            return Staple.Scene.InstantiateInScene(itemPrefab);
        }

        private void Update()
        {
            if (SelectedImage.gameObject.activeSelf)
            {
                // While highlighted, the alpha follows Auto.Wave using SelectionBlink.
                SelectedImage.color = SelectedImage.color.Alpha(
                    Auto.Wave(SelectionBlink, 1, 0.5f));
            }
        }

        protected void RunScaleEffect()
        {
            // Snaps to the press scale, then tweens back to one. The named "button" routine is
            // stopped first so rapid presses restart the tween.
            SelectedImage.transform.localScale = ButtonPressScale;
            this.StopAllRoutines("button");
            this.StartRoutine(
                Auto.ScaleTo(SelectedImage.transform, Vector3.one, ButtonPressScaleDuration, ButtonPressEaseType), "button");
        }
    }
}
