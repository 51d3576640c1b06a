// Replacement of InControl's PlayerActionSet: a player's actions, updated each frame by InputManager from
// their bindings on the set's Device (the device in use when none is set) until the set is destroyed.
using System.Collections.Generic;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();
        private readonly List<PlayerOneAxisAction> axes = new List<PlayerOneAxisAction>();

        protected PlayerActionSet()
        {
            InputManager.AddActionSet(this);
        }

        public InputDevice Device { get; set; }

        /// <summary>While false, the set's actions read as let go.</summary>
        public bool Enabled { get; set; } = true;

        public void Destroy()
        {
            InputManager.RemoveActionSet(this);
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            PlayerAction action = new PlayerAction(name);
            actions.Add(action);
            return action;
        }

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            PlayerOneAxisAction axis = new PlayerOneAxisAction(negativeAction, positiveAction);
            axes.Add(axis);
            return axis;
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
        }

        internal void Update()
        {
            InputDevice device = Device ?? InputManager.ActiveDevice;
            foreach (PlayerAction action in actions)
                if (Enabled)
                    action.Update(device);
                else
                    action.CommitWithValue(0f);
            foreach (PlayerOneAxisAction axis in axes)
                axis.Update();
        }
    }
}
