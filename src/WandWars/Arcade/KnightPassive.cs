/*
 * Base asset for knight modifiers. Subclasses override Apply to change a spawned entity, and the
 * base Apply does nothing.
 */
using UnityEngine;

namespace WandWars
{
  public class KnightPassive : ScriptableObject
  {
    public string[] Adjectives;
    public KnightPassive[] Inhibitors;
    public Color TextColor = Color.white;

    public virtual void Apply(GameEntity waveEntity, int knightNumber)
    {
    }
  }
}
