/*
 * A timed tile that waits OffTime while off and then switches toward on by itself. While on, it
 * deals 1 damage per physics step to any overlapping body with an IDamagable, on any layer.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Staple;

namespace WandWars
{
	public class LethalTileTimed : TimedTile
	{
		protected override IEnumerator OffAsync () {
			animator.Play("idle");
			OnObject.SetActive(false);

			yield return new WaitForSeconds(OffTime);
			SetState(TimedTileState.TransitionToOn);
		}

		void OnTriggerStay2D(Collider2D col) {
			if (State == TimedTileState.On) {
				IDamagable damagable = null;
				if (col.attachedRigidbody != null) {
					damagable = col.attachedRigidbody.GetComponent<IDamagable>();
				}

				if (damagable != null) {
					damagable.TakeDamage(1, gameObject);
				}
			}
		}
	}
}
