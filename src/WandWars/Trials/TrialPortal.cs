/*
 * Runs a portal's whole life from one Start coroutine. It opens, accepts eligible players, closes
 * and destroys itself. The trigger stays off until the opening animation ends. While open, each
 * eligible player touching it is teleported once. Powerups that stay inside the trigger take 1
 * damage on each physics stay callback. The portal closes once the match is not in Failure and the
 * number of teleported players reaches the number of eligible players still alive or already
 * through. Bots count as eligible only when AcceptBots is set.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Staple.Effects;
using Staple;

namespace WandWars
{
	public class TrialPortal : MonoBehaviour
	{
		public enum PortalState
		{
			Opening,
			Open,
			Closed,
		}

		public Staple.SpriteAnimator SpriteAnimator;
		public SpriteRenderer SpriteRenderer;
		public ParticleSystem OuterParticles;
		public ParticleSystem InnerParticles;

		public GameObject Effector;

		public AudioSourcePoolPlayer ExitSound;
		public bool AcceptBots;
		public PortalState State = PortalState.Opening;

		private Collider2D trigger;
		/// <summary>
		/// This counts players sent through. The closing check compares it against the eligible
		/// players.
		/// </summary>
		private int teleportedEntities = 0;

		/// <summary>
		/// The trigger-stay callback keeps firing for an object inside the trigger, so this list
		/// makes each player object teleport only once.
		/// </summary>
		private List<GameObject> processedPlayerObjects = new List<GameObject>();

		private void Awake()
		{
			trigger = GetComponent<Collider2D>();
			// The trigger is disabled until the opening animation has played, so nothing is
			// processed early.
			trigger.enabled = false;
		}

		private IEnumerator Start()
		{
			for (int i = 0; i < Game.Match.Players.Count; i++)
			{
				// Flags left from an earlier portal are cleared so they do not count toward this
				// portal's closing condition.
				Game.Match.Players[i].EnteredPortal = false;
			}

			State = PortalState.Opening;

			SpriteAnimator.Play("open");
			Effector.SetActive(true);

			yield return new WaitForSeconds(SpriteAnimator.CurrentClip.Length);

			State = PortalState.Open;
			trigger.enabled = true;

			Effector.SetActive(false);

			SpriteAnimator.Play("idle");

			// The check repeats every frame, so players who die while others are teleporting lower
			// the target count. For example, with two eligible humans, one enters and the other
			// dies, giving a count of 1 and 1 teleported, so the portal closes. With no eligible
			// players, 0 >= 0 closes the portal at once unless the match state is Failure.
			while (true)
			{
				int alivePlayersCount = 0;
				for (int i = 0; i < Game.Match.Players.Count; i++)
				{
					var player = Game.Match.Players[i];
					if (!player.IsBot || AcceptBots)
					{
						// EnteredPortal keeps a player counted after going through, even when no
						// longer alive.
						if (player.IsAlive || player.EnteredPortal)
						{
							alivePlayersCount++;
						}
					}
				}

				if (Game.Match.MatchState != MatchState.Failure && teleportedEntities >= alivePlayersCount)
				{
					break;
				}

				yield return null;
			}
			yield return new WaitForSeconds(0.2f);

			State = PortalState.Closed;
			SpriteAnimator.Play("close");
			Utils.EnableEmission(InnerParticles, false);

			yield return new WaitForSeconds(SpriteAnimator.CurrentClip.Length);
			// The outer particles are moved to the scene root before the portal is destroyed, so
			// they are not destroyed with it.
			OuterParticles.transform.SetParent(Staple.Scene.CurrentScene);

			Destroy(gameObject);
		}

		private void OnTriggerStay2D(Collider2D col)
		{
			// State only becomes Open after the trigger is enabled. This check also stops new
			// entries once closing begins.
			if (State != PortalState.Open)
			{
				return;
			}

			if (processedPlayerObjects.Contains(col.gameObject))
			{
				return;
			}

			var playerController = col.GetComponent<PlayerController>();
			if (playerController != null && playerController.Player != null)
			{
				if (!playerController.Player.IsBot || AcceptBots)
				{
					processedPlayerObjects.Add(playerController.gameObject);

					playerController.Player.EnteredPortal = true;
					teleportedEntities++;
					StartCoroutine(TeleOut(playerController));
					return;
				}
			}

			// This branch is reached only when the collider is not an eligible player.
			var powerUp = col.GetComponent<PowerupItem>();
			if (powerUp != null)
			{
				powerUp.TakeDamage(1, gameObject);
			}
		}

		/// <summary>
		/// Inventory and perks are handled first, then the entity is detached from its player,
		/// marked with a white outline and given one second of immunity. The portal blinks, and
		/// after 0.15 seconds the controller teleports out.
		/// </summary>
		private IEnumerator TeleOut(PlayerController playerController)
		{
			ExitSound.Play();

			CarryOnPerk.SaveInventory(playerController.Player, playerController);
			foreach (var perk in playerController.Player.SelectedPerks)
			{
				perk.OnTeleportedOut(playerController.Player, playerController);
			}
			playerController.Player.RemoveEntity(playerController);

			playerController.OutlineColor = Color.white;
			playerController.ActivateImmunity(1f);

			StartCoroutine(RendererRoutines.BlinkColorRoutine(SpriteRenderer, 0.05f, Color.white.Alpha(0f), Color.white, 0.2f));

			yield return new WaitForSeconds(0.15f);
            
            playerController.TeleportOut();
		}
	}
}
