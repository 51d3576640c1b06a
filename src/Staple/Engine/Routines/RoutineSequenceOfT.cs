/*
 * Steps run in order as one coroutine once Start is called. Each step is built from the target
 * only when its turn comes, so it reads the target's state at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Staple
{
    // Steps run one after another on a target once started: routines made from the target, actions on it and waits.
    public class RoutineSequence<T> where T : Component
    {
        private readonly T target;
        private readonly List<Func<T, IEnumerator>> steps = new List<Func<T, IEnumerator>>();
        private MonoBehaviour runner;
        private Coroutine coroutine;

        public RoutineSequence(T target)
        {
            this.target = target;
        }

        public void Add(Func<T, IEnumerator> routine)
        {
            steps.Add(routine);
        }

        public void Add(Action<T> action)
        {
            steps.Add(t =>
            {
                action(t);
                // A null routine makes Run go straight to the next step without yielding a frame.
                return null;
            });
        }

        public void AddWait(float seconds)
        {
            steps.Add(t => Wait(seconds));
        }

        public void Start()
        {
            // The target itself runs the sequence when it is a MonoBehaviour; otherwise a
            // RoutineHelper on its object runs it.
            runner = MonoBehaviourExtensions.GetRunner(target);
            coroutine = runner.StartCoroutine(Run());
        }

        public void Stop()
        {
            // Before Start there is no runner, so Stop does nothing.
            if (runner != null)
                runner.StopCoroutine(coroutine);
        }

        private IEnumerator Run()
        {
            foreach (Func<T, IEnumerator> step in steps)
            {
                IEnumerator routine = step(target);
                while (routine != null && routine.MoveNext())
                    yield return routine.Current;
            }
        }

        private static IEnumerator Wait(float seconds)
        {
            yield return new WaitForSeconds(seconds);
        }
    }
}
