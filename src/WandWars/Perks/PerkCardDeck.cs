/*
 * Shows a player's perks as a row of cards that fade in as a group and flip face-up one at a time.
 * SetPerkMetaData makes the card list match the perk list by reusing, creating or destroying card
 * objects, turns them all face-down, then starts a coroutine that reveals each card after a fixed
 * unscaled interval. Update fades the whole deck's alpha toward the Enabled flag, so showing and
 * hiding are driven by setting that flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{  
    public class PerkCardDeck : MonoBehaviour
    {
        public PerkCard PerkCardPrefab;
        public Transform CardContainer;
        public Image CharacterPortrait;
        public float ShowSpeed = 1f;
        public float CardShowInterval = 0.1f;
        public bool Enabled;
        public AudioSourcePoolPlayer SelectionAudio;
        public AudioSourcePoolPlayer CardAppearanceAudio;

        CanvasGroup canvasGroup;
        List<PerkCard> perkCards = new List<PerkCard>();
        int selectedPerkCardIndex;

        /// <summary>
        /// Starts fully transparent, so the deck stays hidden until Enabled is set.
        /// </summary>
        void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
        }

        /// <summary>
        /// Existing cards are reused by index, and any extras are destroyed from the end. With 5
        /// cards and 3 perks, cards 0 to 2 get new data and cards 4 and 3 are destroyed. With 0
        /// perks, every card is removed and the reveal has nothing to do.
        /// </summary>
        public void SetPerkMetaData(List<Perk> perks)
        {
            var existingPerkCardCount = perkCards.Count;
            for (int i = 0; i < perks.Count; i++)
            {
                var perk = perks[i];
                if (i < existingPerkCardCount)
                {
                    perkCards[i].PerkMetaData = perk.MetaData;
                }
                else
                {
                    var perkCard = Instantiate(PerkCardPrefab);
                    perkCard.transform.SetParent(CardContainer, false);
                    perkCard.PerkMetaData = perk.MetaData;
                    perkCards.Add(perkCard);
                }
            }
            while (perkCards.Count > perks.Count)
            {
                Destroy(perkCards[perkCards.Count - 1].gameObject);
                perkCards.RemoveAt(perkCards.Count - 1);
            }
            for (int i = 0; i < perkCards.Count; i++)
            {
                perkCards[i].SetToBackSprite();
            }
            ShowExistingCards();
        }
        
        public Coroutine ShowExistingCards()
        {
            return StartCoroutine(PlayShowEffectAsync(perkCards));
        }

        /// <summary>
        /// Each card is scaled and given its face image, then the loop waits CardShowInterval of
        /// unscaled time. At 0.1 s, 3 cards finish revealing about 0.2 s after the first one, and
        /// this still works when timeScale is 0.
        /// </summary>
        IEnumerator PlayShowEffectAsync(List<PerkCard> cards)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                var card = cards[i];
                card.ScalingEffect.Scale();
                card.Image.sprite = card.PerkMetaData.Image;
                var t = 0f;
                while(t < CardShowInterval)
                {
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
            }
        }

        public void SetPlayer(Player player)
        {
            if (this.CharacterPortrait != null)
            {
                this.CharacterPortrait.sprite = player.Character.TrialsPortrait;
                this.CharacterPortrait.SetNativeSize();
            }
        }

        /// <summary>
        /// Uses unscaled time, so fading works while the game is paused. At ShowSpeed 1 a full fade
        /// takes 1 second.
        /// </summary>
        void Update()
        {
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, Enabled ? 1 : 0, Time.unscaledDeltaTime * ShowSpeed);
        }
    }

}
