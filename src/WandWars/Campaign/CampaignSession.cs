/*
 * Serializable progress for one campaign and difficulty; Reset clears level, points and time,
 * keeping identifiers.
 */
using System;

namespace WandWars
{
	[Serializable]
	public class CampaignSession
	{
		public string CampaignID;
		public CampaignDifficulty CampaignDifficulty;
		public int LevelIndex;
		public int Points;
		public float Time;
		
		public void Reset()
		{
			LevelIndex = 0;
			Points = 0;
			Time = 0;
		}
	}
}
