using System;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    public class TutorialJobTests
    {
        [Fact]
        public void TheTutorialButtonStartsTheApprenticesLessonsOnThePadInUseAndEachInstructionIsCompletedInTurn()
        {
            TestScene.Boot();
            TestScene.RegisterCampaignScenes();
            InputDevice one = TestScene.AttachPad("Pad 1"), two = TestScene.AttachPad("Pad 2");
            TestScene.ToLobby();
            // The player gets the pad whose button chose the tutorial, not the first pad attached.
            TestScene.Press(two, InputControlType.Action1); // the tutorial button, taken on pad two
            Assert.True(FrameRunner.RunUntil(() => Game.State is Tutorial, 300));
            Player player = Assert.Single(((Tutorial)Game.State).Players);
            Assert.Equal("apprentice", player.Character.ShortName);
            Assert.Same(two, player.InputDevice);
            // The tutorial-played flag must already be saved to the binary UI save file in the
            // data path.
            Assert.True(SaveFile<GameUISettings>.Load(Application.dataPath + "/ui_save.dat", SaveFileStorageType.Binary).TutorialPlayed);

            // the sorcerer's words wait for the apprentice's Y: pad one's is ignored
            var level = (TutorialLevel)Level.Instance;
            // An instruction is shown at local y 0 and done once moved down to -200. Both checks
            // allow 0.01 of slack.
            Func<int, bool> shown = i => level.Instructions[i].transform.localPosition.y > -0.01f;
            Func<int, bool> done = i => level.Instructions[i].transform.localPosition.y < -199.99f;
            PlayerController sorcerer = null;
            // The sorcerer is the only controller with no Player.
            Assert.True(FrameRunner.RunUntil(() => (sorcerer = Object.FindObjectsOfType<PlayerController>().FirstOrDefault(c => c.Player == null)) != null, 300));
            SpeechBubble tutor = sorcerer.SpeechBubble.Speech;
            Assert.True(FrameRunner.RunUntil(() => tutor.Button.gameObject.activeSelf, 600));
            // Pad one's Y, then twenty frames: the sorcerer must still be waiting.
            TestScene.Press(one, InputControlType.Action4);
            FrameRunner.Run(20);
            Assert.True(tutor.Button.gameObject.activeSelf);

            // 0: the sphere caught; 1: caught again and held until it launches, charged
            Talk(tutor, two, () => shown(0) && PlayerInput.Enabled);
            Assert.True(TestScene.CatchBall(player, false, false));
            Assert.True(FrameRunner.RunUntil(() => done(0), 300));
            Assert.True(FrameRunner.RunUntil(() => shown(1), 300));
            Assert.True(TestScene.CatchBall(player, true, false));
            Assert.True(FrameRunner.RunUntil(() => done(1), 300));

            // the four practice pumpkins, each hit by the sphere: the apprentice walks up to the nearest, takes the sphere put
            // still at his side and throws it; a miss, and he tries again from another side
            Talk(tutor, two, () => EntityTracker.Instance.Entities.Count(e => e.GetComponent<TrainingDummyAI>() != null) == 4 && Ball.Balls.Count > 0);
            Func<GameEntity> pumpkin = () => EntityTracker.Instance.Entities.Where(e => e.GetComponent<TrainingDummyAI>() != null)
                .OrderBy(e => (e.transform.position - player.PrimaryEntity.transform.position).magnitude).FirstOrDefault();
            // At most thirty attempts. The helper returns null once no pumpkin is left.
            for (int k = 0; k < 30 && pumpkin() != null; k++)
            {
                GameEntity target = pumpkin();
                Vector2 side = Beside(player, target, k);
                Ball ball = Ball.Balls[0];
                // The ball is set 0.8 units from the apprentice's centre, towards the pumpkin,
                // which he faces from 2.5 units away.
                ball.transform.position = player.PrimaryEntity.ColliderCenter - (Vector3)(side * 0.8f);
                ball.Rigidbody2D.velocity = Vector2.zero;
                if (TestScene.CatchBall(player, false, true))
                {
                    TestScene.ThrowAt(player, target);
                    // Unity's == makes a destroyed target compare equal to null.
                    FrameRunner.RunUntil(() => target == null || !target.gameObject.activeInHierarchy, 30);
                }
            }
            Assert.DoesNotContain(EntityTracker.Instance.Entities, e => e.GetComponent<TrainingDummyAI>() != null);

            // 2: a magic arrow at the sphere, stopped before each try, sets it floating
            Talk(tutor, two, () => shown(2));
            Ball sphere = Ball.Balls[0];
            // The sphere is stopped before each try, so the intercept is worked out for a target
            // at rest.
            for (int k = 0; k < 20 && sphere.State != Ball.BallState.Floating; k++)
            {
                sphere.Rigidbody2D.velocity = Vector2.zero;
                Arrow(player, sphere.transform, sphere.Rigidbody2D, () => sphere.State == Ball.BallState.Floating);
            }
            Assert.True(FrameRunner.RunUntil(() => done(2), 300));

            // 3 (the arrow's instruction again): the training dummy turned into a chicken
            Talk(tutor, two, () => shown(2) && PlayerInput.Enabled);
            // The only entity with no Player that isn't the sorcerer.
            GameEntity dummy = EntityTracker.Instance.Entities.Single(e => e.Player == null && e != sorcerer);
            for (int k = 0; k < 5 && dummy.Avatar == dummy.OriginalAvatar; k++)
                Arrow(player, dummy.transform, dummy.Rigidbody2D, () => dummy.Avatar != dummy.OriginalAvatar);
            Assert.True(FrameRunner.RunUntil(() => done(2), 300));
            Assert.True(FrameRunner.RunUntil(() => dummy.Avatar == dummy.OriginalAvatar, 300)); // until the hex ends

            // 4: the gem's fireball, aimed at the last dummy as it walks (a miss, and he takes the next gem and tries from
            // another side)
            Talk(tutor, two, () => shown(3) && PowerupItem.Items.Any(item => item.gameObject.activeInHierarchy));
            dummy = EntityTracker.Instance.Entities.Single(e => e.Player == null && e != sorcerer);
            for (int k = 0; k < 20 && dummy != null; k++)
            {
                PowerupItem gem = null;
                FrameRunner.RunUntil(() => (gem = PowerupItem.Items.FirstOrDefault(item => item.gameObject.activeInHierarchy)) != null, 300);
                // He walks onto the gem until he holds the ultimate powerup.
                WalkTo(player, () => gem.transform.position, () => player.PrimaryEntity.Inventory.GetPowerup(PowerupType.Ultimate) != null);
                // Only the walk matters here; the side it returns isn't needed.
                Beside(player, dummy, k);
                for (int i = 0; i < 3; i++)
                {
                    Vector3 to = dummy.ColliderCenter - player.PrimaryEntity.ShootPosition.position;
                    // Aims ahead by the dummy's motion over distance/40 + 0.05 seconds. At 8 units
                    // away that is 0.25 s of its velocity.
                    TestScene.Stick(two, to + (Vector3)dummy.Rigidbody2D.velocity * (to.magnitude / 40f + 0.05f));
                    FrameRunner.Run(1);
                }
                TestScene.Stick(two, Vector2.zero);
                TestScene.Press(two, InputControlType.Action2);
                FrameRunner.RunUntil(() => dummy == null, 200);
            }
            // A destroyed dummy compares equal to null, which ends the loop above.
            Assert.True(dummy == null);
            Assert.True(FrameRunner.RunUntil(() => done(3), 300));

            // the sorcerer leaves the apprentice, and the game goes back to the lobby
            Talk(tutor, two, () => Game.State is GameLobby);
            Assert.Empty(FrameRunner.Errors);
        }

        /// <summary>Runs (at a faster frame) through the sorcerer's words, pressing Y each time that he waits for it, until the condition.</summary>
        private static void Talk(SpeechBubble tutor, InputDevice device, Func<bool> until)
        {
            FrameRunner.FrameTime = 1f / 20f;
            // At most 3000 steps. Each step either presses Y while the button shows or runs one
            // frame.
            for (int i = 0; i < 3000 && !until(); i++)
                if (tutor != null && tutor.Button.gameObject.activeSelf)
                    TestScene.Press(device, InputControlType.Action4);
                else
                    FrameRunner.Run(1);
            // Always left at sixty a second, which the aiming and walking after each Talk assume.
            FrameRunner.FrameTime = 1f / 60f;
            Assert.True(until());
        }

        /// <summary>Charges a magic arrow, aimed where it meets the target on its way, and lets it go once it is aimed
        /// there and the meeting is near (for a sphere: before its next bounce off the fence).</summary>
        private static void Arrow(Player player, Transform target, Rigidbody2D body, Func<bool> hit)
        {
            InputDevice device = player.InputDevice;
            var controller = (PlayerController)player.PrimaryEntity;
            // Holding Action3 charges the shot. The loop gives up after 88 frames and lets go
            // anyway.
            device.SetControlValue(InputControlType.Action3, 1f);
            for (int f = 0; f < 88; f++)
            {
                Vector2 to = (Vector2)target.position - (Vector2)controller.ColliderCenter, velocity = body.velocity;
                // The shot's speed, never taken below 4.
                float speed = controller.CurrentArcaneShot != null ? Mathf.Max(controller.CurrentArcaneShot.CurrentSpeed, 4f) : 4f;
                // Solves |to + velocity·t| = speed·t, that is (v² − s²)t² + 2(to·v)t + to² = 0.
                float a = velocity.sqrMagnitude - speed * speed, b = 2f * Vector2.Dot(to, velocity), c = to.sqrMagnitude;
                // While the target is slower than the shot, a < 0 and this is the positive root. A
                // negative discriminant is clamped to 0. Example: at rest 2 units away at speed 4,
                // a = -16, b = 0, c = 4, so time = 0.5. If a is 0 the time isn't finite, and the
                // release check below fails.
                float time = (-b - Mathf.Sqrt(Mathf.Max(0f, b * b - 4f * a * c))) / (2f * a);
                Vector2 meet = (Vector2)target.position + velocity * time, aim = meet - (Vector2)controller.ColliderCenter;
                TestScene.Stick(device, aim);
                FrameRunner.Run(1);
                // Released only after 15 frames of charge, once the shot exists. The meeting must
                // come within 0.4 s, inside |x| < 11 and |y| < 5.5, and the aim must be within 3
                // degrees of the shot.
                if (f > 15 && controller.CurrentArcaneShot != null && time > 0f && time < 0.4f && Mathf.Abs(meet.x) < 11f && Mathf.Abs(meet.y) < 5.5f
                    && Vector2.Angle(controller.CurrentArcaneShot.Direction, aim) < 3f)
                    break;
            }
            device.SetControlValue(InputControlType.Action3, 0f);
            TestScene.Stick(device, Vector2.zero);
            FrameRunner.RunUntil(hit, 30);
        }

        /// <summary>The player walks up to the target, to a side of it turned a quarter further at each attempt (a wall may
        /// stand between them on one side); the side, from the target.</summary>
        private static Vector2 Beside(Player player, GameEntity target, int attempt)
        {
            // The offset from the target to the player, turned 90 degrees per attempt: attempt 2
            // is the opposite side. The spot is 2.5 units out.
            Vector2 side = ((Vector2)(player.PrimaryEntity.transform.position - target.transform.position)).normalized.Rotate(90f * attempt);
            Func<Vector3> spot = () => target.transform.position + (Vector3)(side * 2.5f);
            WalkTo(player, spot, () => (spot() - player.PrimaryEntity.transform.position).magnitude < 0.5f);
            return side;
        }

        private static void WalkTo(Player player, Func<Vector3> target, Func<bool> there)
        {
            // At most 300 frames. The stick is centred afterwards whether or not he arrived.
            for (int i = 0; i < 300 && !there(); i++)
            {
                TestScene.Stick(player.InputDevice, target() - player.PrimaryEntity.transform.position);
                FrameRunner.Run(1);
            }
            TestScene.Stick(player.InputDevice, Vector2.zero);
        }
    }
}
