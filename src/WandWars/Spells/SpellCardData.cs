/*
 * Asset, creatable from the editor's Create menu, that describes a spell card: its texts, spell
 * prefab, cooldown and HUD sprites.
 */
namespace WandWars {
  using UnityEngine;

  [CreateAssetMenu]
  public class SpellCardData : ScriptableObject {
    public string Name;
    public string Description;
    public Spell SpellPrefab;
    /// <summary>
    /// Starting value that SpellCard.Use applies, in the same units as the delta passed to
    /// SpellCard.Update.
    /// </summary>
    public float Cooldown = 10;

    public Color TextColor;
    public Sprite Image;
    public Sprite SpriteHUDActive;
    public Sprite SpriteHUDOnCooldown;
  }
}
