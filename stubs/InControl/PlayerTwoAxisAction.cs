// Replacement of InControl's PlayerTwoAxisAction: two axes made of four player actions (e.g. a move).
namespace InControl
{
    public class PlayerTwoAxisAction
    {
        private readonly PlayerAction negativeX, positiveX, negativeY, positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            this.negativeX = negativeX;
            this.positiveX = positiveX;
            this.negativeY = negativeY;
            this.positiveY = positiveY;
        }

        public float X { get { return positiveX.Value - negativeX.Value; } }

        public float Y { get { return positiveY.Value - negativeY.Value; } }
    }
}
