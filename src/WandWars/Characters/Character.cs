/*
 * Holds one character's serialized data (art, prefabs, lines, skins, campaign placement) and
 * derives its short name, whether it is locked, and whether its campaign is open from the player's
 * saved progress.
 */
using System.Linq;
using Staple;
using UnityEngine;

namespace WandWars
{
    [System.Serializable]
    public class Character
    {
        public string Name;
        public bool HasCampaign;
        public bool IsNotPlayable;
        public int CampaignOrderIndex;
        public CampaignType CampaignType;
        public Color Color;
        public Sprite Portrait;
        public Sprite PortraitDeselected;
        public Sprite HUDPortrait;
        public Sprite BigPortrait;
        public Sprite TrialsPortrait;
        public Sprite LeaderboardPortrait;
        public GameObject Prefab;
        public GameObject GhostPrefab;
        public string CampaignCompletionText;
        [TextArea]
        public string LongDescription;
        public string[] Taunts;
        public string[] ChristmasTaunts;
        public string[] Greetings;
        public string[] Farewells;
        public CharacterSkin ChristmasSkin;
        public CharacterSkin[] Skins;

        public string ShortNameCapitalized
        {
            // Drops the first four characters of Name; a Name shorter than four characters throws.
            get { return Name.Substring(4); }
        }

        public string ShortName
        {
            get { return Name.Substring(4).ToLower(); }
        }

        public bool Locked
        {
            get
            {
                // Characters marked not playable are locked no matter what progress says.
                if (IsNotPlayable)
                {
                    return true;
                }
                return !Game.Progress.IsUnlocked(ShortName.ToLower());
            }
        }

        public bool IsCampaignLocked()
        {
            // ToDictionary throws if two characters of this campaign type share a short name.
            var campaignCharacters = Game.GlobalResources.GetCharacters(true).Where(x => x.CampaignType == this.CampaignType).ToDictionary(x => x.ShortName);

            // Order indices 0 and 6 are never locked.
            if (CampaignOrderIndex == 0 || CampaignOrderIndex == 6)
            {
                return false;
            }

            var highestSoFar = -1;

            // A completion entry counts only if its value is non-empty, and entries for other
            // campaign types are skipped.
            var completed = Game.Progress.CampaignCompletion.Where(x => x.Value.Length > 0).ToArray();
            if (completed.Length > 0)
            {
                foreach (var completion in completed)
                {
                    if (!campaignCharacters.ContainsKey(completion.Key)) continue;
                    var orderIndex = campaignCharacters[completion.Key].CampaignOrderIndex;
                    if (orderIndex > highestSoFar)
                    {
                        highestSoFar = orderIndex;
                    }
                }
            }

            // Unlocks one step past the highest completed index: with nothing done, highestSoFar
            // is -1 and index 1 is locked; after index 2 is completed, index 3 opens and 4 stays
            // locked.
            return this.CampaignOrderIndex > highestSoFar + 1;
        }

        public bool Confirmed { get; set; }
    }

}
