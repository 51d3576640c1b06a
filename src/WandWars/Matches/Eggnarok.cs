/*
 * Launcher state that never plays a match itself. It shuffles three egg mini-matches and sets the
 * score limit to their count. In Start it quits immediately, with the first mini-match as its next
 * state. Static index and counter fields carry the series across states; GetNextState advances
 * them on each call, and IsLastMatch reports whether any player has reached the limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Staple;
using InControl;

namespace WandWars
{
	public class Eggnarok : MatchBase
	{
		private class MatchInfo
		{
			public Type MatchType;
			public MatchType MatchTypeEnum;
			public string LevelName;
		}
		
		static List<MatchInfo> possibleMatches = new List<MatchInfo>()
		{
			new MatchInfo(){MatchType = typeof(KingOfTheCoop), LevelName = "EggArena_A", MatchTypeEnum = global::WandWars.MatchType.KingOfTheCoop},
			new MatchInfo(){MatchType = typeof(LastHenStanding), LevelName = "EggArena_B", MatchTypeEnum = global::WandWars.MatchType.LastHenStanding},
			new MatchInfo(){MatchType = typeof(HenHunt), LevelName = "EggArena_C", MatchTypeEnum = global::WandWars.MatchType.HenHunt},
		};
		
		static List<MatchInfo> currentMatchList;
		static int currentMatchIndex;
		static int currentMatchNumber;
		
		/// <summary>
		/// The level name is ignored because each mini-match supplies its own arena. Every player
		/// is reset before the series.
		/// </summary>
		public Eggnarok(string levelName, List<Player> playerList, MatchConfig config = null) : base(string.Empty, playerList, config)
		{
			currentMatchList = RandomUtility.Shuffle(possibleMatches);
			currentMatchIndex = -1;
			currentMatchNumber = -1;
			
			Config = config != null ? config : new MatchConfig();
			
			for(int i = 0; i < playerList.Count; i++)
			{
				playerList[i].Reset();
			}
			
			// Each won mini-match is one point, so with three entries a player needs 3, which is
			// the limit IsLastMatch checks.
			Config.ScoreLimit = currentMatchList.Count;
		}
		
		public static bool IsLastMatch(List<Player> playerList)
		{
			for(int i = 0; i < playerList.Count; i++)
			{
				if(playerList[i].Score.IsAtMax)
					return true;
			}
			
			return false;
		}
		
		public static int CurrentMatchIndex
		{
			get { return currentMatchIndex; }
		}
		
		public static int CurrentMatchNumber
		{
			get { return currentMatchNumber; }
		}

		public override void Start()
		{
			// Quit is set before Run so the state exits at once, with no transition into itself or
			// out to the first mini-match.
			Transition = null;
			Quit = true;
			
			NextState = GetNextState(players, Config);
			NextState.Transition = null;
		}

		public override IEnumerator Run()
		{
			yield break;
		}

		public override void End()
		{
			// End hides the diamond transition, then gives the first mini-match a fade instead.
			ITransition previousTransition = Transitions.GetTransitionOfType(TransitionType.Diamond);
			previousTransition.gameObject.SetActive(false);
			
			NextState.Transition = Transitions.GetTransitionOfType(TransitionType.Fade);
		}
		
		public static MatchBase GetNextState(List<Player> players, MatchConfig config)
		{
			currentMatchNumber++;
			
			// The index starts at -1, so successive calls give 0, 1, 2 and then wrap to 0. The
			// number keeps counting 0, 1, 2, 3.
			currentMatchIndex = (int)Mathf.Repeat(currentMatchIndex + 1, currentMatchList.Count);
			
			MatchInfo info = currentMatchList[currentMatchIndex];
			
			config.MatchType = info.MatchTypeEnum;
			
			// The match is built by reflection, so each listed type needs a (string, List<Player>,
			// MatchConfig) constructor.
			MatchBase match = Activator.CreateInstance(info.MatchType, new object[] { info.LevelName, players, config }) as MatchBase;
			
			return match;
		}
		
		public static PlayerController InstantiateReferee(Vector3 position)
		{
			GameObject go = Scene.InstantiateInScene(Game.GlobalResources.GetReferee().Prefab, position) as GameObject;
			
			PlayerController pc = go.GetComponent<PlayerController>();
			
			pc.SetStartingDirection(Vector2.left); 
			pc.GetComponent<Collider2D>().enabled = false;
			pc.Avatar.Collider.enabled = false;
			
			CharacterSpeechBubble bubble = pc.SpeechBubble;
			
			bubble.SetLargeBubbleSize();
			bubble.ClampToViewport = true;
			bubble.Speech.Button.ControlType = InputControlType.Action4;
			
			return pc;
		}
	}
}
