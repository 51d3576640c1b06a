/*
 * Registers an area of danger with the EntityTracker while enabled and reports where that area is
 * or will be. Without a PredictionRigidbody, the danger is one box at the transform plus Offset.
 * With one, GetDangerExtentsIn sweeps a chain of boxes along the body's velocity for the given
 * time. The sweep also updates PredictedPosition. SpellTag comes from the owning spell and tells
 * teams apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class RectAreaDanger : MonoBehaviour, IDanger
    {
        #region Properties
        /// <summary>
        /// Updated only while GetDangerExtentsIn is enumerated. In the moving case, only once the
        /// enumeration reaches its end.
        /// </summary>
        public Vector2 PredictedPosition { get; private set; }
        public Rigidbody2D PredictionRigidbody;
        public ISpell Spell { get { return spell; } }
        public Spell SpellScript; // serialized type of spellScript, arghh
        public Vector2 Offset = Vector2.zero;
        public int SpellTag
        {
            get
            {
                if (spell == null || spell.Owner == null)
                {
                    // Falls back to 0 when no spell or owner is attached.
                    return 0;
                }
                return spell.Owner.SpellTag;
            }
        }

        public Vector2 Size = Vector2.one;

        #endregion

        #region Members
        private ISpell spell;
        #endregion

        #region Unity
        void Awake()
        {
            // A spell set in the inspector takes precedence. Otherwise the spell is looked up on
            // this GameObject.
            if (SpellScript == null)
            {
                spell = GetComponent<ISpell>();
            }
            else
            {
                spell = SpellScript;
            }
        }
        private void OnEnable()
        {
            SingletonBehaviour<EntityTracker>.Instance.AddDanger(this);
        }
        private void OnDisable()
        {
            SingletonBehaviour<EntityTracker>.Instance.RemoveDanger(this);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Lazy iterator: nothing runs, and PredictedPosition does not change, until the caller
        /// enumerates it. Each tuple is a bottom-left and top-right corner.
        /// </summary>
        public IEnumerable<Tuple<Vector2, Vector2>> GetDangerExtentsIn(float time)
        {
            if (PredictionRigidbody == null)
            {
                PredictedPosition = transform.position;
                yield return Tuple.New((Vector2)transform.position + Offset - (Size * .5f), (Vector2)transform.position + Offset + (Size * .5f));
            }
            else
            {
                var delta = PredictionRigidbody.velocity * time;
                var currentPos = PredictionRigidbody.position;
                var futurePos = currentPos + delta;

                var halfSize = Size * 0.5f;
                // Steps are 0.7 × |Size|. For example, Size (1,1) steps about 0.99, so a 2-unit
                // move yields boxes at 0, 0.99, 1.98 and 2. Zero velocity or time yields a single
                // box.
                while (Vector2.Distance(currentPos, futurePos) > 0f)
                {
                    var bottomLeft = currentPos - halfSize;
                    var topRight = currentPos + halfSize;
                    yield return Tuple.New(bottomLeft, topRight);

                    var moveBy = this.Size.magnitude * 0.7f;
                    // MoveTowards does not overshoot, so the loop ends exactly at futurePos.
                    currentPos = Vector2.MoveTowards(currentPos, futurePos, moveBy);
                }
                yield return Tuple.New(currentPos - halfSize, currentPos + halfSize);

                PredictedPosition = currentPos;
            }
        }
        #endregion
        #region PRODEBUG
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(transform.position + (Vector3)Offset, Size);
        }
        #endregion 
    }
}
