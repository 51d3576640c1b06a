/*
 * Knight passive that, when the entity is a PlayerController, creates the Aura spell through that
 * controller and casts it at once. The knight number has no effect on it.
 */
using UnityEngine;

namespace WandWars
{
  [CreateAssetMenu(menuName = "Knight Passives/Aura Passive")]
  public class KnightAuraPassive : KnightPassive
  {
    public override void Apply(GameEntity entity, int knightNumber)
    {
      PlayerController playerController = entity as PlayerController;
      if (playerController != null)
      {
        Spell spell = playerController.InstantiateSpell(Aura);
        spell.Cast();
      }
    }

    public Spell Aura;
  }
}
