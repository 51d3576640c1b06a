/*
 * Makes a rock that an `ArcaneShot` lights in its caster's colour. A hit records the spell's
 * owner, switches to the lit visuals, tints the renderers and particles, plays a burst, and
 * consumes the shot. Switching back to unlit clears the owner and resets the tint to white.
 * `PlayBeamEffect` stretches and aims the beam at a target point and emits coloured particles
 * along it.
 */
using Staple;
using UnityEngine;

namespace WandWars
{
    public class BeastRock : MonoBehaviour
    {
        public enum BeastRockState
        {
            Lit,
            Unlit
        }

        public BeastRockState State;

        public GameObject LitStateObject;
        public GameObject UnlitStateObject;
        public SpriteAnimator LitStateAnimator;
        public SpriteRenderer[] RenderersToColor;
        public ParticleSystem[] ParticleSystems;
        public GameObject Beam;
        public ParticleSystem BeamParticles;
        public GameObject BeamGraphic;

        public SpellOwner SpellOwner;

        public string LitStateBurstAnimationName = "burst";
        public FloatRange BeamParticleAmount = new FloatRange(200f, 250f);
        public FloatRange EffectParticleBurstRange = new FloatRange(10f, 15f);

        private void Start()
        {
            SetState(BeastRockState.Unlit);
        }

        private void OnTriggerEnter2D(Collider2D otherCollider)
        {
            ISpell spell = otherCollider.GetComponentInParent<ISpell>();

            // Any other collider, or any other spell type, is ignored.
            if (spell == null || !(spell is ArcaneShot))
            {
                return;
            }

            this.SpellOwner = spell.Owner;
            this.SetState(BeastRock.BeastRockState.Lit);
            // `SetState` returns early when the rock is already lit. This explicit recolour lets a
            // second shot from a different owner still retint the rock.
            this.UpdateColor();
            this.PlayEffect();
            if (spell is ArcaneShot)
            {
                (spell as ArcaneShot).DestroyViaAttack();
            }
        }

        /// <summary>
        /// Repeating the current state does nothing. Going unlit clears the owner before
        /// recolouring, so the tint falls back to white.
        /// </summary>
        public void SetState(BeastRockState state)
        {
            if (State == state) return;

            State = state;

            if (state == BeastRockState.Lit)
            {
                UpdateColor();

                LitStateObject.SetActive(true);
                UnlitStateObject.SetActive(false);
            }
            else if (state == BeastRockState.Unlit)
            {
                this.SpellOwner = null;
                UpdateColor();

                LitStateObject.SetActive(false);
                UnlitStateObject.SetActive(true);
            }
        }

        /// <summary>
        /// Stretches the beam's x scale to the distance and rotates it toward the target, so its
        /// graphic should span one unit along local x. The particle colour is copied from the first
        /// entry of `ParticleSystems`, which therefore must not be empty.
        /// </summary>
        public void PlayBeamEffect(Vector2 target)
        {
            float dist = Vector2.Distance(Beam.transform.position, target);
            Vector3 tempScale = Beam.transform.localScale;
            tempScale.x = dist;
            Beam.transform.localScale = tempScale;

            Beam.transform.rotation = Beam.transform.GetDirection2D(target).ToZQuaternion();
            BeamParticles.startColor = ParticleSystems[0].startColor;
            BeamParticles.Emit(BeamParticleAmount.PickRandomInt());

            BeamGraphic.SetActive(true);
        }

        /// <summary>
        /// Keeps each renderer's and particle system's own alpha and replaces only the RGB with the
        /// owner's colour, or white when there is no owner.
        /// </summary>
        private void UpdateColor()
        {
            Color color = Color.white;

            if(SpellOwner != null)
            {
                color = SpellOwner.Color;
            }
            
            for (int i = 0; i < RenderersToColor.Length; i++)
            {
                var renderer = RenderersToColor[i];
                renderer.color = color.Alpha(renderer.color.a);
            }

            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                var particle = ParticleSystems[i];
                particle.startColor = color.Alpha(particle.startColor.a);
            }
        }

        private void PlayEffect()
        {
            LitStateAnimator.Play(LitStateBurstAnimationName);

            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                var particle = ParticleSystems[i];
                particle.Emit(EffectParticleBurstRange.PickRandomInt());
            }
        }
    }
}
