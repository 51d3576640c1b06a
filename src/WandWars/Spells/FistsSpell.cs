/*
 * A container spell for a set of Fist hazards. It moves itself to y = 0 when created, and on Cast
 * hands its Owner to every Fist.
 */
using UnityEngine;
using Staple;

namespace WandWars
{
    public class FistsSpell : Spell
    {
        public Fist[] Fists;

        void Awake()
        {
            var pos = transform.position;
            // Only y is reset; x and z keep the spawn position.
            pos.y = 0;
            transform.position = pos;
        }

        public override void Cast()
        {
            foreach (var fist in Fists)
            {
                fist.Owner = Owner;
            }
        }

        public void Die()
        {
            Destroy(gameObject);
        }
    }
}
