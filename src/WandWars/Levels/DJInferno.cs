/*
 * A roaming powerup dispenser driven by coroutines named after DJState values. On level start it
 * picks a waypoint and begins moving. FixedUpdate steers the rigidbody toward random waypoints
 * while Moving and holds it still in every other state. After a random wait it announces either a
 * pyrotechnics spell cast as its own spell owner or an item dispense, then returns to Moving. On
 * level reset it jumps to a random spawn point, clears its speech bubble and idles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Staple;


namespace WandWars {
    [RequireComponent(typeof(Rigidbody2D))]
    public class DJInferno : PowerupDispenser, ILevelResetHandler, ILevelStartHandler {
        public DJState State;
        public Transform CenterPoint;
        public Transform[] SpawnPoints;
        public Transform[] WayPoints;

        public Spell PyrotechnicsSpell;
        public CharacterSpeechBubble CharSpeechBubble;

        public string[] PyrotechnicsText; 
        public string[] ItemDispenseText;
        public Color SpellColor;
        public GameObject DangerComponent;


        public AudioClip PyrotechnicsSound;
        public AudioClip[] DispenseSounds;
        

        [Header("Pyrotechnics")]
        public string PyrotechnicsAnimationName = "pyrotechnics";
        public float PyrotechnicsChance = .4f;


        public float MinActionInterval = 5f;
        public float MaxActionInterval = 20f;

        public float Speed = 5f;

        private Rigidbody2D rigidbody2D;
        private SpellOwner spellOwner;
        private List<LethalTile> lethalTiles;
        private Transform currentWayPoint;

        public event System.Action<DJState> StateChanged;

        protected override void Awake() {
            base.Awake();
            this.rigidbody2D = GetComponent<Rigidbody2D>();
            CharSpeechBubble.SetFollowTransform(CenterPoint);
            CharSpeechBubble.ClampToViewport = true;
            // A separate owner for spells the DJ casts itself, coloured with SpellColor.
            spellOwner = new SpellOwner();
            spellOwner.Color = SpellColor;
            currentWayPoint = WayPoints.PickRandom();
        }

        private void OnEnable() {
            Level.AddResetable(this);
            Level.AddStartHandler(this);
        }

        private void OnDisable() {
            Level.RemoveResetable(this);
            Level.RemoveStartHandler(this);
        }

        private void FixedUpdate() {
            if (State == DJState.Moving) {
                // Within 0.3 units of the waypoint it picks a new one at random, which may be the
                // same one.
                if (Vector2.Distance(transform.position, currentWayPoint.position) < .3f) {
                    currentWayPoint = WayPoints.PickRandom();
                }
                // The body is dynamic only while moving; in every other state it is kinematic and
                // at rest.
                rigidbody2D.isKinematic = false;
                rigidbody2D.velocity = Speed * transform.GetDirection2D(currentWayPoint);
            } else {
                rigidbody2D.isKinematic = true;
                rigidbody2D.velocity = Vector2.zero;
            }
        }

        /// <summary>
        /// Starts the coroutine whose method name equals the enum value's name, so each DJState
        /// needs a matching IEnumerator method in this class. StopAllCoroutines first ends the
        /// previous state's coroutine, including the one that is calling SetState.
        /// </summary>
        public Coroutine SetState(DJState state) {
            this.State = state;
            StopAllCoroutines();
            if (StateChanged != null) {
                StateChanged(state);
            }
            return StartCoroutine(State.ToString());
        }

        IEnumerator Idle() {
            if (DangerComponent != null)
                DangerComponent.SetActive(false);
            animator.Play("idle");
            yield break;
        }

        IEnumerator Moving() {
            if (DangerComponent != null)
                DangerComponent.SetActive(false);
            animator.Play("idle");
            // Waits a random time between the two interval bounds. With PyrotechnicsChance at 0.4,
            // about two in five actions are pyrotechnics.
            yield return new WaitForSeconds(Random.Range(MinActionInterval, MaxActionInterval));

            if (Random.value < PyrotechnicsChance) {
                // The line is fully spoken before the state changes.
                yield return CharSpeechBubble.Speech.Say(PyrotechnicsText.PickRandom());
                SetState(DJState.Pyrotechnics);
            } else {
                if (DangerComponent != null)
                    DangerComponent.SetActive(true);
                yield return CharSpeechBubble.Speech.Say(ItemDispenseText.PickRandom());
                SetState(DJState.Dispensing);
            }
        }

        IEnumerator Dispensing() {
            if (DangerComponent != null)
                DangerComponent.SetActive(false);
            animator.Play("dispensing");
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(DispenseSounds.PickRandom(), transform.position);
            // The effect starts 0.1 s before the dispensing clip ends, just ahead of Dispense.
            this.ExecuteAfter(animator.CurrentClip.Length - 0.1f, () => DispenseEffect.Play());
            yield return new WaitForSeconds(animator.CurrentClip.Length);
            Dispense();

            animator.Play("transition_to_idle");
            yield return new WaitForSeconds(animator.CurrentClip.Length);
            SetState(DJState.Moving);
        }

        IEnumerator Pyrotechnics() {
            animator.Play(PyrotechnicsAnimationName);
            SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(PyrotechnicsSound, transform.position);
            this.ExecuteAfter(animator.CurrentClip.Length - 0.1f, () => DispenseEffect.Play());
            yield return new WaitForSeconds(animator.CurrentClip.Length);
            // Spawned at the centre point and attributed to the DJ's own spell owner created in
            // Awake.
            Spell spell = Staple.Scene.InstantiateInScene<Spell>(PyrotechnicsSpell, CenterPoint.position, Quaternion.identity);
            spell.Owner = spellOwner;
            spell.Cast();
            if (DangerComponent != null)
                DangerComponent.SetActive(false);
            animator.Play("transition_to_idle");
            yield return new WaitForSeconds(animator.CurrentClip.Length);
            SetState(DJState.Moving);

        }

        public void OnLevelReset() {
            if (SpawnPoints.Length > 0) {
                // Subtracts the centre point's local offset, scaled by the x scale, so that
                // CenterPoint rather than the pivot lands on the spawn point.
                transform.position = SpawnPoints.PickRandom().position - CenterPoint.localPosition * transform.localScale.x;
            }
            CharSpeechBubble.Speech.StopAllCoroutines();
            CharSpeechBubble.Speech.Hide();
            SetState(DJState.Idle);
        }


        public void OnLevelStart() {
            currentWayPoint = WayPoints.PickRandom();
            this.SetState(DJState.Moving);
        }

        public enum DJState {
            Idle,
            Moving,
            Dispensing,
            Pyrotechnics
        }
    }
}
