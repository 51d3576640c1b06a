/*
 * Turns a touched spell card pickup into a paused choice screen for a human player.
 * OnTriggerEnter2D ignores bots, pauses game time, disables the match menu, saves the current
 * bloom threshold and raises it, then opens a SpellCardSelectionScreen with two callbacks. Both
 * callbacks restore the saved bloom, unpause and re-enable the menu. OnCardPickedUp also gives the
 * card to the player and controller, spawns smoke and destroys the PowerupItem. The entity and
 * bloom fields carry state from the trigger to whichever callback the screen invokes.
 */
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars {
  public class SpellCardPickupItem : MonoBehaviour {
    public PowerupItem PowerupItem;
    public SpellCardData CardData;

    /// <summary>
    /// Set when the trigger fires and read later by OnCardPickedUp, so the callbacks act on the
    /// player who touched the item.
    /// </summary>
    protected PlayerController entity;

    private float bloom;

    private void OnTriggerEnter2D(Collider2D col) {
      PlayerController playerController = col.GetComponent<PlayerController>();

      if (playerController != null && playerController.Player != null && playerController.Player.IsBot == false) {
        this.entity = playerController;

        GameTime.Instance.Pause();

        if (Game.Match != null) {
          Game.Match.SetMenuEnabled(false);
        }

        // The threshold must be saved before it is overwritten, because both callbacks write this
        // saved value back.
        this.bloom = CameraController.GetBloom().bloomThreshold;
        CameraController.GetBloom().bloomThreshold = 1.05f;

        string description = this.CardData.Name.WrapInColor(this.CardData.TextColor) + "\n" + this.CardData.Description;
        SpellCardSelectionScreen spellCardSelectionScreen = Scene.InstantiateInScene(ArcadeDirector.ArcadeResources.SpellCardSelectionScreen);
        spellCardSelectionScreen.SetInputDevice(playerController.Player.InputDevice);
        spellCardSelectionScreen.CharacterPortrait.sprite = playerController.Player.Character.TrialsPortrait;
        spellCardSelectionScreen.CharacterPortraitFrame.color = playerController.Player.Character.Color;

        bool cardPickupAllowed = playerController.SpellCard != null;

        // If the player already holds this exact card data, the first choice is removed and
        // destroyed, the warning is shown, and pickup is disallowed.
        if (entity.Player.SpellCard != null && entity.Player.SpellCard.SpellCardData == this.CardData) {
          cardPickupAllowed = false;
          PerkCard card = spellCardSelectionScreen.Choices[0];
          spellCardSelectionScreen.Choices.Remove(card);
          Destroy(card.gameObject);
          spellCardSelectionScreen.CardAlreadyPickedUpWarning.SetActive(true);
        }

        spellCardSelectionScreen.Show(CardData.Image, description, OnCardPickedUp, OnCardLeft, cardPickupAllowed, true);
      }
    }

    private void OnCardLeft() {
      CameraController.GetBloom().bloomThreshold = this.bloom;
      GameTime.Instance.Unpause();

      if (Game.Match != null) {
        Game.Match.SetMenuEnabled(true);
      }
    }

    private void OnCardPickedUp() {
      SpellCard spellCard = new SpellCard() {
        SpellCardData = this.CardData
      };

      // The card is stored on the Player and also on the controller.
      entity.Player.SpellCard = spellCard;

      PlayerController playerController = entity;

      if (playerController != null) {
        playerController.SpellCard = spellCard;
      }

      // The smoke is spawned at the powerup's position plus its vertical offset, before that
      // object is destroyed.
      Game.GlobalResources.SmokeEffect.Spawn(PowerupItem.transform.position + PowerupItem.OffsetY, Quaternion.identity);
      CameraController.GetBloom().bloomThreshold = this.bloom;
      Destroy(this.PowerupItem.gameObject);
      GameTime.Instance.Unpause();

      if (Game.Match != null) {
        Game.Match.SetMenuEnabled(true);
      }
    }
  }
}
