/*
 * Implements a perk or spell card widget. Update shows the hover image only while State is
 * Hovered, and plays the hover sound once, on the frame the state changes to Hovered. Select gives
 * the image a short pop.
 */
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars {
  public class PerkCard : MonoBehaviour {
    public enum PerkCardState {
      Normal,
      Hovered
    }

    public float SmoothTime = 0.2f;
    
    public PerkCardState State;
    public TransformScaler ScalingEffect;
    public Sprite BackSprite;
    public Image HoverImage;
    public Image Image;
    public Text PerkName;
    public Vector3 TargetPosition;
    public AudioSource HoverSound;

    [System.NonSerialized]
    public PerkMetaData PerkMetaData;
    [System.NonSerialized]
    public SpellCard SpellCard;

    private Vector3 velocity;
    private PerkCardState previousState;

    void Awake() {
      if (HoverSound != null) {
        // Lets the hover sound play even while the AudioListener is paused, for example while the
        // game is paused for a selection screen.
        HoverSound.ignoreListenerPause = true;
      }
    }

    void Update() {
      if (HoverImage != null) {
        if (State == PerkCardState.Normal) {
          HoverImage.gameObject.SetActive(false);
        }
        else if (State == PerkCardState.Hovered) {
          // Comparing with the previous frame's state stops the sound from replaying on every
          // frame the card stays hovered.
          if (previousState != State && HoverSound != null) {
            HoverSound.Play();
          }
          HoverImage.gameObject.SetActive(true);
        }

        // Only updated when HoverImage exists, so the change from Normal to Hovered is tracked
        // only on cards that have a hover image.
        previousState = State;
      }
    }

    public void Select() {
      // The image jumps to 1.15 times its size, then a coroutine eases it back to normal scale
      // over 0.7 seconds.
      Image.transform.localScale = Vector3.one * 1.15f;
      StartCoroutine(Image.transform.ScaleTo(Vector3.one, 0.7f, EaseType.ElasticOut));
    }

    public void SetToBackSprite() {
      Image.sprite = BackSprite;
    }
  }
}
