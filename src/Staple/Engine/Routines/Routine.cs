using System.Collections;
using Staple.Effects;
using UnityEngine;

namespace Staple
{
    // A routine that runs from the moment it is made until its end, its owner's destruction or Stop. The
    // EffectsRunner runs it, unless it is asked to run on its owner (a MonoBehaviour), which also ends it when
    // the owner's object is deactivated.
    public class Routine
    {
        private readonly MonoBehaviour runner;
        private readonly Coroutine coroutine;

        public Routine(Component owner, IEnumerator routine, bool runOnOwner = false)
        {
            runner = runOnOwner ? (MonoBehaviour)owner : EffectsRunner.Instance;
            coroutine = runner.StartCoroutine(WhileOwned(owner, routine));
        }

        public static implicit operator Coroutine(Routine routine)
        {
            return routine.coroutine;
        }

        public void Stop()
        {
            runner.StopCoroutine(coroutine);
        }

        private static IEnumerator WhileOwned(Component owner, IEnumerator routine)
        {
            while (owner != null && routine.MoveNext())
                yield return routine.Current;
        }
    }
}
