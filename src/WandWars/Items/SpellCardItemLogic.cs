/*
 * Logic that accepts only player-controlled carriers with a Player. Use raises Expired, and Drop
 * destroys the item.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
	public class SpellCardItemLogic : PowerupLogic
	{
		public override bool SetEntity(GameEntity entity)
		{
			if (entity is PlayerController &&
				entity.Player != null)
			{
				return base.SetEntity(entity);
			}
			return false;
		}

		public override void Activate()
		{
			if (Entity == null)
			{
				return;
			}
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
