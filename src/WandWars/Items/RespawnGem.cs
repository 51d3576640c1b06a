/*
 * Logic that accepts only player-controlled carriers that are not the computer player. Activating
 * it adds one life, and dropping it destroys the item.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class RespawnGem : PowerupLogic
	{
		public override bool SetEntity(GameEntity entity)
		{
			if (entity is PlayerController &&
				entity.Player != ArcadeDirector.ComputerPlayer)
			{
				return base.SetEntity(entity);
			}
			return false;
		}

		public override void Activate()
		{
			if (Entity == null || Entity.Player == null)
			{
				return;
			}

			Entity.Player.Lives++;
		}

		public override void Use()
		{
			NotifyExpired();
		}

		public override void Drop()
		{
			Destroy(Item.gameObject);
		}
	}
}
