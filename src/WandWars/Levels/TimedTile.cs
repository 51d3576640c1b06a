/*
 * A tile that loops through Off, TransitionToOn, On and TransitionToOff, in that order. Each state
 * runs its own coroutine, waits that state's time and then calls SetState with the next state.
 * SetState stops every running coroutine on the tile before starting the new one, so only one
 * state routine runs at a time. The tile blocks movement only while On. Pathfinding is asked to
 * refresh this tile when it enters On and when it leaves On, which are the two moments its
 * passability changes. Subclasses override the state coroutines to change visuals.
 */
using System.Collections;
using UnityEngine;
using Staple;

namespace WandWars
{
    public class TimedTile : Tile
    {
        #region Types
        public enum TimedTileState
        {
            Off,
            TransitionToOn,
            TransitionToOff,
            On
        }
        #endregion

        public GameObject OffObject;
        public GameObject OnObject;

        [Header("Timings")]
        public float StartDelay = 0;

        public float OffTime = 2f;
        public float OnTime = 2f;

        [Header("Transitions")]
        public float TransitionToOnTime = 1f;
        public float TransitionToOffTime = 1f;

        /// <summary>
        /// This field sets the state the cycle resumes from when the tile is enabled. It also
        /// decides IsPassable.
        /// </summary>
        public TimedTileState State = TimedTileState.Off;

        protected Staple.SpriteAnimator animator;

        /// <summary>
        /// SetState returns the started coroutine. It returns null only for a value outside the
        /// four enum members.
        /// </summary>
        public Coroutine SetState(TimedTileState state)
        {
            // Any pending state routine is stopped here, so a manual call interrupts the current
            // wait instead of running alongside it. When a state routine calls this at its end, it
            // stops itself, which is harmless because nothing follows the call.
            StopAllCoroutines();

            State = state;

            switch (state)
            {
                case TimedTileState.Off:
                    return StartCoroutine(OffAsync());

                case TimedTileState.TransitionToOn:
                    return StartCoroutine(TransitionToOnAsync());

                case TimedTileState.TransitionToOff:
                    return StartCoroutine(TransitionToOffAsync());

                case TimedTileState.On:
                    return StartCoroutine(OnAsync());
            }

            return null;
        }

        protected virtual IEnumerator OffAsync()
        {
            animator.Play("idle");

            OnObject.SetActive(false);

            // The whole cycle lasts OffTime + TransitionToOnTime + OnTime + TransitionToOffTime.
            // With the defaults that is 2 + 1 + 2 + 1 = 6 seconds.
            yield return new WaitForSeconds(OffTime);

            SetState(TimedTileState.TransitionToOn);
        }

        protected virtual IEnumerator TransitionToOnAsync()
        {
            animator.Play("transition_to_on");
            yield return new WaitForSeconds(TransitionToOnTime);

            SetState(TimedTileState.On);
        }
        protected virtual IEnumerator OnAsync()
        {
            OnObject.SetActive(true);
            // The tile turns impassable here, so pathfinding is told to refresh it.
            SingletonBehaviour<Pathfinding>.Instance.QueueTileUpdate(this);

            yield return new WaitForSeconds(OnTime);

            SetState(TimedTileState.TransitionToOff);
        }

        protected virtual IEnumerator TransitionToOffAsync()
        {
            animator.Play("transition_to_off");

            OnObject.SetActive(false);
            // IsPassable turns true from this state onward, so the refresh is queued at the start
            // of the transition rather than after it.
            SingletonBehaviour<Pathfinding>.Instance.QueueTileUpdate(this);

            yield return new WaitForSeconds(TransitionToOffTime);

            SetState(TimedTileState.Off);
        }

        #region Monobehaviour
        protected virtual void Awake()
        {
            // The animator is found under OffObject, so every state animation plays on the off
            // graphic.
            animator = OffObject.GetComponentInChildren<Staple.SpriteAnimator>();
            OnObject.AddComponent<Staple.TopDown2DSorter>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The cycle starts StartDelay + 3 seconds after enabling. With StartDelay 0 that is 3
            // seconds. Different StartDelay values offset tiles from one another.
            this.ExecuteAfter(StartDelay + 3f, () =>
            {
                SetState(State);
            });
        }

        public override bool IsPassable()
        {
            // The tile is passable in Off, TransitionToOn and TransitionToOff, and blocks only in
            // On.
            return State != TimedTileState.On;
        }
        #endregion
    }
}
