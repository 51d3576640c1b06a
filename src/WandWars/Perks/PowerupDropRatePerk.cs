/*
 * On selection, sets the session's powerup drop rate bonus to the perk value, replacing any
 * earlier value rather than adding to it.
 */
using Staple;
using UnityEngine;

namespace WandWars {
  public class PowerupDropRatePerk : Perk {
    public override void OnPerkSelected(Player player) {
      ArcadeDirector.Session.PowerupDropRateBonus = MetaData.NumberValue;
    }
  }
}
