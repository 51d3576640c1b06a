/*
 * Anything that can take an amount of damage from a source object.
 */
using UnityEngine;

namespace WandWars
{
    public interface IDamagable
    {
        GameObject gameObject { get; }

        bool TakeDamage(int amount, GameObject damageSource);
    }
}
