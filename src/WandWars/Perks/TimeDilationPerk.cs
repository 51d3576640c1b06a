/*
 * On selection, sets the player's spell card cooldown bonus to the perk value.
 */
namespace WandWars {
  public class TimeDilationPerk : Perk {
    public override void OnPerkSelected(Player player) {
      player.SpellCardCooldownBonus = MetaData.NumberValue;
    }
  }
}
