/*
 * On wake, picks the Duo leaderboard when there is more than one arcade player and Solo otherwise.
 * Shows that board's best score and trial number, and hides itself when the score is not above
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class HighScoreDisplay : MonoBehaviour
    {
        public Text HighestScorePoints;
        public Text HighestScoreTrialNumber;

        private void Awake()
        {
            var lb = ArcadeDirector.Players.Count > 1 ? LeaderboardType.Duo : LeaderboardType.Solo;
            var rank = Game.ScoreSave.GetHighScore(lb);

            //hide if no high score
            gameObject.SetActive(rank.Score > 0);
            
            HighestScorePoints.text = rank.Score.ToString();
            HighestScoreTrialNumber.text = rank.TrialNumber.ToString();
        }
    }
}
