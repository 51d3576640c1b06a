/*
 * Boots in pixel-precise scaling inside a 1600×900 window and checks the game camera's viewport
 * rectangle. It then hooks the scene loader and state machine events to record, at scene load and
 * at match start, whether the diamond transition covers the screen and where the camera is.
 * Finally it measures how far a ball catch shakes the camera and checks that the follow returns it
 * to centre. The finally block restores a 1920×1080 full-screen resolution whether the test passes
 * or not.
 */
using InControl;
using Staple;
using Staple.Cam;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    public class CameraJobTests
    {
        [Fact]
        public void AMatchStartsBehindTheDiamondForcesAndFollowsTheCameraAShakeReturnsAndTheVideoSettingsFitTheViewport()
        {
            try
            {
                TestScene.BootWithSettings(settings =>
                {
                    settings.ScalingMode = VideoScalingMode.PixelPrecise;
                    settings.CustomWidth = 1600;
                    settings.CustomHeight = 900;
                    settings.ScreenShakeAmount = 0.5f;
                });
                // 640x360 twice over, centred in the 1600x900 window
                Rect viewport = GameRenderer.Instance.GameCamera.rect;
                // Width 640 × 2 = 1280 of 1600 gives 0.8, leaving (1600 − 1280) / 2 = 160 px per
                // side, which is 0.1. Height 360 × 2 = 720 of 900 gives 0.8, with 90 px per side,
                // also 0.1.
                Assert.Equal(0.1f, viewport.x, 5);
                Assert.Equal(0.1f, viewport.y, 5);
                Assert.Equal(0.8f, viewport.width, 5);
                Assert.Equal(0.8f, viewport.height, 5);

                InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
                TestScene.ToLobby();
                var diamond = (DiamondTransition)Transitions.GetTransitionOfType(TransitionType.Diamond);
                bool started = false, coveredAtLoad = false, coveredAtStart = false;
                Vector3 cameraAtStart = Vector3.one;
                // Fires before the old scene goes. It only counts as covered if the diamond is
                // active and its graphic has grown all the way to TargetScale.
                SceneLoader.BeforeSceneChanged += () => coveredAtLoad = diamond.gameObject.activeSelf && diamond.Graphic.localScale.x == diamond.TargetScale;
                // Moving the camera off centre here means the later (0, 0, -10) check proves the
                // match start placed the camera itself.
                SceneLoader.SceneChanged += () => Camera.main.transform.position = new Vector3(4f, 2f, -10f); // where the scene was left
                // Captures the transition and camera state at the moment the match becomes the
                // game state. A zero mask scale means the diamond still hides everything.
                Game.GameStateMachine.StateChanged += state =>
                {
                    started = true;
                    coveredAtStart = diamond.gameObject.activeSelf && diamond.Mask.localScale == Vector3.zero;
                    cameraAtStart = CameraController.Camera.transform.position;
                };
                TestScene.StartMatch<Deathmatch>(MatchType.Deathmatch, 2, TestScene.Duel(one, two));
                Assert.True(FrameRunner.RunUntil(() => started, 300));
                Assert.True(coveredAtLoad);
                Assert.True(coveredAtStart);
                Assert.Equal(new Vector3(0f, 0f, -10f), cameraAtStart);
                // The diamond turns itself off only after opening fully, which leaves its mask at
                // TargetScale on both axes.
                Assert.True(FrameRunner.RunUntil(() => !diamond.gameObject.activeSelf, 120));
                Assert.Equal(new Vector3(diamond.TargetScale, diamond.TargetScale, 1f), diamond.Mask.localScale);

                // the ball's owner catches it: the camera shakes by no more than the catch's shake at the saved setting,
                // and the match's follow brings it back
                FrameRunner.FrameTime = 1f / 20f; // coarse frames through the versus screen and the announcements
                // Waiting for an owner ensures there is a player whose pad can trigger the catch.
                Assert.True(FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null, 300));
                FrameRunner.FrameTime = 1f / 60f;
                Ball ball = Ball.Balls[0];
                var controller = (PlayerController)ball.Owner.Player.PrimaryEntity;
                CameraFollow camera = CameraController.Camera;
                // The centre is taken before Action1 is held, so every later offset is caused by
                // the catch and the follow.
                Vector3 centre = camera.transform.position;
                float largest = 0f;
                ball.Owner.Player.InputDevice.SetControlValue(InputControlType.Action1, 1f);
                for (int frame = 0; frame < 30; frame++)
                {
                    FrameRunner.Run(1);
                    Vector3 offset = camera.transform.position - centre;
                    // Tracks the largest offset on either axis over 30 frames, half a second at
                    // 1/60.
                    largest = Mathf.Max(largest, Mathf.Max(Mathf.Abs(offset.x), Mathf.Abs(offset.y)));
                }
                Assert.True(controller.CatchSpell.Holding);
                // The lower bound proves a shake happened. The upper bound is the catch's minimum
                // shake scaled by the 0.5 saved setting, so the setting must have been applied.
                Assert.InRange(largest, 0.001f, controller.CatchSpell.ScreenShakeAmount.Min * 0.5f);
                // The follow must bring the camera back to within a thousandth of a unit of its
                // centre.
                Assert.True(FrameRunner.RunUntil(() => Vector3.Distance(camera.transform.position, centre) < 0.001f, 120));
                Assert.Empty(FrameRunner.Errors);
            }
            finally
            {
                Screen.SetResolution(1920, 1080, true);
            }
        }
    }
}
