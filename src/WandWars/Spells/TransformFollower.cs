/*
 * Each frame this object moves to the target's world position plus a fixed world-space offset, and
 * it stops moving once the target is gone.
 */
using Staple;
using UnityEngine;

namespace WandWars {
  public class TransformFollower : MonoBehaviour {
    public Transform Target;
    public Vector3 Offset;

    void Update() {
      if (Target != null) {
        transform.position = Target.transform.position + Offset;
      }
    }
  }
}
