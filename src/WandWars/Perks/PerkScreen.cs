/*
 * The perk selection screen for one player. SetPerkMetaData builds the selectable cards and the
 * row of already-owned cards, and SetPlayer binds input, portrait and points. Each frame, Update
 * fades the canvas toward visible or hidden according to Enabled. The Start coroutine waits until
 * the screen is fully visible, types out the points, and then loops over input. Left and right
 * move the highlight. Accept reports the chosen perk to ArcadeDirector, plays effects, flips the
 * other cards face down, and fades the screen out after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using Staple;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace WandWars {
  public class PerkScreen : MonoBehaviour {
    public Text PerkDescription;

    public PerkCard PerkCardPrefab;
    public PerkCard SelectedPerkCardPrefab;
    public Transform PerkCardContainer;
    public Transform SelectedCardsContainer;

    public Image CharacterPortrait;
    public Image CharacterPortraitFrame;

    public Text Points;

    public float ShowSpeed = 1f;

    public bool Enabled;
    public float CardShowInterval = 0.1f;

    [System.NonSerialized]
    public Player Player;

    public AudioSourcePoolPlayer SelectionAudio;
    public AudioSourcePoolPlayer CardAppearanceAudio;

    private CanvasGroup canvasGroup;
    private MenuActions menuActions;
    /// <summary>
    /// Cards for perks the player already owns. They go in SelectedCardsContainer and show no name
    /// text.
    /// </summary>
    private PerkCard[] existingPerkCards;

    private PerkCard[] perkCards = new PerkCard[0];

    /// <summary>
    /// Set by SetPlayer. Input, the portrait and PrintPoints all read this field, not the public
    /// Player.
    /// </summary>
    Player player;

    void Awake() {
      canvasGroup = GetComponent<CanvasGroup>();

      canvasGroup.alpha = 0;
      PerkDescription.text = string.Empty;
    }

    public void SetPerkMetaData(List<PerkMetaData> perkMetaDatas, List<Perk> existingPerks) {
      PerkCardContainer.DestroyChildren();

      perkCards = new PerkCard[perkMetaDatas.Count];

      for (int i = 0; i < perkMetaDatas.Count; i++) {
        PerkCard perkCard = Instantiate(PerkCardPrefab);
        perkCard.transform.SetParent(PerkCardContainer, false);
        perkCard.PerkMetaData = perkMetaDatas[i];
        perkCard.PerkName.text = perkCard.PerkMetaData.DisplayName;
        perkCards[i] = perkCard;
      }

      // Highlights the first card and shows its description. With no cards, this only resets the
      // index.
      SetActiveCard(0);


      existingPerkCards = new PerkCard[existingPerks.Count];

      for (int i = 0; i < existingPerks.Count; i++) {
        Perk perk = existingPerks[i];
        PerkCard perkCard = Instantiate(SelectedPerkCardPrefab);
        perkCard.transform.SetParent(SelectedCardsContainer, false);
        perkCard.PerkMetaData = perk.MetaData;
        existingPerkCards[i] = perkCard;
      }
    }

    public Coroutine ShowAvailableCards() {
      return StartCoroutine(PlayShowEffectAsync(this.perkCards, enableSound: true, hide: false));
    }

    public Coroutine ShowExistingCards() {
      return StartCoroutine(PlayShowEffectAsync(this.existingPerkCards, enableSound: false, hide: false));
    }

    /// <summary>
    /// Each card waits CardShowInterval before the next one. Three cards at 0.1 seconds take about
    /// 0.3 seconds. With hide true, cards show their back sprite instead of their perk image.
    /// </summary>
    IEnumerator PlayShowEffectAsync(PerkCard[] cards, bool enableSound, bool hide = false) {
      for (int i = 0; i < cards.Length; i++) {
        PerkCard card = cards[i];

        card.ScalingEffect.Scale();
        card.Image.sprite = hide ? card.BackSprite : card.PerkMetaData.Image;

        if (enableSound) {
          CardAppearanceAudio.Play(card.transform.position);
        }

        yield return new WaitForSeconds(CardShowInterval);
      }
    }

    public void SetPlayer(Player player) {
      this.player = player;

      // A fresh MenuActions is bound to this player's device only. Until this is set, the input
      // loop in Start stays idle.
      menuActions = new MenuActions();
      menuActions.Device = player.InputDevice;
      menuActions.CreateDefaultBindings();

      if (CharacterPortrait != null) {
        CharacterPortrait.sprite = player.Character.TrialsPortrait;
        CharacterPortraitFrame.color = player.Character.Color;
        CharacterPortrait.SetNativeSize();
      }

      Points.text = string.Empty;
    }

    void OnDestroy() {
      if (menuActions != null) {
        menuActions.Destroy();
      }
    }

    void Update() {
      // MoveTowards changes alpha by at most ShowSpeed per second. With ShowSpeed 1, a full fade
      // takes one second.
      canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1 : 0, Time.deltaTime * ShowSpeed);
    }

    IEnumerator Start() {
      // Input is blocked until the fade-in completes, which happens only after Enabled becomes
      // true.
      while (canvasGroup.alpha < 1) {
        yield return null;
      }

      StartCoroutine(PrintPoints());

      while (true) {
        if (menuActions != null && Enabled && perkCards.Length > 0) {
          if (menuActions.Right.WasPressed) {
            // Moving past either end does nothing because SetActiveCard clamps the index.
            SetActiveCard(selectedPerkCardIndex + 1);
          } else if (menuActions.Left.WasPressed) {
            SetActiveCard(selectedPerkCardIndex - 1);
          }

          if (menuActions.Accept.WasPressed) {
            PerkCard card = perkCards[selectedPerkCardIndex];
            ArcadeDirector.SelectPerk(player, card.PerkMetaData);
            card.Select();
            SelectionAudio.Play(card.transform.position);
            // Every card except the chosen one is flipped face down, with sound.
            StartCoroutine(PlayShowEffectAsync(perkCards.Where(x => x != card).ToArray(), enableSound: true, hide: true));
            // No input is read during this wait, so one press selects once. Setting Enabled false
            // afterward fades the screen out and stops the loop from acting.
            yield return new WaitForSeconds(0.5f);
            Enabled = false;
          }
        }

        yield return null;
      }
    }

    int selectedPerkCardIndex;

    /// <summary>
    /// Clamps the index to the card range. With 3 cards, 3 becomes 2 and -1 becomes 0. The chosen
    /// card gets Hovered, the rest get Normal, and its description is shown.
    /// </summary>
    private void SetActiveCard(int index) {
      if (perkCards.Length == 0) {
        selectedPerkCardIndex = 0;
        return;
      }

      selectedPerkCardIndex = Mathf.Clamp(index, 0, perkCards.Length - 1);

      for (int i = 0; i < perkCards.Length; i++) {
        if (selectedPerkCardIndex == i) {
          perkCards[i].State = PerkCard.PerkCardState.Hovered;
        } else {
          perkCards[i].State = PerkCard.PerkCardState.Normal;
        }
      }

      PerkDescription.text = perkCards[selectedPerkCardIndex].PerkMetaData.Description;
    }

    private IEnumerator PrintPoints() {
      // With more than one arcade player, this shows the player's own trial points. Otherwise it
      // shows the session total.
      int points = ArcadeDirector.Players.Count > 1 ? player.TrialsPoints : ArcadeDirector.Session.Points;
      string s = points.ToString() + " PTS";

      // Typed one character every 0.05 seconds. "12 PTS" has 6 characters, so it takes 0.3
      // seconds.
      foreach (char c in s) {
        Points.text += c;
        yield return new WaitForSeconds(0.05f);
      }
    }
  }
}
