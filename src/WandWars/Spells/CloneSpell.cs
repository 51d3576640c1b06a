/*
 * Spawns NumberOfClones copies of the caster's entity, each loaded from Resources under
 * "Entities/" plus the entity's name and placed 0.3 units from the spell in a random direction.
 * Each clone is registered with the owning player, then the effect is spawned and the spell
 * destroys itself. The coroutine never yields before its end, so all of it runs inside Cast.
 */
using Staple;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
    public class CloneSpell : Spell
    {
        public int NumberOfClones = 2;

        public GameObject CloneEffectPrefab;
      

        public override void Cast()
        {
            StartCoroutine(Run());
        }

        private IEnumerator Run()
        {
            int i = 0;
            while (i < NumberOfClones)
            {
                if (Owner.Entity != null)
                {
                    // If the prefab is missing, that clone is skipped silently and the loop
                    // counter still advances.
                    PlayerController clonePrefab = Resources.Load<PlayerController>("Entities/" + Owner.Entity.name);
                    if (clonePrefab != null)
                    {

                        var kagebunshinNoPosition = transform.position + UnityEngine.Random.insideUnitCircle.normalized.ToVector3() * .3f;
                        var clone = Scene.InstantiateInScene<PlayerController>(clonePrefab, kagebunshinNoPosition, Quaternion.identity);

                        // The owner entity is used as a PlayerController so its arcane shot damage
                        // mode can be copied to the clone.
                        var caster = Owner.Entity as PlayerController;
                        clone.ArcaneShotDamageMode = caster.ArcaneShotDamageMode;
                        if (Owner.Entity.Player != null)
                        {
                            Owner.Entity.Player.AddEntity(clone,false);
                        }
                        clone.Avatar.Audio.PlayRandomVoiceSnippet();
                    }
                }
                i++;
            }
            Scene.InstantiateInScene(CloneEffectPrefab, transform.position, Quaternion.identity);

            Destroy(gameObject);
            yield break;
        }
    }
}
