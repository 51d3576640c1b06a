/*
 * A pickup that offers one perk card. Awake rolls a card if none was assigned. When a human player
 * touches the pickup, it pauses game time, raises the bloom threshold and opens the pickup screen,
 * whose callbacks either grant the perk or dismiss it. Both callbacks undo the pause, the bloom
 * change and the disabled menu, so the entity and bloom value stored on entry must still be valid
 * when either callback runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
  public class PerkCardPickupItem : MonoBehaviour
  {
    public PowerupItem PowerupItem;
    public PerkMetaData PerkCard;
    protected PlayerController entity;

    float bloom;

    void Awake()
    {
      if (PerkCard == null)
      {
        // Each player rolls one card from its own DroppablePool, and one of those results is
        // picked at random. If every roll comes back empty, the list is empty.
        List<PerkMetaData> perkCards = new List<PerkMetaData>();
        foreach (var player in ArcadeDirector.Players)
        {
          perkCards.AddRange(ArcadeDirector.RollPerks(1, player, player.DroppablePool));
        }
        PerkCard = perkCards.PickRandom();
      }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
      PlayerController p = col.GetComponent<PlayerController>();
      // Bots and colliders without a player-owned controller are ignored.
      if (p != null && p.Player != null && !p.Player.IsBot)
      {
        entity = p;
        SingletonBehaviour<GameTime>.Instance.Pause();
        if (Game.Match != null)
        {
          Game.Match.SetMenuEnabled(false);
        }

        p.Player.CardDeck.SetPerkMetaData(p.Player.SelectedPerks);
        p.Player.CardDeck.Enabled = true;
        string content = PerkCard.DisplayName + "\n" + PerkCard.Description;

        // The previous threshold is saved so either callback can restore it.
        bloom = CameraController.GetBloom().bloomThreshold;
        CameraController.GetBloom().bloomThreshold = 1.05f;

        var screen = Staple.Scene.InstantiateInScene(ArcadeDirector.ArcadeResources.PerkCardPickupScreen);
        screen.SetInputDevice(p.Player.InputDevice);
        screen.CharacterPortrait.sprite = p.Player.Character.TrialsPortrait;
        screen.CharacterPortraitFrame.color = p.Player.Character.Color;
        var existingPerk = p.Player.SelectedPerks.FirstOrDefault(x => x.MetaData == PerkCard);
        // If the player already holds this perk, the screen loses its first choice card and shows
        // the already-picked-up warning.
        if (existingPerk != null)
        {
          PerkCard card = screen.Choices[0];
          screen.Choices.Remove(card);
          Destroy(card.gameObject);
          screen.CardAlreadyPickedUpWarning.SetActive(true);
        }
        screen.Show(PerkCard.Image, content, OnCardPickedUp, OnCardLeft);
      }
    }

    void OnCardLeft()
    {
      entity.Player.CardDeck.Enabled = false;
      CameraController.GetBloom().bloomThreshold = bloom;
      SingletonBehaviour<GameTime>.Instance.Unpause();
      if (Game.Match != null)
      {
        Game.Match.SetMenuEnabled(true);
      }
    }

    void OnCardPickedUp()
    {
      var perk = ArcadeDirector.SelectPerk(entity.Player, PerkCard);

      // Calling OnPlayerSpawned at once applies the perk's spawn-time effects to the current
      // entity without waiting for a respawn.
      perk.OnPlayerSpawned(entity.Player, entity);

      Game.GlobalResources.SmokeEffect.Spawn(PowerupItem.transform.position + PowerupItem.OffsetY, Quaternion.identity);
      entity.Player.CardDeck.Enabled = false;
      CameraController.GetBloom().bloomThreshold = bloom;
      Destroy(PowerupItem.gameObject);
      SingletonBehaviour<GameTime>.Instance.Unpause();
      if (Game.Match != null)
      {
        Game.Match.SetMenuEnabled(true);
      }
    }
  }
}
