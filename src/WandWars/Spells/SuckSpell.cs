/*
 * After Duration seconds the spell stops its particle emission and disables its collider. It then
 * waits one particle start lifetime before destroying itself, and needs a ParticleSystem and a
 * Collider2D on the same object.
 */
using Staple;
namespace WandWars {
  using System.Collections;
  using UnityEngine;

  public class SuckSpell : Spell {
    public float Duration = 4;

    public override void Cast() {
      StartCoroutine(Run());
    }

    private IEnumerator Run() {
      yield return new WaitForSeconds(Duration);
      ParticleSystem particleSystem = GetComponent<ParticleSystem>();
      Utils.EnableEmission(particleSystem, false);
      GetComponent<Collider2D>().enabled = false;
      yield return new WaitForSeconds(particleSystem.startLifetime);
      Destroy(gameObject);
    }
  }
}
