/*
 * The commands PlayerInput sends: move in a direction, three abilities, two with releases.
 */
using UnityEngine;

namespace WandWars
{
    public interface ICharacterActor
    {
        void Move(Vector2 direction);

        void AbilityOne();

        void AbilityOneRelease();

        void AbilityTwo();

        void AbilityThree();

        void AbilityThreeRelease();
    }
}
