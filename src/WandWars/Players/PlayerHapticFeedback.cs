/*
 * Turns the player's gameplay events into controller vibration on the input device of the same
 * GameObject. Awake looks up both components, and OnEnable subscribes to damage, catch, launch and
 * death events; each handler calls the vibrator with a fixed strength.
 */
using UnityEngine;
using InControl;

namespace WandWars
{
    public class PlayerHapticFeedback : MonoBehaviour
    {
        private PlayerController playerController;
        private InputDevice inputDevice;

        private void Awake()
        {
            playerController = GetComponent<PlayerController>();
            inputDevice = GetComponent<PlayerInput>().InputDevice;
        }

        private void OnEnable()
        {
            // Subscribes only when both components exist, but OnDisable unsubscribes whenever the
            // controller exists, which is harmless if no handler was added.
            if (playerController != null && inputDevice != null)
            {
                playerController.Damaged += OnPlayerDamaged;
                playerController.BallCaught += OnPlayerBallCaught;
                playerController.BallLaunched += OnPlayerBallLaunched;
                playerController.Died += OnPlayerDied;
            }
        }
        
        private void OnDisable()
        {
            if (playerController != null)
            {
                playerController.Damaged -= OnPlayerDamaged;
                playerController.BallCaught -= OnPlayerBallCaught;
                playerController.BallLaunched -= OnPlayerBallLaunched;
                playerController.Died -= OnPlayerDied;
            }
        }

        private void OnPlayerDamaged(GameObject damageSource)
        {
            InputVibrator.Instance.Vibrate(inputDevice, 0.7f, 0.7f);
        }
        
        private void OnPlayerDied(GameEntity deadEntity, GameObject killSource)
        {
            InputVibrator.Instance.Vibrate(inputDevice, 0.7f, 1f);
        }

        private void OnPlayerBallCaught(CatchSpell.BallInfo ballInfo)
        {
            // The second value scales with the ball's launch delay; a LaunchDelay of 1.5 gives
            // 0.3.
            InputVibrator.Instance.Vibrate(inputDevice, 0.5f, ballInfo.LaunchDelay * 0.2f);
        }

        private void OnPlayerBallLaunched()
        {
            InputVibrator.Instance.Vibrate(inputDevice, 0.3f, 0.2f);
        }
    }
}
