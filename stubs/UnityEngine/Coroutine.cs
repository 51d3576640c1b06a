// Plain stand-ins for Unity's coroutine types. A coroutine runs to its first yield when started; the frame runner
// resumes it as the engine does: after Update for null, WaitForSeconds and a finished nested routine,
// after the fixed step for WaitForFixedUpdate.
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>True while a coroutine that yielded this must not resume yet.</summary>
        internal virtual bool KeepWaiting { get { return false; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal string methodName;
        private object _waitingFor;
        private float _resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal override bool KeepWaiting { get { return !done; } }

        /// <summary>True when the routine may go on in this phase of the frame (the fixed step or the update).</summary>
        internal bool Ready(bool fixedStep)
        {
            if (done || (_waitingFor is WaitForFixedUpdate) != fixedStep)
                return false;
            if (_waitingFor is WaitForSeconds)
                return Time.time >= _resumeAt;
            return !(_waitingFor is YieldInstruction y && y.KeepWaiting);
        }

        /// <summary>Runs the routine up to its next yield, or to its end.</summary>
        internal void Step()
        {
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                FrameRunner.Report(e, owner);
                more = false;
            }
            if (!more)
            {
                owner.coroutines.Remove(this);
                done = true;
                return;
            }
            _waitingFor = routine.Current;
            if (_waitingFor is IEnumerator nested)
                _waitingFor = owner.StartCoroutine(nested);
            else if (_waitingFor is WaitForSeconds seconds)
                _resumeAt = Time.time + seconds.seconds;
        }
    }
}
