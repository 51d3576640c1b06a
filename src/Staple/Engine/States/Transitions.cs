using System.Collections.Generic;

namespace Staple
{
    // The transitions of the running game; each one adds itself when it wakes and removes itself when destroyed.
    public static class Transitions
    {
        private static readonly List<ITransition> transitions = new List<ITransition>();

        public static void Add(ITransition transition)
        {
            transitions.Add(transition);
        }

        public static void Remove(ITransition transition)
        {
            transitions.Remove(transition);
        }

        public static ITransition GetTransitionOfType(TransitionType type)
        {
            return transitions.Find(t => t.TransitionType == type);
        }
    }
}
