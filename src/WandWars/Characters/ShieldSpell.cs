using UnityEngine;

namespace WandWars
{
	public class ShieldSpell : Spell
	{
		public override void Cast()
		{
			Owner.Entity.GivePowerup("shield", false);
			Destroy(gameObject); // To destroy the spell too, since its now within the caster.
		}

		public override bool CanBeCastBy(GameEntity entity)
		{
			// Shields don't stack: the spell can only be cast while the entity has no Shield
			// status.
			return !entity.Inventory.PowerupStatus.Contains(PowerupStatus.Shield);
		}
	}
}
