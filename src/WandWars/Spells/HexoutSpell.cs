using Staple;

namespace WandWars
{
	public class HexoutSpell : Spell
    {
        public float Duration = 7;

        public override void Cast()
        {
            var player = Owner.Entity as PlayerController;
            if (player != null)
            {
                player.ArcaneShotDamageMode = ArcaneShot.DamageMode.Out;
                this.ExecuteAfter(Duration, () =>
                {
                    if (player != null)
                    {
                        player.ArcaneShotDamageMode = ArcaneShot.DamageMode.Hex;
                    }
                });
            }
        }

        public override bool CanBeCastBy(GameEntity entity)
        {
            return entity is PlayerController;
        }
	}
}
