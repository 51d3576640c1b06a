/*
 * Freezes any GameEntity this object collides with, passing MinDuration and MaxDuration to
 * FreezeSpell.Freeze.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace WandWars
{
  public class OnCollisionFreeze : MonoBehaviour
  {
    public float MinDuration = 2.5f;
    public float MaxDuration = 4.5f;

    void OnCollisionEnter2D(Collision2D coll)
    {
      GameEntity entity = coll.gameObject.GetComponent<GameEntity>();
      if (entity != null)
      {
        FreezeSpell.Freeze(entity, MinDuration, MaxDuration);
      }
    }
  }
}
