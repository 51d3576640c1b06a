// Replacement of InControl's PlayerOneAxisAction: one axis made of two player actions (e.g. a menu's left and
// right), from -1 to 1, pressed either way past its threshold.
namespace InControl
{
    public class PlayerOneAxisAction : OneAxisInputControl
    {
        private readonly PlayerAction negative, positive;

        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
        {
            this.negative = negative;
            this.positive = positive;
            StateThreshold = 0.5f;
        }

        internal void Update()
        {
            CommitWithValue(positive.Value - negative.Value);
        }
    }
}
