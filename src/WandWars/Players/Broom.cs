/*
 * Moves itself each frame by Velocity scaled by the game clock's delta time, and turns smoothly
 * toward a given direction. It records its starting sprite so it can swap between that sprite and
 * UltimateSprite. It implements ICharacterActor, but every ability method is empty, and Move turns
 * toward the current velocity without reading its argument.
 */
using UnityEngine;

/// <summary>
/// This script is to do with the functionality of the broom
/// It is used to give some context to the ball while it is flying around 
/// the arena.
/// </summary>
namespace WandWars
{
    public class Broom : MonoBehaviour, ICharacterActor
    {
        #region Variables
        public Sprite UltimateSprite;

        public float PercentSpeed = 1f;
        #endregion

        #region Properties
        public Vector2 Velocity { get; set; }
        public SpriteRenderer SpriteRenderer { get; private set; }
        public Sprite NormalSprite { get; set; }
        #endregion

        #region Monobehaviour
        void Awake()
        {
            Velocity = Vector2.zero;
            SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
            // The sprite present at Awake becomes the one SetNormalSprite restores.
            NormalSprite = SpriteRenderer.sprite;


        }

        public void SetUltimateSprite()
        {

            SpriteRenderer.sprite = UltimateSprite;

        }

        public void SetNormalSprite()
        {
            // This guard lets the call do nothing when no SpriteRenderer was found.
            if (SpriteRenderer != null)
            {
                SpriteRenderer.sprite = NormalSprite;
            }
        }

        public void TurnIntoRocket()
        {

        }

        public void SetDirection(Vector2 dir)
        {
            var rot = dir.ToZQuaternion();
            // Each call moves the rotation 46% of the way toward the target. Repeated calls close
            // in gradually rather than snapping.
            transform.rotation = Quaternion.Lerp(transform.rotation, rot, 0.46f);
        }

        void Update()
        {
            // The game clock's delta is used, so the broom moves only as fast as that clock runs.
            transform.position += Velocity.ToVector3() * Staple.GameTime.Instance.DeltaTime(TimeClock.Game);
        }
        #endregion

        #region ICharacterActor
        public void Move(Vector2 direction)
        {
            // The broom faces its own travel direction.
            SetDirection(Velocity.normalized);
        }

        public void AbilityOne()
        {

        }
        public void AbilityOneRelease()
        {

        }
        public void AbilityTwo() { }
        public void AbilityThree()
        {

        }
        public void AbilityThreeRelease()
        {

        }
        public void AbilityFour(){ }
        #endregion
    }
}
