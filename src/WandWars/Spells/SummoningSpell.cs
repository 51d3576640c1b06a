/*
 * Spawns AI minions. Cast spawns a random prefab from EntityPrefabs at the origin as a minion of
 * the caster, marks it, disables its inventory, and then destroys the spell object.
 * CastSummoningSpell does the same for a given prefab, position and player without needing a spell
 * instance. Both play the cast effect on the summoner and on the minion.
 */
namespace WandWars {
  using Staple;
  using System.Collections.Generic;
  using UnityEngine;

  public class SummoningSpell : Spell {
    public List<GameObject> EntityPrefabs;
    /// <summary>
    /// A negative value leaves the minion's AI untouched; zero or more adds an EntityAI if needed
    /// and sets this difficulty.
    /// </summary>
    public float AIDifficulty = -1;

    public override void Cast() {
      transform.SetParent(Caster.SpellsContainer);
      GameEntity AIEntity = Level.PlayerSpawn.Spawn(RandomUtility.PickRandom(EntityPrefabs), null, positionOverride: Vector3.zero);
      AIEntity.BecomeAMinionOf(Caster);
      AIEntity.gameObject.AddComponent<SummonedMinion>();
      AIEntity.Inventory.Disabled = true;

      if (AIDifficulty >= 0) {
        EntityAI entityAI = AIEntity.GetOrAddComponent<EntityAI>();
        entityAI.SetDifficulty(AIDifficulty);
      }
      CastEffectOnTarget(Caster, CastEffectPrefab, EffectDuration);
      CastEffectOnTarget(AIEntity, CastEffectPrefab, EffectDuration);
      Destroy(this.gameObject);
    }

    /// <summary>
    /// Places the effect at the entity's feet, makes it follow them with no offset, and links it to
    /// the entity so it ends early if the entity is destroyed.
    /// </summary>
    static void CastEffectOnTarget(GameEntity entity, GameObject castEffectPrefab, float effectDuration) {
      var obj = Scene.InstantiateInScene(castEffectPrefab, entity.Feet.transform.position, Quaternion.identity) as GameObject;
      var follower = obj.GetOrAddComponent<TransformFollower>();
      follower.Target = entity.Feet;
      SpellEffect effect = obj.GetComponent<SpellEffect>();
      if (effect != null) {
        effect.TimeUntilDestruction = effectDuration;
        effect.SetEntity(entity);
      }
    }

    public static void CastSummoningSpell(SpellOwner spellOwner, GameObject minionPrefab, GameObject castEffect, float effectDuration, Vector3 spawnPosition, float aiDifficulty) {
      GameEntity AIEntity = Level.PlayerSpawn.Spawn(minionPrefab, null, positionOverride: spawnPosition);
      AIEntity.BecomeAMinionOfPlayer(spellOwner);
      AIEntity.Inventory.Disabled = true;

      if (aiDifficulty >= 0) {
        EntityAI entityAI = AIEntity.GetOrAddComponent<EntityAI>();
        // AI components are refreshed before the difficulty is set; Cast sets the difficulty
        // without this step.
        entityAI.RefreshAIComponents();
        entityAI.SetDifficulty(aiDifficulty);
      }
      // The summoner effect goes on the player's first entity, and only if the player has one.
      if (spellOwner.Player.HasEntities) {
        CastEffectOnTarget(spellOwner.Player.Entities[0], castEffect, effectDuration);
      }
      CastEffectOnTarget(AIEntity, castEffect, effectDuration);
    }
  }
}
