/*
 * Saved high scores for the solo and two-player leaderboards, each list used as a single record at
 * index 0. InitializeDefaults creates missing lists and renames "pumpkin" character ids to
 * "scarecrow".
 */
using System;
using System.Collections.Generic;
using FullSerializer;

namespace WandWars
{
	[Serializable]
	[fsObject]
	public class GameScoreSave : SaveFile<GameScoreSave>
	{
		public List<WWRank> ScoreBoard; // solo high-scores
		[System.Runtime.Serialization.OptionalField] // don't reset user's save data upon update
		public List<WWRank> DuoScoreBoard; // coop high-scores
		
		public override void InitializeDefaults()
		{
			if(ScoreBoard == null)
			{
				ScoreBoard = new List<WWRank>();
			}
			
			if(DuoScoreBoard == null)
			{
				DuoScoreBoard = new List<WWRank>();
			}
			
			for(int i = 0; i < ScoreBoard.Count; i++)
			{
				if(ScoreBoard[i].CharacterID == "pumpkin")
				{
					// Read, change and write back, so the list entry updates even if WWRank is a
					// value type.
					WWRank rank = ScoreBoard[i];
					rank.CharacterID = "scarecrow";
					ScoreBoard[i] = rank;
				}
			}
			
			for(int i = 0; i < DuoScoreBoard.Count; i++)
			{
				if(DuoScoreBoard[i].CharacterID == "pumpkin")
				{
					WWRank rank = DuoScoreBoard[i];
					rank.CharacterID = "scarecrow";
					DuoScoreBoard[i] = rank;
				}
				
				// Two-player entries carry a second character id that needs the same rename.
				if(DuoScoreBoard[i].SecondCharacterID == "pumpkin")
				{
					WWRank rank = DuoScoreBoard[i];
					rank.SecondCharacterID = "scarecrow";
					DuoScoreBoard[i] = rank;
				}
			}
		}

		public void InsertScore(WWRank rank, LeaderboardType leaderboardType)
		{			
			if(leaderboardType == LeaderboardType.Solo) // Single Player LeaderBoard
			{
				// An empty board gets the rank appended, then slot 0 is assigned. Otherwise the
				// current entry is replaced without comparing scores.
				if(ScoreBoard.Count <= 0)
				{
					ScoreBoard.Add(rank);
				}
				
				ScoreBoard[0] = rank;
			}
			else // Shared Player LeaderBoard
			{
				if(DuoScoreBoard.Count <= 0)
				{
					DuoScoreBoard.Add(rank);
				}
				
				DuoScoreBoard[0] = rank;
			}
		}
		
		public WWRank GetHighScore(LeaderboardType leaderboardType)
		{
			if(leaderboardType == LeaderboardType.Solo)
			{
				// An empty board yields a default WWRank rather than throwing.
				if(ScoreBoard.Count <= 0)
					return new WWRank();
				else
					return ScoreBoard[0];
			}
			else
			{
				if(DuoScoreBoard.Count <= 0)
					return new WWRank();
				else
					return DuoScoreBoard[0];
			}
		}
	}
}
