using System.Collections;
using UnityEngine;

namespace Staple
{
    // A sequence on any component that starts with the given routines.
    public class RoutineSequence : RoutineSequence<Component>
    {
        public RoutineSequence(Component owner, params IEnumerator[] routines)
            : base(owner)
        {
            foreach (IEnumerator routine in routines)
                Add(c => routine);
        }
    }
}
