/*
 * Timed effect object. It counts TimeUntilDestruction down each frame and stops early once a
 * linked entity is destroyed. It can then play a scale animation and wait for the first node's
 * duration before destroying itself.
 */
using System.Collections;
using UnityEngine;

namespace WandWars {
  public class SpellEffect : MonoBehaviour {
    public TransformScaler Scaler;
    public float TimeUntilDestruction = 2;

    private GameEntity entity;
    private bool entitySet;

    IEnumerator Start() {
      while (TimeUntilDestruction > 0) {
        TimeUntilDestruction -= Time.deltaTime;
        // entitySet tells "never linked" apart from "linked entity destroyed", because in both
        // cases entity compares equal to null.
        if (entitySet && entity == null) {
          TimeUntilDestruction = 0;
        }
        yield return null;
      }
      if (Scaler != null) {
        Scaler.Scale();
        yield return new WaitForSeconds(Scaler.ScaleNodes[0].Duration);
      }
      Destroy(gameObject);
    }

    public void SetEntity(GameEntity entity) {
      this.entity = entity;
      this.entitySet = true;
    }
  }
}
