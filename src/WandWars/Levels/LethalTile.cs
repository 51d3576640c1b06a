/*
 * A timed tile that sits idle indefinitely while off. A player-ground collider staying on it
 * switches it toward on, unless TriggerManually is set. While on, it deals 1 damage to that
 * collider's IDamagable body on every physics step the contact lasts.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Staple;

namespace WandWars
{
	public class LethalTile : TimedTile
	{
		public bool TriggerManually;

		protected override IEnumerator OffAsync () {
			animator.Play("idle");
			OnObject.SetActive(false);

			// Looping forever leaves the off state to OnTriggerStay2D or outside code rather than
			// to a timer.
			while (true) {
				yield return null;
			}
		}

		protected virtual void OnTriggerStay2D(Collider2D col) {
			if (col.gameObject.layer == UnitySettings.Layers.PlayerGround) {
				if (State == TimedTileState.Off && !TriggerManually) {
					SetState(TimedTileState.TransitionToOn);
				}
				else if (State == TimedTileState.On) {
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
}
