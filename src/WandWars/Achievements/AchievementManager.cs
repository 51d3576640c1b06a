/*
 * Keeps achievement completion in Game.Progress. It registers itself as a game component on Awake,
 * and in OnStart it rebuilds achievements from campaign completion data. CompleteAchievement marks
 * a single achievement and saves at once unless the caller chooses to batch saves. The other
 * IGameComponent callbacks are empty.
 */
using UnityEngine;
using WandWars;
using Staple;

namespace WandWars
{
    public class AchievementManager : SingletonBehaviour<AchievementManager>, IGameComponent
    {

        #region Unity
        protected override void Awake()
        {
            base.Awake();
            // Registration is what makes the game call OnStart, which triggers SyncAchievements.
            Game.IGameComponents.Add(this);
        }
        #endregion

        #region Methods
        public void CompleteAchievement(AchievementID achievementID, bool manualSave = false)
        {
            // Only an achievement that is not yet complete is written, so repeated calls do not
            // save again.
            bool achievementChanged = !Game.Progress.IsAchievementComplete(achievementID);

            if (achievementChanged)
            {
                Game.Progress.SetAchievementCompletion(achievementID, true);
                // With manualSave true, the change stays unsaved until the caller invokes
                // Game.Progress.Save.
                if (!manualSave)
                {
                    Game.Progress.Save();
                }
            }
        }

        /// <summary>
        /// Restores achievements from campaign completion, e.g. after player prefs were cleared.
        /// </summary>
        public void SyncAchievements()
        {
            foreach (var campaign in Game.Progress.CampaignCompletion)
            {
                // Only campaigns whose completion array has at least one entry unlock their
                // achievement.
                if (campaign.Value.Length > 0)
                {
                    // The enum name is built from the campaign key. For example, key "Dark Tower"
                    // becomes "THE_DARK_TOWER", matched without regard to case. Enum.Parse throws
                    // ArgumentException when no AchievementID has that name.
                    var achievementToUnlock = (AchievementID)System.Enum.Parse(typeof(AchievementID), "THE_" + campaign.Key.ToUpper().Replace(' ', '_'), true);
                    // SyncAchievements does not save itself, so these flags persist only when
                    // something else later saves Game.Progress.
                    Game.Progress.SetAchievementCompletion(achievementToUnlock, true);
                }
            }
        }

        #endregion

        #region IGameComponent
        GameObject IGameComponent.gameObject { get { return gameObject; } }
        public void OnBeforeSceneChanged()
        {
        }

        public void OnGameStateChanged(Staple.GameState state)
        {
        }

        public void OnSceneChanged()
        {
        }

        public void OnStart()
        {
            SyncAchievements();
        }

        public virtual void OnNextStateTransitionStarted(Staple.GameState state)
        {
        }
        #endregion
    }
}
