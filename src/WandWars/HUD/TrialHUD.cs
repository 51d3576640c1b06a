/*
 * Drives per-player HUD slots by index into the match's player list. Life counters show each
 * player's lives and pop when the count changes. Spell card HUDs are handed their player. Slots
 * beyond the player count are deactivated.
 */
using Staple;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
	public class TrialHUD : MonoBehaviour
	{
		public SpellCardHUD[] SpellCardHUDs;
		public Transform PerkDeckContainer;
		public Text[] LiveNumbers;
		public Image[] Lives;

		/// <summary>
		/// Holds the last lives count shown in each slot. It starts at zero from Awake, so a
		/// player's first frame with non-zero lives also pops.
		/// </summary>
		private int[] prevLives;

		public void ConfigureColors(List<Player> players)
		{
			for (var i = 0; i < Lives.Length; i++)
			{
				if (i < players.Count && !players[i].DisableHud)
				{
					var player = Game.Match.Players[i];
					var lifeIcon = Lives[i];
					lifeIcon.color = player.Color;
				}
			}
		}
		void Awake()
		{
			prevLives = new int[LiveNumbers.Length];
		}

		void Update()
		{
			for (var i = 0; i < LiveNumbers.Length; i++)
			{
				var liveNumber = LiveNumbers[i];
				if (i < Game.Match.Players.Count && !Game.Match.Players[i].DisableHud)
				{
					var player = Game.Match.Players[i];
					liveNumber.text = player.Lives.ToString();
					if (!liveNumber.gameObject.activeInHierarchy)
					{
						liveNumber.gameObject.SetActive(true);
					}
					if (prevLives[i] != player.Lives)
					{
						liveNumber.StopAllCoroutines();
						// Jumps to 1.4x, then eases back to normal size over 0.5 seconds. Stopping
						// the text's coroutines first keeps overlapping pops from fighting.
						liveNumber.transform.localScale = Vector3.one * 1.4f;
						liveNumber.StartCoroutine(liveNumber.transform.ScaleTo(Vector3.one, 0.5f, EaseType.BackOut));
					}
					prevLives[i] = player.Lives;
				}
				else if (liveNumber.gameObject.activeInHierarchy)
				{
					liveNumber.gameObject.SetActive(false);
				}
			}

			for (var i = 0; i < SpellCardHUDs.Length; i++)
			{
				var spellCardHUD = SpellCardHUDs[i];
				// Unlike the life counters, spell card slots ignore DisableHud and are shown for
				// every player in the match.
				if (i < Game.Match.Players.Count)
				{
					var player = Game.Match.Players[i];
					spellCardHUD.Player = player;
					if (!spellCardHUD.gameObject.activeInHierarchy)
					{
						spellCardHUD.gameObject.SetActive(true);
					}
				}
				else if (spellCardHUD.gameObject.activeInHierarchy)
				{
					spellCardHUD.gameObject.SetActive(false);
				}
			}
		}
	}
}
