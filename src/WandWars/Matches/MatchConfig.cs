/*
 * Sorts MatchType values into rule families (team, round-based, goal-based, out-based, ball,
 * Eggnarok, skippable, no score reset) and maps them to and from display names, while MatchConfig
 * holds the settings a match is built with. Each predicate is a plain equality test, so a value
 * not named in one returns false, except in IsSkippable, which is written as exclusions.
 * MatchConfig.IsEggnarok combines the medley flag with IsPartOfEggnarok, so an egg mode played
 * inside a medley does not count as Eggnarok.
 */
using System;
using UnityEngine;

namespace WandWars
{
	public static class MatchTypeExtensions
	{
		public static bool IsTeam(this MatchType matchType)
		{
			return matchType == MatchType.Merlinball ||
				matchType == MatchType.TeamDeathmatch ||
				matchType == MatchType.TeamHexout;
		}

		/// <summary>
		/// Written as a list of exclusions, so any value not listed, such as Deathmatch, Tutorial
		/// or Medley, returns true.
		/// </summary>
		public static bool IsSkippable(this MatchType matchType)
		{
			return matchType != MatchType.Merlinball &&
				matchType != MatchType.Hexout &&
				matchType != MatchType.TeamHexout &&
				matchType != MatchType.KingOfTheCoop &&
				matchType != MatchType.HenHunt;
		}

		public static bool IsPartOfEggnarok(this MatchType matchType)
		{
			return matchType == MatchType.Eggnarok ||
				matchType == MatchType.HenHunt ||
				matchType == MatchType.LastHenStanding ||
				matchType == MatchType.KingOfTheCoop;
		}

		/// <summary>
		/// True for the three hen modes and Spellstorm; Eggnarok itself is not in the list and
		/// returns false.
		/// </summary>
		public static bool DoesntRequireScoreReset(this MatchType matchType)
		{
			return matchType == MatchType.HenHunt ||
				matchType == MatchType.LastHenStanding ||
				matchType == MatchType.KingOfTheCoop ||
				matchType == MatchType.Spellstorm;
		}

		public static bool IsRoundBased(this MatchType matchType)
		{
			return matchType == MatchType.Deathmatch ||
				matchType == MatchType.TeamDeathmatch ||
				matchType == MatchType.HenHunt ||
				matchType == MatchType.LastHenStanding ||
				matchType == MatchType.KingOfTheCoop;
		}

		public static bool IsGoalBased(this MatchType matchType)
		{
			return matchType == MatchType.Merlinball;
		}

		public static bool IsOutBased(this MatchType matchType)
		{
			return matchType == MatchType.Hexout || matchType == MatchType.TeamHexout;
		}

		public static bool HasBall(this MatchType matchType)
		{
			return matchType == MatchType.Merlinball ||
				matchType == MatchType.TeamDeathmatch ||
				matchType == MatchType.Deathmatch;
		}

		/// <summary>
		/// Any value without a case here, for example Tutorial, gets String.Empty.
		/// </summary>
		public static string ToHumanName(this MatchType matchType)
		{
			if (matchType == MatchType.Deathmatch)
			{
				return "Arcane Arena";
			}
			if (matchType == MatchType.TeamDeathmatch)
			{
				return "Team Arena";
			}
			if (matchType == MatchType.Merlinball)
			{
				return "Merlinball";
			}
			if (matchType == MatchType.Hexout)
			{
				return "Hexout";
			}
			if (matchType == MatchType.TeamHexout)
			{
				return "Team Hexout";
			}
			if (matchType == MatchType.Eggnarok)
			{
				return "Eggnarok";
			}
			if (matchType == MatchType.LastHenStanding)
			{
				return "Last Hen Standing";
			}
			if (matchType == MatchType.HenHunt)
			{
				return "Hen Hunt";
			}
			if (matchType == MatchType.KingOfTheCoop)
			{
				return "King Of The Coop";
			}
			if (matchType == MatchType.Spellstorm)
			{
				return "Spellstorm";
			}
			if (matchType == MatchType.Medley)
			{
				return "Medley";
			}
			return String.Empty;
		}

		/// <summary>
		/// The receiver value is ignored and only name decides the result. ToLower makes the match
		/// case-insensitive, and a null name throws there. The hen modes have no entry, so "hen
		/// hunt" falls through like any unknown name.
		/// </summary>
		public static MatchType FromHumanName(this MatchType matchType, string name)
		{
			name = name.ToLower();
			if (name == "arcane arena")
			{
				return MatchType.Deathmatch;
			}
			if (name == "team arena")
			{
				return MatchType.TeamDeathmatch;
			}
			if (name == "merlinball")
			{
				return MatchType.Merlinball;
			}
			if (name == "hexout")
			{
				return MatchType.Hexout;
			}
			if (name == "team hexout")
			{
				return MatchType.TeamHexout;
			}
			if (name == "eggnarok")
			{
				return MatchType.Eggnarok;
			}
			if (name == "spellstorm")
			{
				return MatchType.Spellstorm;
			}
			if (name == "medley")
			{
				return MatchType.Medley;
			}
			// Tutorial is the fallback for every name not matched above.
			return MatchType.Tutorial;
		}
	}

	public class MatchConfig
	{
		/// <summary>
		/// Defaults are a score limit of 4, normal ball speed, Deathmatch and bot difficulty 100.
		/// CurrentScore and SpellStormDifficulty start at 0, the flags at false and Loadout at
		/// null.
		/// </summary>
		public MatchConfig()
		{
			ScoreLimit = 4;
			this.BallSpeed = BallSpeed.Normal;
			this.MatchType = WandWars.MatchType.Deathmatch;
			BotDifficulty = 100;
		}

		public BallSpeed BallSpeed { get; set; }
		public int CurrentScore { get; set; }
		public int ScoreLimit { get; set; }
		public MatchType MatchType { get; set; }
		public int BotDifficulty { get; set; }
		public int SpellStormDifficulty { get; set; }

		public bool IsCampaign { get; set; }
		public bool IsMedleyMode { get; set; }
		/// <summary>
		/// For example, MatchType HenHunt with IsMedleyMode true gives false, and HenHunt alone
		/// gives true.
		/// </summary>
		public bool IsEggnarok
		{
			get { return !IsMedleyMode && this.MatchType.IsPartOfEggnarok(); }
		}

		public Loadout Loadout { get; set; }
	}
}
