/*
 * Persistent player progress saved through SaveFile: unlocked content, completed campaign
 * difficulties, per-campaign session saves and achievement flags. InitializeDefaults fills missing
 * collections and merges in defaults and newly added campaigns, so the other methods can rely on
 * each collection existing. Unlocks come from comparing UnlockPoints against the global unlock
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

namespace WandWars
{
	[Serializable]
	[fsObject]
	public class GameProgress : SaveFile<GameProgress>
	{
		public List<string> UnlockedContent;
		public Dictionary<string, CampaignDifficulty[]> CampaignCompletion;
		public Dictionary<string, Dictionary<CampaignDifficulty, CampaignSession>> CampaignSave;
		[System.Runtime.Serialization.OptionalField] // don't reset user's save data upon update
		public Dictionary<AchievementID, bool> AchievementCompletion;
		
		public int UnlockPoints;
		
		public override void InitializeDefaults()
		{
			if(UnlockedContent == null)
			{
				UnlockedContent = new List<string>();
			}
			
			// Default content is merged in without removing anything the save already holds.
			foreach(string s in Game.GlobalResources.DefaultUnlockedContent)
			{
				if(!UnlockedContent.Contains(s))
				{
					UnlockedContent.Add(s); // adds anything new
				}
				
				// Saves holding "pumpkin" also receive "scarecrow"; the check runs on each pass
				// but adds the entry at most once.
				if(UnlockedContent.Contains("pumpkin") && !UnlockedContent.Contains("scarecrow"))
				{
					UnlockedContent.Add("scarecrow");
				}
			}
			
			if(CampaignCompletion == null)
			{
				CampaignCompletion = new Dictionary<string, CampaignDifficulty[]>();
			}
			
			if(CampaignSave == null)
			{
				CampaignSave = new Dictionary<string, Dictionary<CampaignDifficulty, CampaignSession>>();
			}
			
			// Add any new campaigns
			foreach(Character character in Game.GlobalResources.GetCharacters(true))
			{
				if(character.HasCampaign)
				{
					if(!CampaignCompletion.ContainsKey(character.ShortName))
					{
						CampaignCompletion.Add(character.ShortName, new CampaignDifficulty[0]);
					}
					
					if(!CampaignSave.ContainsKey(character.ShortName))
					{
						CampaignSave.Add(character.ShortName, new Dictionary<CampaignDifficulty, CampaignSession>());;
					}
				}
				else
				{
					// Characters without a campaign lose their completion entry, but any existing
					// session saves stay.
					CampaignCompletion.Remove(character.ShortName);
				}
			}
			
			if(AchievementCompletion == null)
			{
				AchievementCompletion = new Dictionary<AchievementID, bool>();
			}
		}
		
		public bool Unlock(string id)
		{
			if(!UnlockedContent.Contains(id))
			{
				UnlockedContent.Add(id);
				
				return true;
			}
			
			return false;
		}
		
		public List<UnlockItem> UpdateAndGetUnlocks()
		{
			List<UnlockItem> newUnlocks = new List<UnlockItem>();
			
			// Unlocks are ordered by cost, so newly unlocked items come back cheapest first;
			// Unlock returns false for items already held, so those are skipped.
			foreach(UnlockItem item in Game.GlobalResources.Unlocks.OrderBy(x => x.PointsToUnlock))
			{
				if(UnlockPoints >= item.PointsToUnlock && Unlock(item.ID))
				{
					newUnlocks.Add(item);
				}
			}
			
			return newUnlocks;
		}
		
		public CampaignSession GetCampaignSession(string campaignID, CampaignDifficulty difficulty)
		{
			Dictionary<CampaignDifficulty, CampaignSession> difficultySaves = null;
			
			CampaignSession save = null;
			
			// A known campaign stores a new session on first request, so later calls return the
			// same object. An unknown campaign gets a fresh session that is not stored.
			if(CampaignSave.TryGetValue(campaignID, out difficultySaves))
			{
				if(!CampaignSave[campaignID].TryGetValue(difficulty, out save))
				{
					save = new CampaignSession() { CampaignID = campaignID, CampaignDifficulty = difficulty };
					
					CampaignSave[campaignID].Add(difficulty, save);
				}
			}
			else
			{
				save = new CampaignSession() { CampaignID = campaignID, CampaignDifficulty = difficulty };
			}
			
			return save;
		}

		public bool IsUnlocked(string id)
		{
			// With DisableXP set, every id counts as unlocked, though UnlockedContent is
			// unchanged.
			if(Game.Settings.DisableXP == true) // Unlock all
			{
				return true;
			}
			
			return UnlockedContent.Contains(id);
		}

		public bool IsAchievementComplete(AchievementID achievementID)
		{
			bool value = false;
			AchievementCompletion.TryGetValue(achievementID, out value);
			
			return value;
		}
		
		public void SetAchievementCompletion(AchievementID achievementID, bool value)
		{
			bool currentValue = false;
			
			// Adds the flag if missing, otherwise overwrites it.
			if(!AchievementCompletion.TryGetValue(achievementID, out currentValue))
			{
				AchievementCompletion.Add(achievementID, value);
			}
			else
			{
				AchievementCompletion[achievementID] = value;
			}
		}
	}
}
