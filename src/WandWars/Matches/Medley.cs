/*
 * Runs a medley: a parent state that shuffles a list of sub-match descriptions, starts the first
 * one through GetNextState, and later steps through the same list, building each sub-match by
 * reflection with the shared MatchConfig. All progress lives in static fields (the shuffled list,
 * the index, the medley score limit and the per-player stats), so the constructor has to run
 * before GetNextState, OnMatchEnded or SetFinalPlayerStats, and a new Medley overwrites the
 * previous one's progress. After each sub-match OnMatchEnded gives medley points to the winners
 * and adds that match's statistics to running totals, which SetFinalPlayerStats writes back onto
 * the players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WandWars
{
	public class Medley : MatchBase
	{
		/// <summary>
		/// One slot in the medley rotation: the MatchBase type to create, its MatchType, an
		/// optional fixed level and an optional callback that edits the config before the match is
		/// built. Reset and OnMatchUsed do nothing here.
		/// </summary>
		private class MatchInfo
		{
			public virtual Type TypeToInstantiate { get; set; }
			public virtual MatchType MatchTypeEnum { get; set; }
			public virtual string LevelName { get; set; }
			public Action<MatchConfig> MatchConfigurator { get; set; }

			public virtual void Reset()
			{

			}

			public virtual void OnMatchUsed()
			{

			}
		}

		/// <summary>
		/// Fills one rotation slot with the three egg modes. Its properties forward to the current
		/// inner entry, Reset reshuffles the three and returns to the first, and OnMatchUsed
		/// advances, so repeat visits to this slot play inner entries 0, 1, 2, 0. MatchConfigurator
		/// is never set, so the egg modes keep whatever score limit the config already has.
		/// </summary>
		private class EggnarokMatchInfo : MatchInfo
		{
			private int _currentIndex;
			private List<MatchInfo> _matchInfos = new List<MatchInfo>()
			{
				new MatchInfo()
				{
					TypeToInstantiate = typeof(KingOfTheCoop),
					LevelName = "EggArena_A",
					MatchTypeEnum = MatchType.KingOfTheCoop
				},
				new MatchInfo()
				{
					TypeToInstantiate = typeof(LastHenStanding),
					LevelName = "EggArena_B",
					MatchTypeEnum = MatchType.LastHenStanding
				},
				new MatchInfo()
				{
					TypeToInstantiate = typeof(HenHunt),
					LevelName = "EggArena_C",
					MatchTypeEnum = MatchType.HenHunt
				}
			};

			public override Type TypeToInstantiate
			{
				get { return _matchInfos[_currentIndex].TypeToInstantiate; }
			}

			public override MatchType MatchTypeEnum
			{
				get { return _matchInfos[_currentIndex].MatchTypeEnum; }
			}

			public override string LevelName
			{
				get { return _matchInfos[_currentIndex].LevelName; }
			}

			public override void Reset()
			{
				_currentIndex = 0;
				_matchInfos = _matchInfos.Shuffle();
			}

			public override void OnMatchUsed()
			{
				// Mathf.Repeat wraps the index: with 3 entries, 2 + 1 becomes 0.
				_currentIndex = (int)Mathf.Repeat(_currentIndex + 1, _matchInfos.Count);
			}
		}

		private class PlayerStats
		{
			public int Deaths;
			public int TotalChickensEaten;
			public int HexesHit;
			public int HexesCast;
			public int Goals;
			public List<KillInfo> Kills = new List<KillInfo>();
		}

		/// <summary>
		/// These instances are static and reused by every medley. Entries without LevelName get a
		/// random stage in GetNextState, and each configurator overwrites config.ScoreLimit with
		/// that mode's own limit.
		/// </summary>
		private static List<MatchInfo> _possibleMatches = new List<MatchInfo>()
		{
			new EggnarokMatchInfo(),
			new MatchInfo()
			{
				TypeToInstantiate = typeof(MerlinBall),
				LevelName = "Merlinball",
				MatchTypeEnum = MatchType.Merlinball,
				MatchConfigurator = config =>
				{
					config.ScoreLimit = 5;
				}
			},
			new MatchInfo()
			{
				TypeToInstantiate = typeof(Deathmatch),
				MatchTypeEnum = MatchType.Deathmatch,
				MatchConfigurator = config =>
				{
					config.ScoreLimit = 3;
				}
			},
			new MatchInfo()
			{
				TypeToInstantiate = typeof(TeamDeathmatch),
				MatchTypeEnum = MatchType.TeamDeathmatch,
				MatchConfigurator = config =>
				{
					config.ScoreLimit = 3;
				}
			},
			new MatchInfo()
			{
				TypeToInstantiate = typeof(HexOut),
				MatchTypeEnum = MatchType.Hexout,
				MatchConfigurator = config =>
				{
					config.ScoreLimit = 10;
				}
			},
			new MatchInfo()
			{
				TypeToInstantiate = typeof(TeamHexout),
				MatchTypeEnum = MatchType.TeamHexout,
				MatchConfigurator = config =>
				{
					config.ScoreLimit = 15;
				}
			}
		};

		private static Dictionary<PlayerNumber, PlayerStats> _statsByPlayerNumber = new Dictionary<PlayerNumber, PlayerStats>();

		private static int _scoreLimit;
		private static List<MatchInfo> _currentMatchList;
		private static List<MatchInfo> _matchHistory;
		private static int _currentMatchIndex;
		public static int CurrentMatchIndex
		{
			get { return _currentMatchIndex; }
		}

		public Medley(string levelName, List<Player> playerList, MatchConfig config = null) : base(string.Empty, playerList, config)
		{
			_currentMatchList = GetRandomizedMatchList();
			// Starts at -1 so the first increment in GetNextState lands on index 0.
			_currentMatchIndex = -1;

			Config = config ?? new MatchConfig();
			Config.IsMedleyMode = true;
			Config.Loadout = null;
			// Copied before any sub-match configurator overwrites Config.ScoreLimit, so
			// _scoreLimit stays the number of sub-match wins the medley counts toward.
			_scoreLimit = Config.ScoreLimit;
			_statsByPlayerNumber.Clear();

			for (var i = 0; i < playerList.Count; i++)
			{
				var player = playerList[i];

				playerList[i].Reset();

				// Each player's medley score starts at 0 and counts toward _scoreLimit.
				player.MedleyScore = new FractionInt(0, _scoreLimit, true);
				_statsByPlayerNumber[player.PlayerNumber] = new PlayerStats();
			}
		}

		public override void Start()
		{
			// Disable transitions. The submatch will run the transitions on start and end
			// as part of this Medley match.
			Transition = null;
			Quit = true;

			// Create the next match state, which will then run the first submatch.
			NextState = GetNextState(players, Config);

			NextState.Transition = null;
		}

		public override IEnumerator Run()
		{
			yield break;
		}

		public override void End()
		{
			// Hides the diamond transition and gives the sub-match a fade, replacing the null
			// transition Start gave it.
			var diamond = Transitions.GetTransitionOfType(TransitionType.Diamond);
			diamond.gameObject.SetActive(false);

			NextState.Transition = Transitions.GetTransitionOfType(TransitionType.Fade);
		}

		/// <summary>
		/// Steps the static index forward with wraparound until AllowMatchGivenPlayers accepts an
		/// entry. It then applies that entry's configurator, chooses a level, sets MatchType,
		/// splits players into teams for team modes and creates the match with Activator. Every
		/// type in the list therefore needs a public constructor taking (string,
		/// List&lt;Player&gt;, MatchConfig).
		/// </summary>
		public static MatchBase GetNextState(List<Player> players, MatchConfig config)
		{
			// Cycle through our randomized list of matches. If we reach the end, start over.
			MatchInfo currentMatchInfo = null;
			do
			{
				_currentMatchIndex = (int) Mathf.Repeat(_currentMatchIndex + 1, _currentMatchList.Count);
				currentMatchInfo = _currentMatchList[_currentMatchIndex];
			} while (!AllowMatchGivenPlayers(players, currentMatchInfo));

			// Configure the match using rules for the match type (i.e. score limit)
			if (currentMatchInfo.MatchConfigurator != null)
			{
				currentMatchInfo.MatchConfigurator(config);
			}

			// If we're in an Egg match, grab the next one of the 3.
			// Otherwise, grab a random stage
			string levelName = currentMatchInfo.LevelName;
			// Only entries without a LevelName draw a random stage. Here that means every entry
			// except Merlinball and the egg slot, and the choice is recorded as LastSelectedStage.
			if (String.IsNullOrEmpty(levelName))
			{
				levelName = Stages.GetRandomStage();
				Stages.LastSelectedStage = levelName;
			}

			config.MatchType = currentMatchInfo.MatchTypeEnum;

			// If it's a team vs team match, create teams here
			if (config.MatchType.IsTeam())
			{
				var playersPerTeamDictionary = new Dictionary<Team, int>();
				for (int i = 0; i < Game.GlobalResources.Teams.Count; i++)
				{
					// Each team's quota is players divided by teams, using integer division; for
					// example, 6 players and 2 teams gives 3 each.
					playersPerTeamDictionary.Add(Game.GlobalResources.Teams[i], players.Count / Game.GlobalResources.Teams.Count);
				}

				for (int i = 0; i < players.Count; i++)
				{
					var player = players[i];

					// Pick a random team
					Team team = null;
					// Random draws repeat until they hit a team with quota left, so teams fill
					// evenly in random order.
					while (team == null)
					{
						var randomTeam = Game.GlobalResources.Teams.PickRandom();
						if (playersPerTeamDictionary[randomTeam] > 0)
						{
							team = randomTeam;
						}
					}

					player.Team = team;
					playersPerTeamDictionary[team] -= 1;
				}
			}

			var nextMatch = Activator.CreateInstance(currentMatchInfo.TypeToInstantiate, levelName, players, config) as MatchBase;

			// Only the egg slot acts on this, moving to its next inner mode; plain entries do
			// nothing.
			currentMatchInfo.OnMatchUsed();

			return nextMatch;
		}

		/// <summary>
		/// Every player on the winning side gets one medley point. Each player's stats are then
		/// added to the totals. A player not in the constructor's list makes the dictionary lookup
		/// throw KeyNotFoundException.
		/// </summary>
		public static void OnMatchEnded(MatchBase matchBase)
		{
			foreach (var winningPlayer in matchBase.Winner.PlayerList)
			{
				winningPlayer.MedleyScore.Value++;
			}

			for (int i = 0; i < matchBase.Players.Count; i++)
			{
				var player = matchBase.Players[i];
				var stats = _statsByPlayerNumber[player.PlayerNumber];

				stats.Kills.AddRange(player.Kills);
				stats.Deaths += player.Deaths;
				stats.Goals += player.Goals;
				stats.HexesCast += player.HexesCast;
				stats.HexesHit += player.HexesHit;
				stats.TotalChickensEaten += player.TotalChickensEaten;
			}
		}

		/// <summary>
		/// Replaces each player's last sub-match values with the medley totals. Kills receives the
		/// accumulated list object itself.
		/// </summary>
		public static void SetFinalPlayerStats(List<Player> players)
		{
			for (int i = 0; i < players.Count; i++)
			{
				var player = players[i];
				var stats = _statsByPlayerNumber[player.PlayerNumber];

				player.Kills = stats.Kills;
				player.Deaths = stats.Deaths;
				player.Goals = stats.Goals;
				player.HexesCast = stats.HexesCast;
				player.HexesHit = stats.HexesHit;
				player.TotalChickensEaten = stats.TotalChickensEaten;
			}
		}

		/// <summary>
		/// Blocks a team mode while any player is one point from the limit; for example, with limit
		/// 4 a player on 3 blocks it. Merlinball then needs only an even player count, because it
		/// returns before the check for at least 4 players that other team modes need.
		/// </summary>
		private static bool AllowMatchGivenPlayers(List<Player> players, MatchInfo matchInfo)
		{
			// If there is a team about to win, don't allow a team match
			if (matchInfo.MatchTypeEnum.IsTeam())
			{
				int playersOnTeamPointAwayFromWinning = 0;
				for (int i = 0; i < players.Count; i++)
				{
					var player = players[i];
					if (player.MedleyScore.Value == _scoreLimit - 1)
					{
						playersOnTeamPointAwayFromWinning++;
					}
				}

				if (playersOnTeamPointAwayFromWinning > 0)
				{
					return false;
				}
			}

			if (matchInfo.MatchTypeEnum == MatchType.Merlinball)
			{
				return players.Count % 2 == 0;
			}

			if (matchInfo.MatchTypeEnum.IsTeam())
			{
				return players.Count >= 4 && players.Count % 2 == 0;
			}

			return true;
		}

		public static bool IsLastMatch(List<Player> playerList)
		{
			for (int i = 0; i < playerList.Count; i++)
			{
				if (playerList[i].MedleyScore.IsAtMax)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rates each player as kills + chickens eaten × 0.3 (truncated) + goals + HexAccuracy × 10
		/// (truncated), then scales the given player against the best on a 0–10 scale. For example,
		/// best 20 and player 10 gives 5. Max(1, …) avoids dividing by zero when every rating is 0,
		/// and a player missing from the array gets 0.
		/// </summary>
		public static int CalculateCoolness(Player[] players, Player player)
		{
			int maxStats = 0;
			int currentPlayerStats = 0;

			for (int i = 0; i < players.Length; i++)
			{
				var p = players[i];
				var stats = p.Kills.Count + (int)(p.TotalChickensEaten * 0.3f) + p.Goals + (int)(p.HexAccuracy * 10);
				if (stats > maxStats)
				{
					maxStats = stats;
				}

				if (p == player)
				{
					currentPlayerStats = stats;
				}
			}

			return (int)(((float)currentPlayerStats / Mathf.Max(1, maxStats)) * 10f);
		}

		/// <summary>
		/// The entries are shared instances, so resetting them here restarts and reshuffles the egg
		/// cycle for each new medley before the outer list is shuffled.
		/// </summary>
		private static List<MatchInfo> GetRandomizedMatchList()
		{
			foreach (var matchInfo in _possibleMatches)
			{
				matchInfo.Reset();
			}

			return _possibleMatches.Shuffle();
		}
	}
}
