/*
 * On spawn, picks one of six powerup prefabs at random, creates it at the entity's position, and
 * adds it to the entity's inventory.
 */
using Staple;
using UnityEngine;

namespace WandWars {
  public class RandomPowerupOnSpawnPerk : Perk {
    public override void OnPlayerSpawned(Player player, GameEntity entity) {
      // No powerup is added once the inventory already holds six items.
      if (entity.Inventory.ItemCount == 6) {
        return;
      }

      string[] possibles = {
        "fireball",
        "death_ray",
        "firestorm",
        "nova",
        "freeze",
        "bok"
      };

      PowerupItem instance = Scene.InstantiateInScene(Game.GlobalResources.Items[RandomUtility.PickRandom(possibles)].Prefab, entity.transform.position, Quaternion.identity);
      instance.transform.position = entity.transform.position;

      entity.Inventory.AddPowerupToInventory(instance, false);
    }
  }
}
