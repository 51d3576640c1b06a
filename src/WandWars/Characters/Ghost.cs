/*
 * Ghost is a character that turns one step's move input into acceleration, and drifts back along a
 * fixed direction at double speed whenever it is off the play area. While enabled it is registered
 * with Level for resets, and a reset destroys it instead of restoring it. Start turns off its
 * inventory and lowers both drag values, so it coasts more than the base entity.
 */
using UnityEngine;

namespace WandWars
{
    public class Ghost : GameEntity, ILevelResetHandler, ICharacterActor
    {
        private Vector2 moveDirection;

        public virtual void Move(Vector2 direction)
        {
            moveDirection = direction;
            // A zero input leaves lastMoveDirection as it was, so the base Update keeps the ghost
            // facing its last heading after input stops.
            if (direction != Vector2.zero)
            {
                lastMoveDirection = direction;
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // playArea is filled by CheckPlayArea from the base PlatformCheck coroutine, so a null
            // here means the ghost is off every play area.
            if (playArea)
                rigidbody2D.velocity += moveDirection * Speed * Time.fixedDeltaTime;
            else
                rigidbody2D.velocity += transform.GetDirection2D(Vector3.zero) * Speed * 2.0f * Time.fixedDeltaTime;

            // Input is cleared after every physics step, so Move must be called again before each
            // step or the ghost only drifts under drag.
            moveDirection = Vector2.zero;
        }

        public void AbilityOne()
        {

        }

        public void AbilityOneRelease()
        {

        }

        public void AbilityThree()
        {

        }

        public void AbilityThreeRelease()
        {

        }

        public void AbilityTwo()
        {

        }

        public void AbilityFour()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Level.AddResetable(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Level.RemoveResetable(this);
        }

        protected override void Start()
        {
            base.Start();

            Inventory.Disabled = true;

            // The base FixedUpdate reads these: below speed 6 it uses floatingDrag, so a ghost at
            // speed 3 gets drag 0.5 instead of the default 2.
            drag = 5;
            floatingDrag = 0.5f;
        }

        #region ILevelResetHandler

        public void OnLevelReset()
        {
            // Destroy also triggers OnDisable, which removes the ghost from Level's reset list.
            Destroy(gameObject);
        }

        #endregion
    }
}
