/*
 * For Duration seconds, sets the caster's ArcaneShotDamageMode to Out. Afterwards it sets the mode
 * to Hex. Only PlayerController entities can cast it.
 */
using Staple;

namespace WandWars
{
	public class HexoutSpell : Spell
    {
        public float Duration = 7;

        public override void Cast()
        {
            var playerController = Owner.Entity as PlayerController;
            if (playerController != null)
            {
                playerController.ArcaneShotDamageMode = ArcaneShot.DamageMode.Out;
                // The restore always writes Hex, not the mode the player had before.
                this.ExecuteAfter(Duration, () =>
                {
                    if (playerController != null)
                    {
                        playerController.ArcaneShotDamageMode = ArcaneShot.DamageMode.Hex;
                    }
                });
            }
        }

        /// <summary>
        /// This check is consistent with Cast, which does nothing unless Owner.Entity is a
        /// PlayerController.
        /// </summary>
        public override bool CanBeCastBy(GameEntity entity)
        {
            return entity is PlayerController;
        }
	}
}
