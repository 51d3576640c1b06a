/*
 * A chicken entity that takes movement and ability input through ICharacterActor, forwarding
 * abilities to its avatar and applying movement as velocity in the physics step. It registers with
 * Level while enabled and destroys itself when the level resets.
 */
using Staple;
using UnityEngine;
using UnityEngine.UI;

namespace WandWars
{
    public class Chicken : GameEntity, ILevelResetHandler, ICharacterActor
    {
        private Vector2 moveDirection;

        public virtual void Move(Vector2 direction)
        {
            // The direction is consumed and cleared in the next FixedUpdate, so Move must be
            // called every physics step to keep moving.
            moveDirection = direction;
            if (direction != Vector2.zero)
            {
                // A zero input leaves the last facing direction unchanged.
                this.lastMoveDirection = direction;
            }
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.playArea)
            {
                rigidbody2D.velocity += moveDirection * this.Speed * Time.fixedDeltaTime;
            }
            else
            {
                // When playArea is not set, the chicken is pushed along
                // transform.GetDirection2D(Vector3.zero) at twice its Speed, with no player input.
                rigidbody2D.velocity += transform.GetDirection2D(Vector3.zero) * this.Speed * 2f * Time.fixedDeltaTime;
            }

            moveDirection = Vector2.zero;
        }

        public void AbilityOne()
        {
            Avatar.AbilityOne();
        }

        public void AbilityOneRelease()
        {
            Avatar.AbilityOneRecovery();
        }

        public void AbilityThree()
        {
            Avatar.AbilityThree();
        }

        public void AbilityThreeRelease()
        {
            Avatar.AbilityThreeRecovery();
        }

        public void AbilityTwo()
        {
            Avatar.AbilityTwo();
        }

        public void AbilityFour()
        {

        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registration pairs with OnDisable so a disabled chicken gets no reset callbacks.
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

            this.Inventory.Disabled = true;
            // High ground drag with lower floating drag makes the chicken stop quickly on ground.
            this.drag = 15f;
            this.floatingDrag = 1.5f;
        }

        public void OnLevelReset()
        {
            Destroy(gameObject);
        }
    }
}
