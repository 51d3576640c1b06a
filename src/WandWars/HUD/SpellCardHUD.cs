/*
 * Polls the assigned player's spell card every frame. While there is no card, the canvas group's
 * alpha is set to 0. While the card charges, it shows the cooldown sprite and the remaining
 * seconds rounded up. When the card becomes ready, it shows the active sprite and plays a one-time
 * pop and flash. prevReady carries the last frame's state, so the pop fires only on the change.
 */
using Staple;
using Staple.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
	public class SpellCardHUD : MonoBehaviour
	{
		public Text Number;
		public Image SpellCardImage;
		public Image SpellCardFlash;
		public Image SpellCardGradientFlash;
		public Player Player;

		private bool prevReady;
		private Player prevPlayer;
		private CanvasGroup canvasGroup;

		void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
			SpellCardFlash.color = Color.white.Alpha(0);
			SpellCardGradientFlash.color = Color.white.Alpha(0);
		}

		void Update()
		{
			if (Player != null)
			{
				if (Player.SpellCard != null)
				{
					canvasGroup.alpha = 1;
					if (Player.SpellCard.IsReady)
					{
						SpellCardImage.sprite = Player.SpellCard.SpellCardData.SpriteHUDActive;
						Number.text = string.Empty;
						// prevReady starts false, so a card that is already ready on the first
						// polled frame also pops. StopAllCoroutines cancels a pop that is still
						// running.
						if (prevReady != Player.SpellCard.IsReady)
						{
							StopAllCoroutines();
							transform.localScale = new Vector3(0.3f, 0.9f);
							StartCoroutine(transform.ScaleTo(Vector3.one, 0.8f, EaseType.ElasticOut));
							StartCoroutine(RendererRoutines.BlinkColorRoutine(SpellCardFlash, 0.05f, Color.white.Alpha(0), Color.white, 0.3f));
							StartCoroutine(RendererRoutines.BlinkColorRoutine(SpellCardGradientFlash, 0.05f, Color.white.Alpha(0), Color.white, 0.1f));
						}
					}
					else
					{
						SpellCardImage.sprite = Player.SpellCard.SpellCardData.SpriteHUDOnCooldown;
						// Rounded up, so 2.1 seconds left shows "3".
						var cooldown = Mathf.CeilToInt(Player.SpellCard.Cooldown);
						Number.text = cooldown.ToString();
					}
					prevReady = Player.SpellCard.IsReady;
				}
				else
				{
					canvasGroup.alpha = 0;
				}
			}
		}

	}
}
