/*
 * A dispenser that ignores collisions and dispenses on a timer instead: its idle state plays the
 * idle animation, waits DispenseInterval seconds, then switches to dispensing.
 */
using UnityEngine;
using System.Collections;

namespace WandWars {
    public class ConstantStaticDispenser : StaticDispenser, ILevelStartHandler {
        [Header("Constant Dispenser")]
        public float DispenseInterval = 10f;

        protected override IEnumerator Idle() {
            animator.Play("idle");
            yield return new WaitForSeconds(DispenseInterval);
            SetState(DispenserState.Dispensing);
        }

        protected override void OnCollisionEnter2D(Collision2D coll) {
            //do nothing
        }
    }
}
