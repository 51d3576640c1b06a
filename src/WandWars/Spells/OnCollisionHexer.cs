/*
 * Hexes any GameEntity this object collides with for Duration. An entity whose "hex" routine is
 * already running is skipped, so a second hex does not start on top of the first.
 */
using Staple;
using UnityEngine;
using UnityEngine.Assertions;

namespace WandWars
{
  public class OnCollisionHexer : MonoBehaviour
  {
    public float Duration = 1.3f;

    void OnCollisionEnter2D(Collision2D coll)
    {
      GameEntity entity = coll.gameObject.GetComponent<GameEntity>();
      if (entity != null && !entity.AnyRoutinesRunning("hex"))
      {
        entity.StartRoutine("hex", HexSpell.TransformIntoAvatar(entity, entity.HexPrefab, Duration));
      }
    }
  }
}
