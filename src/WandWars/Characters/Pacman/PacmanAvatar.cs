/*
 * Pacman's visual layer. It plays "attack" and "idle" for the bite and recolours every child
 * particle system to the entity's outline colour with zero alpha. Each frame it stops smoke
 * emission and moves sprites to the "BehindPlayers" layer while the entity is frozen, restoring
 * "Bullets" otherwise.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class PacmanAvatar : EntityAvatar
	{
		public ParticleSystem[] Smoke;	

		ParticleSystem[] particleSystems;

		protected override void Awake()
		{
			base.Awake();
			// Collected once here, so particle systems added later are not recoloured.
			particleSystems = GetComponentsInChildren<ParticleSystem>();
		}

		public override void AbilityOne()
		{
			base.AbilityOne();

			animator.Play("attack");
		}

		public override void AbilityOneRecovery()
		{
			base.AbilityOneRecovery();

			animator.Play("idle");
			
		}

		public override void UpdateColors(Color color)
		{
			base.UpdateColors(color);

			for(int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].startColor = gameEntity.OutlineColor.Alpha(0);
			}
		}

		void Update()
		{
			for (int i = 0; i < Smoke.Length; i++)
			{
				Utils.EnableEmission(Smoke[i], !gameEntity.Frozen);
			}

			for (int i = 0; i < Sprites.Length; i++)
			{
				Sprites[i].sortingLayerName = gameEntity.Frozen ? "BehindPlayers" : "Bullets";
			}
		}
	}
}
