/*
 * Fills and animates one player's row on the results screen. Setup picks which statistics go in
 * each column from the match type and medley mode, and hides the crown. Enter then plays a staged
 * entrance of fading, sliding and banner unfolding, and ShowCrown can pop the crown in afterwards.
 * Enter stops every coroutine on the panel first, so calling it again restarts the animation
 * cleanly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
    public class PlayerScorePanel : MonoBehaviour
    {
		public Text Place;
		public Image Portrait;

		public CanvasGroup StatsGroup;
		public Text Kills;
		public Text Posession;
		public Text Outs;
		public Text Points;

		public RectTransform Banner;
		public Vector2 BannerUnfoldedSize;

		public Transform Crown;

		public Color HitsColor;
		public Color OutsColor;
		public Graphic[] PlayerColorGraphics;

		[Header("Medley")]
		public Sprite[] MedleyScoreSprites;
		public Image MedleyImage;

		[Header("Audio")]
		public AudioClip EnterSound;
		public AudioClip CrownSound;

		RectTransform rectTransform;
		CanvasGroup canvasGroup;
		Vector2 bannerInitialSize;

		AudioSource audioSource;

		void Awake()
		{
			rectTransform = transform as RectTransform;
			audioSource = GetComponent<AudioSource>();
			canvasGroup = GetComponent<CanvasGroup>();
			bannerInitialSize = Banner.sizeDelta;
		}

		public void Setup(Player[] players, Player player, int place, MatchConfig matchConfig)
		{
			Place.text = PlaceToHumanString(place);

			// In non-medley Merlinball, the Kills column shows goals and the Outs column shows
			// kills, both in the hits colour. In every other mode, they show kills and deaths.
			if (!matchConfig.IsMedleyMode && matchConfig.MatchType == MatchType.Merlinball)
			{
				Kills.text = WrapWithColor(player.Goals.ToString(), this.HitsColor);
				Outs.text = WrapWithColor(player.Kills.Count.ToString(), this.HitsColor);
			}
			else
			{
				Kills.text = WrapWithColor(player.Kills.Count.ToString(), this.HitsColor);
				Outs.text = WrapWithColor(player.Deaths.ToString(), this.OutsColor);
			}

			MedleyImage.gameObject.SetActive(false);
			if (matchConfig.IsMedleyMode)
			{
				MedleyImage.gameObject.SetActive(true);
				// The sprite index is clamped to the last sprite: with 5 sprites, a medley score
				// of 7 uses index 4. The Posession column stays empty in medley mode.
				MedleyImage.sprite = MedleyScoreSprites[Mathf.Min(player.MedleyScore.Value, MedleyScoreSprites.Length - 1)];
				Posession.text = string.Empty;
			}
			else if (matchConfig.MatchType.IsOutBased())
			{
				// Accuracy is rounded to a whole percent, so 0.456 shows as "46%".
				Posession.text = Mathf.RoundToInt((player.HexAccuracy * 100f)) + "%";
			}
			else if (matchConfig.MatchType.IsPartOfEggnarok())
			{
				Posession.text = (player.TotalChickensEaten + player.Kills.Count).ToString();
			}
			else
			{
				Posession.text = Mathf.RoundToInt((player.PosessionNormalized * 100f)) + "%";
			}
			Portrait.sprite = player.HUDPortrait;
			Portrait.SetNativeSize();
			for (int i = 0; i < PlayerColorGraphics.Length; i++)
			{
				PlayerColorGraphics[i].color = player.Color;
			}
			// The crown is hidden at zero scale until ShowCrown grows it to full size.
			Crown.transform.localScale = Vector3.zero;
		}

		public Coroutine ShowCrown()
		{
			this.audioSource.PlayOneShot(CrownSound);
			return StartCoroutine(Auto.ScaleTo(Crown, Vector3.one, 0.5f, EaseType.BackOut));
		}

		public Coroutine Enter()
		{
			StopAllCoroutines();
			return StartCoroutine(EnterAsync());
		}
        
		/// <summary>
		/// The timeline after the 0.5 s wait is: the panel fades in over 0.2 s, slides in from 25
		/// units right over 0.4 s, and its banner grows from 0.6 width scale to full over 1.2 s.
		/// The sound plays at +0.3 s and the stats fade in from +0.7 s to +1.4 s. The coroutine
		/// ends when the 0.6 s banner resize finishes, before the stats fade completes.
		/// </summary>
		IEnumerator EnterAsync()
		{
			var point = rectTransform.anchoredPosition;
			Banner.sizeDelta = bannerInitialSize;
			StatsGroup.alpha = 0f;
			canvasGroup.alpha = 0f;
			yield return new WaitForSeconds(0.5f);
			this.ExecuteAfter(0.3f, () =>
			{
				audioSource.PlayOneShot(EnterSound);
			});
			StartCoroutine(Auto.Float(0f, 1f, 0.2f, (val) =>
			{
				canvasGroup.alpha = val;
			}, EaseType.QuadOut));
			Banner.transform.localScale = new Vector3(0.6f, 1f, 1f);
			Vector2 initialPos = new Vector2(point.x + 25f, point.y);
			StartCoroutine(Auto.Vector2(initialPos, point, 0.4f, (val) =>
			{
				rectTransform.anchoredPosition = val;
			}, EaseType.BackOut));
			this.ExecuteAfter(0.7f, () =>
			{
				StartCoroutine(Auto.Float(0f, 1f, 0.7f, (val) =>
				{
					StatsGroup.alpha = val;
				}, EaseType.QuadOut));
			});
			StartCoroutine(Auto.ScaleTo(Banner.transform, Vector3.one, 1.2f, EaseType.ElasticOut));
			Banner.sizeDelta = bannerInitialSize;
			yield return StartCoroutine(Auto.Vector2(bannerInitialSize, BannerUnfoldedSize, 0.6f, (val) =>
			{
				Banner.sizeDelta = val;
			}, EaseType.BackOut));
        }

		/// <summary>
		/// Only places 1 to 4 get a suffix, such as "1st" and "4th". Any other value comes back as
		/// the bare number, so 5 gives "5".
		/// </summary>
		string PlaceToHumanString(int place)
		{
			string s = place.ToString();
			if (place == 1)
			{
				s += "st";
			}
			else if (place == 2)
			{
				s += "nd";
			}
			else if (place == 3)
			{
				s += "rd";
			}
			else if (place == 4)
			{
				s += "th";
			}
			return s;
		}

		/// <summary>
		/// Wraps the text in a rich-text colour tag, so the Text component must have rich text
		/// turned on for the colour to show.
		/// </summary>
		string WrapWithColor(string s, Color color)
		{
			return "<color=" + color.ToHex() + ">" + s + "</color>";
		}
	}
}
