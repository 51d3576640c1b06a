/*
 * Drives PowerupDispenser as a state machine: while Idle, a hit from an object tagged Ball or an
 * ArcaneShot in Out mode moves it to Damaged, which counts the hit, waits DamageCooldown and
 * returns to Idle, or to Dispensing once HitsToDispense is reached. Dispensing either casts
 * DispenseSpell or drops loot, then animates back to Idle. Level reset parks it in Inactive and
 * level start makes it Idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
	public class StaticDispenser : PowerupDispenser, ILevelResetHandler, ILevelStartHandler
	{
		public enum DispenserState
		{
			Idle,
			Damaged,
			Dispensing,
			ShootingArcaneShot,
			Inactive
		}

        public DispenserState State;

		public float SpellChance = -1f;

		public Spell DispenseSpell;

		public AudioClip DispenseSound;

		public AudioClip DamagedSound;

        private SpellOwner spellOwner;

		public Color SpellOwnerColor = Color.white;

		protected override void Awake()
		{
			base.Awake();

			spellOwner = new SpellOwner() { Color = SpellOwnerColor };
		}

		/// <summary>
		/// Starts the coroutine whose method name equals the enum value's name, so renaming a state
		/// or its method breaks the lookup; stopping all coroutines first ends the previous state.
		/// </summary>
		public Coroutine SetState(DispenserState state)
		{
			State = state;
            StopAllCoroutines();

			return StartCoroutine(State.ToString());
		}

		protected virtual IEnumerator Inactive()
		{
            animator.Play("idle");

            yield break;
		}

		protected virtual IEnumerator Idle()
		{	
            animator.Play("idle");

			yield break;
		}

		private IEnumerator Damaged()
		{	
			currentHits++;

			animator.Play("damaged");

			Blink();

			// The third argument rises 0.1 per hit: 1.0 on the first hit, 1.9 on the tenth.
			SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(DamagedSound, transform.position, 0.9f + currentHits * 0.1f);

			CameraController.Camera.Shake(0.1f, 0.2f);

			// Only Idle reacts to collisions, so during this wait further hits are ignored.
			yield return new WaitForSeconds(DamageCooldown);

			if (currentHits < HitsToDispense)
			{
				// SetState is the last step, so its StopAllCoroutines ending this coroutine loses
				// nothing.
				SetState(DispenserState.Idle);
			}
			else
			{
				SetState(DispenserState.Dispensing);
			}
        }

        protected IEnumerator Dispensing()
		{
			currentHits = 0;
			
			animator.Play("dispensing");

			bool castingSpell = false;

			// A cast spell replaces the loot, the dispense effect and the dispense sound for this
			// cycle.
			if (RandomUtility.Roll(SpellChance))
			{
				var spell = Scene.InstantiateInScene<Spell>(DispenseSpell, DispenseEffect.transform.position, Quaternion.identity);

				spell.Owner = spellOwner;
				spell.Cast();
				
				castingSpell = true;
			}
			else
			{
				// CurrentClip is read after Play, so the effect starts 0.1 seconds before the
				// dispensing clip ends, just before the loot is spawned.
				this.ExecuteAfter(animator.CurrentClip.Length - 0.1f, () =>
				{
					DispenseEffect.Play();
				});
			}

			if (!castingSpell)
			{
				SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(DispenseSound, transform.position, 1.0f, 1.0f, true);
			}

			yield return new WaitForSeconds(animator.CurrentClip.Length);

			if (!castingSpell)
			{
				Dispense();
			}

			animator.Play("transition_to_idle");

			yield return new WaitForSeconds(animator.CurrentClip.Length);

			SetState(DispenserState.Idle);
		}

		protected virtual void OnCollisionEnter2D(Collision2D coll)
		{
			if (State == DispenserState.Idle)
			{
				if (coll.gameObject.CompareTag("Ball"))
				{
					SetState(DispenserState.Damaged);
				}
                else if (coll.gameObject.CompareTag("ArcaneShot") && coll.rigidbody != null)
                {
                    ArcaneShot arcaneShot = coll.rigidbody.GetComponent<ArcaneShot>();

                    if (arcaneShot != null && arcaneShot.Mode == ArcaneShot.DamageMode.Out)
                    {
                        SetState(DispenserState.Damaged);    
                    }
                }
			}
		}

        protected virtual void OnEnable()
        {
            Level.AddResetable(this);
			Level.AddStartHandler(this);
        }

        protected virtual void OnDisable()
        {
            Level.RemoveResetable(this);
			Level.RemoveStartHandler(this);
        }

        public virtual void OnLevelReset()
        {
            SetState(DispenserState.Inactive);
        }

		public virtual void OnLevelStart()
		{
			SetState(DispenserState.Idle);
		}
	}
}
