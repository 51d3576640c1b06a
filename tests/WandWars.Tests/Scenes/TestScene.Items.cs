using System;
using System.Linq;
using InControl;
using UnityEngine;
using Xunit;

namespace WandWars.Tests
{
    // The character, team and powerup jobs' part: a player's hands on a pad or the keyboard (a direction held, a button,
    // steering to a place, a throw), and the item prefabs that the spawn lists do not hold.
    public static partial class TestScene
    {
        /// <summary>Holds the device's direction (a longer one at length 1; zero lets go): a pad's left stick at it, the
        /// keyboard's arrow keys of its eighth (none for a part under sin 22.5° of a whole push).</summary>
        public static void Hold(InputDevice device, Vector2 direction)
        {
            // Only a direction longer than 1 is shortened; a shorter one keeps its length, so a
            // half push stays a half push on a pad.
            direction = direction.magnitude > 1f ? direction.normalized : direction;
            if (device is KeyboardDevice)
            {
                KeyboardSettings keys = Game.KeyboardSettings;
                // 0.38 is about sin 22.5°, so a part above it presses its key. For example, (0.9,
                // 0.3) presses only Right. One axis can never be above 0.38 and below -0.38 at
                // once, so opposite keys are never held together.
                Key(keys.Right, direction.x > 0.38f);
                Key(keys.Left, direction.x < -0.38f);
                Key(keys.Up, direction.y > 0.38f);
                Key(keys.Down, direction.y < -0.38f);
                return;
            }
            // Each half axis takes only its own sign's part. For example, (-0.5, 0.8) sets Left
            // 0.5, Up 0.8, and Right and Down 0.
            device.SetControlValue(InputControlType.LeftStickRight, Mathf.Max(0f, direction.x));
            device.SetControlValue(InputControlType.LeftStickLeft, Mathf.Max(0f, -direction.x));
            device.SetControlValue(InputControlType.LeftStickUp, Mathf.Max(0f, direction.y));
            device.SetControlValue(InputControlType.LeftStickDown, Mathf.Max(0f, -direction.y));
        }

        /// <summary>Holds the device's direction pushed all the way (zero lets go).</summary>
        public static void Stick(InputDevice device, Vector2 direction)
        {
            // A zero vector normalizes to zero in Unity, so zero still lets go.
            Hold(device, direction.normalized);
        }

        /// <summary>Holds a button down or lets it go: a pad's, or the key that the keyboard settings give the action.</summary>
        public static void Button(Player player, InputControlType control, bool down)
        {
            if (!(player.InputDevice is KeyboardDevice))
            {
                player.InputDevice.SetControlValue(control, down ? 1f : 0f);
                return;
            }
            KeyboardSettings keys = Game.KeyboardSettings;
            // Any control other than Action1, Action2 or Action3 goes to the Y key.
            Key(control == InputControlType.Action1 ? keys.A : control == InputControlType.Action2 ? keys.B : control == InputControlType.Action3 ? keys.X : keys.Y, down);
        }

        private static void Key(KeyCode key, bool down)
        {
            if (down)
                Input.PressKey(key);
            else
                Input.ReleaseKey(key);
        }

        /// <summary>Each frame pushes the players' directions so that their characters go to the points and stay there
        /// (towards the point, easing off on the way); false if they are not there within the frames. Then lets go.</summary>
        public static bool Steer(int maxFrames, params (Player player, Vector2 point)[] moves)
        {
            // a key pushes a whole step at once: on the keyboard the hands push for a bigger difference and are content further off
            Func<Player, bool> there = player =>
            {
                // A player without a character counts as there, so he never holds the run up.
                bool keys = player.InputDevice is KeyboardDevice;
                Vector2 point = moves.First(m => m.player == player).point;
                GameEntity entity = player.PrimaryEntity;
                return entity == null || ((Vector2)entity.transform.position - point).magnitude < (keys ? 0.8f : 0.3f)
                    && entity.Velocity.magnitude < (keys ? 4.5f : 1f);
            };
            // still counts the frames in a row on which everyone is there. The run ends on the
            // fourth such frame, so a character passing the point at speed does not count.
            int still = 0;
            bool arrived = FrameRunner.RunUntil(() =>
            {
                // Players without a character are skipped, and their device is left as it was.
                foreach (var (player, point) in moves.Where(m => m.player.PrimaryEntity != null))
                {
                    GameEntity entity = player.PrimaryEntity;
                    Vector2 to = point - (Vector2)entity.transform.position;
                    // The push is the wanted velocity (4 per unit of distance, at most 8) less the
                    // present velocity, scaled down. For example, 1 unit off and at rest gives 4 ×
                    // 0.15 = 0.6 on a pad, or 4 × 0.19 = 0.76 on the keyboard, which is over the
                    // key threshold.
                    Vector2 push = (to.normalized * Mathf.Min(8f, to.magnitude * 4f) - entity.Velocity) * (player.InputDevice is KeyboardDevice ? 0.19f : 0.15f);
                    // Once there, the hands let go instead of pushing to hold the point.
                    Hold(player.InputDevice, there(player) ? Vector2.zero : push);
                }
                still = moves.All(m => there(m.player)) ? still + 1 : 0;
                return still > 3;
            }, maxFrames);
            // The hands let go whether or not everyone arrived.
            foreach (var move in moves)
                Hold(move.player.InputDevice, Vector2.zero);
            return arrived;
        }

        /// <summary>The player turns to the ball lying by him and catches it, aims at the target (the keyboard to the
        /// eighth it is in) as it goes and lets go; false if he never holds it.</summary>
        public static bool Throw(Player player, Player target)
        {
            var controller = (PlayerController)player.PrimaryEntity;
            // This takes the ball nearest the character; First throws when there is no ball.
            Ball ball = Ball.Balls.OrderBy(b => Vector2.Distance(b.transform.position, controller.transform.position)).First();
            Hold(player.InputDevice, (ball.transform.position - controller.transform.position).normalized);
            Button(player, InputControlType.Action1, true);
            // The aiming below runs even when the ball was never held; caught only sets the
            // result.
            bool caught = FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30);
            FrameRunner.RunUntil(() =>
            {
                // The aim is worked out anew each frame as the ball moves. On the keyboard it is
                // snapped to its eighth, so the angle test compares against a direction the keys
                // can give.
                Vector2 aim = (target.PrimaryEntity.transform.position - ball.transform.position).normalized;
                if (player.InputDevice is KeyboardDevice)
                    aim = Eighth(aim);
                Hold(player.InputDevice, aim);
                // This stops within 1.5° or after 25 frames; the button is let go either way.
                return Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f;
            }, 25);
            Button(player, InputControlType.Action1, false);
            Hold(player.InputDevice, Vector2.zero);
            return caught;
        }

        /// <summary>Once the round is on (waited for in coarse frames), the player whose ball it is throws it at the other,
        /// who dies, and the round ends; the thrower, or null when the match ended first.</summary>
        public static Player WinARound(MatchBase match)
        {
            // The frame is 1/20 s while waiting, so 600 frames is 30 s. It goes back to 1/60 s
            // before the early return too.
            FrameRunner.FrameTime = 1f / 20f;
            // && binds before ||: this waits for input on with one owned ball, or for the match to
            // leave InProgress. on is false when the match ended or the wait ran out.
            bool on = FrameRunner.RunUntil(() => PlayerInput.Enabled && Ball.Balls.Count == 1 && Ball.Balls[0].Owner != null
                || match.MatchState != MatchState.InProgress, 600) && match.MatchState == MatchState.InProgress;
            FrameRunner.FrameTime = 1f / 60f;
            if (!on)
                return null;
            // Single throws unless exactly one other player is in the match.
            Player thrower = Ball.Balls[0].Owner.Player, target = match.Players.Single(p => p != thrower);
            Assert.True(Throw(thrower, target));
            // The target must lose his entities within 90 frames.
            Assert.True(FrameRunner.RunUntil(() => !target.HasEntities, 90));
            FrameRunner.FrameTime = 1f / 20f;
            // This waits for the round's end (input off) or the match's, at most 300 coarse frames
            // (15 s).
            FrameRunner.RunUntil(() => !PlayerInput.Enabled || match.MatchState != MatchState.InProgress, 300);
            FrameRunner.FrameTime = 1f / 60f;
            return thrower;
        }

        /// <summary>When both can play, the shooter holds the hex button with the stick on the target until the charged
        /// hex flies; true when it outs the target.</summary>
        public static bool Hex(Player shooter, Player target)
        {
            FrameRunner.FrameTime = 1f / 20f;
            // This waits at most 100 coarse frames (5 s) until the target can be hit and the
            // shooter can cast; otherwise the assert fails.
            Assert.True(FrameRunner.RunUntil(() => target.HasEntities && target.PrimaryEntity.gameObject.activeInHierarchy
                && !target.PrimaryEntity.ImmuneToDamage && ((PlayerController)shooter.PrimaryEntity).CanCast, 100));
            FrameRunner.FrameTime = 1f / 60f;
            InputDevice device = shooter.InputDevice;
            // The transforms are taken once. Once the victim's object is destroyed, Unity's ==
            // makes it equal null, which ends the loop.
            Transform from = shooter.PrimaryEntity.transform, victim = target.PrimaryEntity.transform;
            device.SetControlValue(InputControlType.Action3, 1f);
            bool outed = FrameRunner.RunUntil(() =>
            {
                // Stick normalizes, so this is always a full push at the target.
                if (victim != null)
                    Stick(device, victim.position - from.position);
                return victim == null;
            }, 150);
            device.SetControlValue(InputControlType.Action3, 0f);
            Stick(device, Vector2.zero);
            // One more frame runs with the button and the stick let go.
            FrameRunner.Run(1);
            return outed;
        }

        /// <summary>The direction that the keyboard's arrow keys give for a direction: the middle of its eighth.</summary>
        public static Vector2 Eighth(Vector2 direction)
        {
            direction = direction.normalized;
            // Each part over 0.38 becomes its sign, then the whole is normalized. For example,
            // (0.9, 0.3) gives (1, 0), and (0.7, 0.7) gives (0.71, 0.71).
            return new Vector2(Mathf.Abs(direction.x) > 0.38f ? Mathf.Sign(direction.x) : 0f, Mathf.Abs(direction.y) > 0.38f ? Mathf.Sign(direction.y) : 0f).normalized;
        }

        /// <summary>The freeze: the spell with its trigger area on the part that it grows (to FinalScale wide).</summary>
        private static FreezeSpell FreezePrefab()
        {
            var freeze = Spell<FreezeSpell>("Freeze");
            var area = Node<CircleCollider2D>("Area", freeze.TriggerTransform);
            area.isTrigger = true;
            area.radius = 1f;
            return freeze;
        }

        /// <summary>A treasure key on the ground (an item that no spawn list holds, as a level's own list would): its
        /// logic, once picked up, opens the treasure chest that its trigger touches.</summary>
        public static PowerupItem TreasureKey()
        {
            return Cached("TreasureKey", () =>
            {
                var key = Node<TreasureKey>("TreasureKeyLogic", Prefabs, typeof(Rigidbody2D));
                // Being kinematic, the key is not moved by gravity or pushes.
                key.GetComponent<Rigidbody2D>().isKinematic = true;
                var reach = key.gameObject.AddComponent<CircleCollider2D>();
                reach.isTrigger = true;
                reach.radius = 0.8f;
                // The mask holds one bit, the chest prefab's layer; for example, layer 9 gives
                // 512.
                key.TreasureColliderMask = 1 << Game.GlobalResources.TreasureChestPrefab.gameObject.layer;
                return Item<PowerupItem>("treasure_key", PowerupType.Other, PowerupUseType.OnPickup, key);
            });
        }
    }
}
