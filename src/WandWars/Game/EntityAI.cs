using UnityEngine;

namespace WandWars
{
    // The AI of a computer-controlled entity: drives the entity's own AI component, giving a character without one
    // the common CharacterAI, and hands it the difficulty.
    public class EntityAI : MonoBehaviour
    {
        private CharacterAI characterAI;
        private PsychicAI psychicAI;
        private BubbleBossAI bubbleBossAI;

        private void Awake()
        {
            RefreshAIComponents();
        }

        public void RefreshAIComponents()
        {
            characterAI = GetComponent<CharacterAI>();
            psychicAI = GetComponent<PsychicAI>();
            bubbleBossAI = GetComponent<BubbleBossAI>();

            if (characterAI == null && psychicAI == null && bubbleBossAI == null && GetComponent<PlayerController>() != null)
            {
                characterAI = gameObject.AddComponent<CharacterAI>();
            }
        }

        public void SetDifficulty(float difficulty)
        {
            if (characterAI != null)
            {
                characterAI.Difficulty = difficulty;
            }
            if (psychicAI != null)
            {
                psychicAI.Difficulty = difficulty;
            }
            if (bubbleBossAI != null)
            {
                bubbleBossAI.Difficulty = difficulty;
            }
        }
    }
}
