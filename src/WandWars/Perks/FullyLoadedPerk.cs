/*
 * On the first spawn only, fills the entity's inventory up to EntityInventory.MaxItemCount with
 * random powerups from six allowed names. It then adds a shield unless a shield status is already
 * active.
 */
using Staple;
using System.Linq;
using UnityEngine;

namespace WandWars
{
  public class FullyLoadedPerk : Perk
  {
    /// <summary>
    /// This flag lives on the perk instance, so every later spawn returns early and gets no items.
    /// </summary>
    protected bool suckerLoaded;
    public override void OnPlayerSpawned(Player player, GameEntity entity)
    {
      if (suckerLoaded)
      {
        return;
      }
      suckerLoaded = true;

      string[] allowedPowerups = new[] { "fireball", "death_ray", "firestorm", "nova", "freeze", "bok" };

      // The loop depends on each AddPowerupToInventory call raising ItemCount. An inventory that
      // is already full gets no extra powerups.
      while (entity.Inventory.ItemCount < EntityInventory.MaxItemCount)
      {
        var powerup = Staple.Scene.InstantiateInScene(Game.GlobalResources.Items[allowedPowerups.PickRandom()]
          .Prefab, entity.transform.position,
          Quaternion.identity);

        entity.Inventory.AddPowerupToInventory(powerup, true);
      }

      if (!entity.Inventory.PowerupStatus.Contains(PowerupStatus.Shield))
      {
        var powerup = Staple.Scene.InstantiateInScene(Game.GlobalResources.Items["shield"]
          .Prefab, entity.transform.position,
          Quaternion.identity);

        entity.Inventory.AddPowerupToInventory(powerup, true);
      }
    }
  }
}
