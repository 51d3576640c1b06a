/*
 * Shows one character's thumbnail, using LockedSprite while the character's campaign is locked,
 * and plays a short scale animation on interaction.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Staple;

namespace WandWars
{
	public class CharacterThumb : MonoBehaviour 
	{
		public Image ThumbImage;
        public Sprite LockedSprite;
		public Character Character { get; private set; }
		public float ScaleDuration;
		public Vector3 InteractionScale;
		public EaseType ScaleEaseType;

		public void SetCharacter(Character character)
		{
			Character = character;
            ThumbImage.sprite = Character.IsCampaignLocked() ? LockedSprite : Character.HUDPortrait;
			ThumbImage.SetNativeSize();
		}

		public Coroutine Interact()
		{
			// Stopping running coroutines first makes repeated calls restart the animation instead
			// of stacking.
			StopAllCoroutines();
			return StartCoroutine(InteractAsync());
		}

		IEnumerator InteractAsync()
		{
			// Resets to unit scale before ScaleFrom runs, so an interrupted animation does not
			// leave the thumb at a partial size.
			transform.localScale = Vector3.one;
			yield return StartCoroutine(Auto.ScaleFrom(transform, InteractionScale, ScaleDuration, ScaleEaseType));
		}
	}
}
