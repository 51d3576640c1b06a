using System;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The campaign's and tutorial's scenes: the tutorial arena's ball spawner, hidden instructions and gem spawner, the
    // tower's cutscene stage (an arena whose CutsceneLevel has its one PlayerSpawn for two, three and four), the victory
    // scene and the prefabs that the campaigns' custom events load from "Campaign/".
    public static partial class TestScene
    {
        /// <summary>The tutorial and campaign scenes registered by their level names (after Boot).</summary>
        public static void RegisterCampaignScenes()
        {
            SceneManager.SetContent("Tutorial", () =>
            {
                BuildArena("Tutorial");
                var level = Object.FindObjectOfType<TutorialLevel>();
                var spawner = Node<BallSpawner>("BallSpawner", level);
                spawner.ManualSpawning = true;
                spawner.transform.localPosition = new Vector3(1f, 1f);
                // Instructions start at their second move's place, (0, -200), where they rest
                // hidden.
                foreach (TransformMover instruction in level.Instructions)
                    instruction.transform.localPosition = instruction.MoveCommands[1].Position;
                var powerups = Object.FindObjectOfType<PowerupSpawner>();
                powerups.ManualSpawning = powerups.SpawnImmediately = true;
            });
            SceneManager.SetContent("Cutscene_Tower", () =>
            {
                BuildArena("Cutscene_Tower");
                var level = Object.FindObjectOfType<CutsceneLevel>();
                // The arena's one PlayerSpawn serves two, three and four players.
                level.PlayerSpawnsTwo = level.PlayerSpawnsThree = level.PlayerSpawnsFour = Object.FindObjectOfType<PlayerSpawn>();
            });
            SceneManager.SetContent("VictoryScene", BuildVictoryScene);
            Resources.Add("Campaign/magic_circle", Effect<SimpleAnimation>("MagicCircle").gameObject);
            var bolt = Spell<DamagingProjectile>("DarkBolt");
            Node<SpriteRenderer>("Sprite", bolt);
            Resources.Add("Spells/dark_bolt", bolt.gameObject);
        }

        private static void BuildVictoryScene()
        {
            var root = new GameObject("VictoryScene");
            root.SetActive(false);
            CameraRig(root.AddComponent<Scene>());
            var helper = Ui<VictorySceneHelper>("VictorySceneHelper", Ui<Canvas>("Canvas", root), typeof(AudioSource));
            helper.DeviceButton = DeviceButton("Button", helper);
            helper.EndButton = MenuButton("End", helper);
            Wire(helper).ChallengerSmiley.SetActive(false);
            root.SetActive(true);
        }
    

        /// <summary>The player goes after the ball and, as it comes (or lies) within reach, faces it and casts the catch:
        /// let go at once, held until the ball launches, or kept held (to aim it). Whether it was caught before stop().</summary>
        public static bool CatchBall(Player player, bool hold, bool keep, Func<bool> stop = null)
        {
            InputDevice device = player.InputDevice;
            // At most 1200 frames. stop is checked before each frame.
            for (int i = 0; i < 1200 && (stop == null || !stop()); i++)
            {
                // Read again each frame, since the entity or the ball can be gone or replaced.
                var controller = (PlayerController)player.PrimaryEntity;
                Ball ball = Ball.Balls.Count > 0 ? Ball.Balls[0] : null;
                if (controller == null || ball == null)
                {
                    FrameRunner.Run(1);
                    continue;
                }
                Vector2 to = ball.transform.position - controller.ColliderCenter, velocity = ball.Rigidbody2D.velocity;
                // Reach grows with the ball's speed: 0.12 times it, with 2.2 as the floor. At a
                // speed of 30 it is 3.6; below about 18.3 it is 2.2.
                bool still = velocity.magnitude < 0.1f, held = ball.CurrentCatchSpell != null, near = to.magnitude < Mathf.Max(2.2f, velocity.magnitude * 0.12f);
                // Casts only when the catch is Ready and the ball is free and near, and either
                // lying still or coming within 1.5.
                if (!held && near && (still || Coming(ball, controller.ColliderCenter, 1.5f)) && controller.CatchSpell.State == CatchSpell.CatchSpellState.Ready)
                {
                    Stick(device, to);
                    device.SetControlValue(InputControlType.Action1, 1f);
                    // The stick is aimed for one frame so the catch goes towards the ball, then it
                    // is freed.
                    FrameRunner.Run(1);
                    Stick(device, Vector2.zero);
                    // Waits up to 30 frames for a held ball or the end of the cast.
                    FrameRunner.RunUntil(() => controller.CatchSpell.HeldBalls.Count > 0 || controller.CatchSpell.State != CatchSpell.CatchSpellState.Casting, 30);
                    bool caught = controller.CatchSpell.HeldBalls.Count > 0;
                    if (caught && hold)
                        FrameRunner.RunUntil(() => controller.CatchSpell.HeldBalls.Count == 0, 300);
                    // The button stays down only when caught with keep.
                    if (!caught || !keep)
                        device.SetControlValue(InputControlType.Action1, 0f);
                    FrameRunner.Run(1);
                    if (caught)
                        return true;
                }
                else
                {
                    // after a ball that lies or flies harmless; away from one that another holds
                    bool harmless = still || ball.Owner == null || ball.Owner == controller.SpellOwner;
                    // With the ball held by someone, the player backs off within 4 and stands
                    // still beyond that. With a free ball he chases it past 1.5 when it is
                    // harmless or farther than 4.
                    Stick(device, held ? (to.magnitude < 4f ? -to : Vector2.zero) : to.magnitude > 1.5f && (harmless || to.magnitude > 4f) ? to : Vector2.zero);
                    FrameRunner.Run(1);
                }
            }
            Stick(device, Vector2.zero);
            return false;
        }

        /// <summary>Aims the ball that the player holds at the target, ahead of it as it moves (aimed again each frame), and
        /// lets go once it is aimed there.</summary>
        public static void ThrowAt(Player player, GameEntity target)
        {
            var controller = (PlayerController)player.PrimaryEntity;
            if (target != null && controller != null && Ball.Balls.Count > 0)
            {
                Transform ball = Ball.Balls[0].transform;
                FrameRunner.RunUntil(() =>
                {
                    if (controller == null || target == null)
                        return true;
                    // Leads by the target's velocity times the distance over 18. A target 9 away
                    // moving at 4 gets a lead of 2 along its path.
                    Vector3 lead = target.Rigidbody2D.velocity * (target.ColliderCenter - ball.position).magnitude / 18f;
                    Vector2 aim = (target.ColliderCenter + lead - ball.position).normalized;
                    Stick(player.InputDevice, aim);
                    return Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f;
                }, 25);
            }
            // Released even without a ball or target, so the catch button is never left down.
            player.InputDevice.SetControlValue(InputControlType.Action1, 0f);
            Stick(player.InputDevice, Vector2.zero);
        }

        /// <summary>Whether the ball comes at the point, to pass within that distance of it.</summary>
        public static bool Coming(Ball ball, Vector2 point, float distance)
        {
            Vector2 to = point - (Vector2)ball.transform.position, velocity = ball.Rigidbody2D.velocity.normalized;
            // The ball must head towards the point (dot above 0) and pass it closer than distance.
            // For velocity (1, 0) and offset (5, 1), the dot is 5 and the miss is 1. A still ball
            // normalizes to zero, so it never counts as coming.
            return Vector2.Dot(velocity, to) > 0f && Mathf.Abs(velocity.x * to.y - velocity.y * to.x) < distance;
        }
    }
}
