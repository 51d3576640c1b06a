/*
 * Records who a spell belongs to: an entity, a player, colors and a bit tag from SpellTags. It
 * keeps the entity's own colliders and a list of colliders that must not collide with them,
 * calling Physics2D.IgnoreCollision for each pair of entity collider and listed collider.
 * SetEntity restores those pairs before switching entities and applies them again afterwards.
 */
namespace WandWars {
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  public class SpellOwner {

    /// <summary>
    /// A single bit from SpellTags, so several owners can be combined into one mask.
    /// </summary>
    public int SpellTag { get; private set; }
    public GameEntity Entity { get; private set; }
    public Player Player { get; set; }
    public Color Color { get; set; }
    public Color OutlineColor { get; set; }
    public List<Collider2D> EntityColliders;
    public List<Collider2D> IgnoreColliders;

    public SpellOwner() {
      SpellTag = SpellTags.GetNewTag();
    }

    public SpellOwner(GameEntity entity) {
      EntityColliders = new List<Collider2D>();
      IgnoreColliders = new List<Collider2D>();
      SpellTag = SpellTags.GetNewTag();
      SetEntity(entity);
    }

    /// <summary>
    /// Order matters here. The old entity's pairs are restored first, then the ignore list is
    /// applied to the new entity's colliders. The entity must not be null, because its colliders
    /// are read.
    /// </summary>
    public void SetEntity(GameEntity entity) {
      IgnoreCollision(false, IgnoreColliders);
      Entity = entity;
      EntityColliders.Clear();
      EntityColliders.AddRange(Entity.GetComponents<Collider2D>().ToList());
      IgnoreCollision(true, IgnoreColliders);
      PopulateColor();
    }

    public void PopulateColor() {
      if (Entity != null) {
        Color = Entity.DefaultColor;
        OutlineColor = Entity.OutlineColor;
      } else {
        Color = Color.white;
        OutlineColor = Color.white;
      }
    }

    public void SetTag(int tag) {
      SpellTag = tag;
    }

    /// <summary>
    /// For example, with 2 entity colliders and 3 new colliders, 6 pairs are set to ignore.
    /// </summary>
    public void AddIgnoreCollider(params Collider2D[] colliders) {
      IgnoreColliders.AddRange(colliders);
      IgnoreCollision(true, colliders);
    }

    public void AddIgnoreCollider(List<Collider2D> colliders) {
      IgnoreColliders.AddRange(colliders);
      IgnoreCollision(true, colliders);
    }

    /// <summary>
    /// List.Remove drops only the first match, so a collider that was added twice stays in the list
    /// once.
    /// </summary>
    public void RemoveIgnoreCollider(params Collider2D[] colliders) {
      foreach (var collider in colliders) {
        IgnoreColliders.Remove(collider);
      }
      IgnoreCollision(false, colliders);
    }

    public void RemoveIgnoreCollider(List<Collider2D> colliders) {
      foreach (var collider in colliders) {
        IgnoreColliders.Remove(collider);
      }
      IgnoreCollision(false, colliders);
    }

    /// <summary>
    /// Used to set ignore collision for spell triggers, so the entity doesn't collide with their own spells, for example
    /// </summary>
    private void IgnoreCollision(bool ignore, List<Collider2D> colliders) {
      // Destroyed colliders compare equal to null and are removed from the list before any pairs
      // are set.
      IgnoreColliders.RemoveAll(x => x == null);
      for (int i = 0; i < colliders.Count; i++) {
        for (int j = 0; j < EntityColliders.Count; j++) {
          Physics2D.IgnoreCollision(EntityColliders[j], colliders[i], ignore);
        }
      }
    }

    private void IgnoreCollision(bool ignore, params Collider2D[] colliders) {
      IgnoreColliders.RemoveAll(x => x == null);
      for (int i = 0; i < colliders.Length; i++) {
        for (int j = 0; j < EntityColliders.Count; j++) {
          Physics2D.IgnoreCollision(EntityColliders[j], colliders[i], ignore);
        }
      }
    }
  }
}
