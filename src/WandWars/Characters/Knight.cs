/*
 * Knight is a player character with a list of special spell prefabs picked by CurrentSpellIndex, a
 * summoning spell, a shield spell and teleporting. Special and summoning casts take the same path:
 * set CastingUltimate, stop the body, instantiate the spell as CurrentUltimate, deactivate it,
 * play its cast clip and hand off to the base CastUltimateSpell coroutine. The shield spell is
 * cast at once and leaves movement alone. mustBeStationary adds a rule that holds the knight still
 * during an ultimate when StationaryWhenCastingUltimate is set. Its inventory is disabled from
 * Awake on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WandWars
{
    public class Knight : PlayerController
    {
        [Header("Knight Spells")]

        public List<Spell> SpellPrefabs;
        public int CurrentSpellIndex;

        public Spell SummoningSpell;

        public Spell ShieldSpell;

        public bool StationaryWhenCastingUltimate;

        protected override void Awake()
        {
            base.Awake();

            Inventory.Disabled = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void Update()
        {
            base.Update();
        }

        public bool CanCastSpecialSpell()
        {
            // The index check comes first so that an index past the end returns false instead of
            // throwing; with two prefabs, index 2 fails here and the list is never read.
            return CurrentSpellIndex < SpellPrefabs.Count && canCast && SpellPrefabs[CurrentSpellIndex].CanBeCastBy(this);
        }

        public bool CastSpecialSpell()
        {
            if (CanCastSpecialSpell())
            {
                CastingUltimate = true;
                // Velocity is zeroed so the knight stops where the cast begins.
                rigidbody2D.velocity = Vector2.zero;
                CurrentUltimate = InstantiateSpell(SpellPrefabs[CurrentSpellIndex]);
                // The instance is deactivated right after it is created, so it does nothing by
                // itself; the CastUltimateSpell coroutine works with it through CurrentUltimate.
                CurrentUltimate.gameObject.SetActive(false);
                SingletonBehaviour<AudioSourcePool>.Instance.
                    PlayAtPoint(CurrentUltimate.CastClip, transform.position, 1.0f, 1.0f, true);
                StartCoroutine(CastUltimateSpell());
                return true;
            }

            return false;
        }

        public bool CastShieldSpell()
        {
            if (ShieldSpell != null && canCast && ShieldSpell.CanBeCastBy(this))
            {
                Spell shieldInstance = InstantiateSpell(ShieldSpell);
                // The shield skips the ultimate path: CastingUltimate and velocity are not
                // touched, so the knight can keep moving.
                shieldInstance.Cast();
                return true;
            }

            return false;
        }

        public bool CastSummoningSpell()
        {
            if (SummoningSpell != null && canCast && SummoningSpell.CanBeCastBy(this))
            {
                CastingUltimate = true;
                rigidbody2D.velocity = Vector2.zero;
                CurrentUltimate = InstantiateSpell(SummoningSpell);
                CurrentUltimate.gameObject.SetActive(false);
                SingletonBehaviour<AudioSourcePool>.Instance.PlayAtPoint(CurrentUltimate.CastClip, transform.position, 1.0f, 1.0f, true);
                StartCoroutine(CastUltimateSpell());
                return true;
            }

            return false;
        }

        public void Teleport()
        {
            // FindRandomLocation returns a nullable position; when it gives none, no teleport
            // happens.
            Vector3? location = Pathfinding.Instance.FindRandomLocation();

            if (location != null)
            {
                Teleport(location.Value);
            }
        }

        public void Teleport(Vector3 position)
        {
            // The first smoke stays at the old position. The second one is parented to
            // EffectsContainer, so it moves with the knight to the new spot.
            var smoke = Game.GlobalResources.SmokeEffect.Spawn();
            smoke.transform.position = transform.position;

            // The move goes through the physics body position, not the transform.
            Rigidbody2D.position = position;

            Game.GlobalResources.SmokeEffect.Spawn(EffectsContainer);
        }

        protected override bool mustBeStationary
        {
            // Staying still while casting an ultimate is added on top of the base rule only when
            // StationaryWhenCastingUltimate is set.
            get { return base.mustBeStationary || (CastingUltimate && StationaryWhenCastingUltimate); }
        }
    }
}
