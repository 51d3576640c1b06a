/*
 * Grants NumberValue extra lives, truncated to an int, once at the moment the perk is chosen.
 */
using UnityEngine;

namespace WandWars
{
  public class HealthPerk : Perk
  {
    public override void OnPerkSelected(Player player)
    {
      player.Lives += (int)MetaData.NumberValue;
    }
  }
}
