/*
 * Carries held powerups onto a newly spawned entity. SaveInventory records the names of the
 * powerups an entity holds. On spawn, InstantiateLoadout recreates each one as a scene object and
 * adds it to the new entity's inventory.
 */
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
  public class CarryOnPerk : Perk
  {
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      InstantiateLoadout(player, entity);
    }

    public static void InstantiateLoadout(Player player, GameEntity entity)
    {
      if (player.Loadout.Count > 0)
      {
        foreach (var powerupName in player.Loadout)
        {
          // The objects are spawned at the feet of the player's PrimaryEntity and then added to
          // the inventory of the entity that was passed in.
          var powerup = Staple.Scene.InstantiateInScene(Game.GlobalResources.Items[powerupName].Prefab, player.PrimaryEntity.Feet.position,
            Quaternion.identity);

          entity.Inventory.AddPowerupToInventory(powerup, true);
        }

        // Clearing the list means each saved loadout is restored only once.
        player.Loadout.Clear();
      }
    }

    public static void SaveInventory(Player player, GameEntity entity)
    {
      player.Loadout.Clear();
      foreach (var powerup in entity.Inventory.Powerups)
      {
        // Shield and haste are never saved. Names missing from Items are also dropped, so
        // InstantiateLoadout can look up every saved name.
        if (powerup.Item.PowerupName == "shield" || powerup.Item.PowerupName == "haste")
        {
          continue;
        }
        else if (Game.GlobalResources.Items.ContainsKey(powerup.Item.PowerupName))
        {
          player.Loadout.Add(powerup.Item.PowerupName);
        }
      }
    }
  }
}
