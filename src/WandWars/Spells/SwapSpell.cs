/*
 * Shows a swap effect on every tracked entity and waits SwapDelay. It then moves each surviving
 * entity to another one's position in a shuffled cycle, passes brooms along the same cycle, and
 * destroys itself afterwards.
 */
namespace WandWars {
  using Staple;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  public class SwapSpell : Spell {
    public Transform SwapEffect;
    public GameObject SwapPuffEffect;
    public float SwapDelay = 2;

    public override void Cast() {
      StartCoroutine(Run());
    }

    private IEnumerator Run() {
      var entities = SingletonBehaviour<EntityTracker>.Instance.Entities;
      foreach (var x in entities) {
        StartCoroutine(Effect(x));
      }
      yield return new WaitForSeconds(SwapDelay);

      // Takes a snapshot of positions and brooms before any entity moves, so later moves read the
      // original values. Entities destroyed during the wait are filtered out.
      List<EntitySwapInfo> entitySwapInfos = entities
        .Where(x => x != null)
        .Select(x => new EntitySwapInfo {
          Entity = x,
          Position = x.Rigidbody2D.position,
          Broom = x.Avatar is PlayerAvatar ? ((PlayerAvatar)x.Avatar).Broom : null
        }).ToList();

      entitySwapInfos = RandomUtility.Shuffle(entitySwapInfos);

      // With one entity or none left, nothing moves.
      if (entitySwapInfos.Count > 1) {
        for (int i = 0; i < entitySwapInfos.Count; i++) {
          EntitySwapInfo info = entitySwapInfos[i];
          // Each entity takes the next one's place, and the last wraps to the first. For example,
          // with shuffled A, B, C, A goes to B's spot, B to C's and C to A's.
          int infoSwapIndex = (int)Mathf.Repeat(i + 1, entitySwapInfos.Count);
          EntitySwapInfo infoToSwap = entitySwapInfos[infoSwapIndex];
          info.Entity.Rigidbody2D.position = infoToSwap.Position;
          // A broom passes only between two entities that both had one.
          if (info.Broom != null && infoToSwap.Broom != null) {
            ((PlayerAvatar)info.Entity.Avatar).SetBroom(infoToSwap.Broom, false);
          }
        }
      }
      Destroy(gameObject);
    }

    private IEnumerator Effect(GameEntity entity) {
      if (entity == null) {
        yield break;
      }
      var swapEffect = entity.EffectsContainer.InstantiateAndParent<Transform>(SwapEffect, entity.Feet.localPosition, null);
      RoutineSequence<Transform> effect = new RoutineSequence<Transform>(swapEffect);
      // The steps scale in over 0.8, wait SwapDelay minus 0.8, scale out over 0.5, then destroy.
      // With SwapDelay 2 the wait is 1.2, so shrinking starts at the swap.
      effect.Add(t => t.ScaleFrom(Vector3.zero, 0.8f, EaseType.QuadOut));
      effect.AddWait(SwapDelay - 0.8f);
      effect.Add(t => t.ScaleTo(Vector3.zero, 0.5f, EaseType.BackIn));
      effect.Add(t => Destroy(t.gameObject));
      effect.Start();

      yield return new WaitForSeconds(SwapDelay);
      // The puff is skipped if the entity was destroyed during the wait.
      if (entity != null) {
        entity.EffectsContainer.InstantiateAndParent(SwapPuffEffect, Vector3.zero, null);
      }
    }

    private class EntitySwapInfo {
      public GameEntity Entity;
      public Vector2 Position;
      public Broom Broom;
    }
  }
}
