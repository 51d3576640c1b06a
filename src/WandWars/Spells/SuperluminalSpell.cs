/*
 * Boosts every ball to maximum speed and at least size 2.5 plus a little more, and gives each ball
 * to this spell's owner. After Duration it drops any ball still at or above max speed to 80 and
 * destroys itself. If a ball is already superluminal, the boost and the wait are skipped and the
 * slowdown runs at once.
 */
namespace WandWars {
  using System.Collections;
  using UnityEngine;

  public class SuperluminalSpell : Spell {
    public float Duration = 10;

    public override void Cast() {
      StartCoroutine(CastAsync());
    }

    private IEnumerator CastAsync() {
      if (!IsSuperLuminal()) {
        foreach (var ball in Ball.Balls) {
          ball.Owner = Owner;
          ball.NormalizedSpeed = Ball.MaxNormalizedSpeed;
          ball.Size = Mathf.Max(2.5f, ball.Size);
          ball.IncreaseSize(0.2f);
        }
        yield return new WaitForSeconds(Duration);
      }
      foreach (var ball in Ball.Balls) {
        if (ball.NormalizedSpeed < Ball.MaxNormalizedSpeed) {
          continue;
        }
        ball.NormalizedSpeed = 80;
      }
      Destroy(gameObject);
    }

    /// <summary>
    /// Needs at least one ball to exist.
    /// </summary>
    public override bool CanBeCastBy(GameEntity entity) {
      return Ball.Balls.Count > 0;
    }

    private bool IsSuperLuminal() {
      for (int i = 0; i < Ball.Balls.Count; i++) {
        if (Ball.Balls[i].IsSuperLuminal) {
          return true;
        }
      }
      return false;
    }
  }
}
