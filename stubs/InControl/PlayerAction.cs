// Replacement of InControl's PlayerAction: a named action of a player, pressed as far as the strongest of its
// bindings each frame.
using System.Collections.Generic;

namespace InControl
{
    public class PlayerAction : OneAxisInputControl
    {
        private readonly List<BindingSource> bindings = new List<BindingSource>();

        internal PlayerAction(string name)
        {
            Name = name;
        }

        internal readonly string Name;

        public void AddDefaultBinding(InputControlType control)
        {
            bindings.Add(new DeviceBindingSource(control));
        }

        public void AddBinding(BindingSource binding)
        {
            bindings.Add(binding);
        }

        internal void Update(InputDevice device)
        {
            float value = 0f;
            foreach (BindingSource binding in bindings)
            {
                float bound = binding.GetValue(device);
                if (bound > value)
                    value = bound;
            }
            CommitWithValue(value);
        }
    }
}
