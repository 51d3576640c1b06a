/*
 * Types text into a child Text one character at a time, with a particle effect following the last
 * character. Print splits its string on ';'. A segment of the form "wait=N" pauses for N seconds,
 * and every other segment clears the text and is typed out. For example, "Hello;wait=1.5;World"
 * types Hello, holds for 1.5 seconds, then replaces it with World.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
namespace WandWars
{
	public class TextPrinter : MonoBehaviour
	{
		[TextArea]
		public string CurrentText;
		public float PrintInterval = 0.05f;
		public bool PrintOnEnable;
		public ParticleSystem PrintEffect;
		public float EffectYOffset;

		private Text text;
		private float dynamicPixels;

		void Awake()
		{
			text = GetComponentInChildren<Text>();
			text.text = string.Empty;
			dynamicPixels = text.canvas.GetComponent<CanvasScaler>().dynamicPixelsPerUnit;
			PrintEffect.EnableEmission(false);
		}

		void OnEnable()
		{
			if (PrintOnEnable)
			{
				Print(CurrentText);
			}
		}

		public Coroutine Print(string value)
		{
			PrintEffect.EnableEmission(false);
			var messages = value.Split(';');
			// Stops any print in progress so two prints never write to the same Text.
			StopAllCoroutines();
			return StartCoroutine(PrintAsync(messages));
		}

		private IEnumerator PrintAsync(string[] messages)
		{
			foreach (var str in messages)
			{
				var message = str.Trim();
				if (message.ToLower().StartsWith(("wait=")))
				{
					// Parsed with the invariant culture, so the number needs a dot as its decimal
					// separator; a malformed number makes float.Parse throw.
					var wait = float.Parse(message.Substring("wait=".Length), CultureInfo.InvariantCulture);
					yield return new WaitForSeconds(wait);
				}
				else
				{
					text.text = string.Empty;
					var currentIndex = 0;
					var t = 0f;
					while (currentIndex < message.Length)
					{
						text.text += message[currentIndex];
						while (t < PrintInterval)
						{
							t += Time.deltaTime;
							yield return null;
						}
						currentIndex += 1;
						// Keeps the leftover time, so the pacing evens out across frames instead
						// of drifting.
						t -= PrintInterval;
						var lastChar = text.cachedTextGenerator.characters[text.cachedTextGenerator.characters.Count - 1];
						PrintEffect.transform.localPosition = lastChar.cursorPos / dynamicPixels + new Vector2(2, EffectYOffset);
						PrintEffect.EnableEmission(true);
					}
					PrintEffect.EnableEmission(false);
				}
			}
		}
	}
}
