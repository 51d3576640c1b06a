using System;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The arcade's and trials' additions: the parts of their prefabs that are the game's own components, a trial ground
    // with a lethal tile, and a player's ways in a trial: walking, beating a foe.
    public static partial class TestScene
    {
        /// <summary>The lower left corner of the lethal floor tile that RegisterTrialHazard puts in the first trial ground.</summary>
        public static readonly Vector2 LethalTileAt = new Vector2(0f, -5f);

        /// <summary>The first trial ground (after Boot) with a lethal floor tile at LethalTileAt: one stepped on lights, and
        /// once lit it kills whoever stands on it.</summary>
        public static void RegisterTrialHazard()
        {
            // The arena has to be built first: AddTile without a tile map falls back to
            // TileMap.Instance, which only the built arena has.
            SceneManager.SetContent("Trialground_A", () =>
            {
                BuildArena("Trialground_A");
                var tile = AddTile<LethalTile>(TileType.Lethal, LethalTileAt);
                // A trigger lets players walk onto the tile. Otherwise the solid box that AddTile
                // gives it would block them.
                tile.GetComponent<BoxCollider2D>().isTrigger = true;
                tile.OnTime = 600f;
            });
        }

        /// <summary>
        /// Wires the arcade prefabs' parts that are the game's own components: the portal and
        /// spawner settings, the perk cards and their sounds, the card screens and one item per
        /// spell card.
        /// </summary>
        static partial void BuildArcadePrefabs(ArcadeResources arcade)
        {
            arcade.TrialPortal.ExitSound = Node<AudioSourcePoolPlayer>("ExitSound", arcade.TrialPortal);
            arcade.TrialSpawner.LightningInterval = new FloatRange(0.3f, 1f);
            arcade.TrialSpawner.LightningAmountCurve = new CurvedFloatRange { Min = 1f, Max = 3f, Curve = Curve() };
            arcade.ArcadeUIPrefab.GetComponent<Animator>().clip = new AnimationClip { name = "AnnounceWave", length = 2f };
            // One card prefab is shared by the perk screen's two card slots, the deck and both
            // selection screens below.
            PerkCard card = arcade.PerkScreenPrefab.PerkCardPrefab = arcade.PerkScreenPrefab.SelectedPerkCardPrefab = arcade.PerkCardDeck.PerkCardPrefab = PerkCardPrefab("PerkCard", Prefabs);
            // The two sound fields are set by name through reflection. GetField returns null when
            // no public field has that name, so a renamed field fails here with a
            // NullReferenceException.
            foreach (Component screen in new Component[] { arcade.PerkScreenPrefab, arcade.PerkCardDeck })
                foreach (string sound in new[] { "SelectionAudio", "CardAppearanceAudio" })
                    screen.GetType().GetField(sound).SetValue(screen, Node<AudioSourcePoolPlayer>(sound, screen));
            // The pickup screen must be a SpellCardSelectionScreen too, or this array won't build.
            // Each screen gets two choices in the order Take, then Leave.
            foreach (SpellCardSelectionScreen screen in new[] { arcade.SpellCardSelectionScreen, arcade.PerkCardPickupScreen })
            {
                screen.CardPrefab = card;
                screen.DeviceButton = DeviceButton("Button", screen);
                screen.Choices.Add(PerkCardPrefab("Take", screen.CardContainer));
                screen.Choices.Add(PerkCardPrefab("Leave", screen.CardContainer));
            }
            // SpellCardItems and SpellPrefabs are paired by index, so SpellPrefabs must be at
            // least as long as SpellCardItems.
            for (int i = 0; i < arcade.SpellCardItems.Length; i++)
            {
                string name = arcade.SpellCardItems[i].Name;
                // Name keys the item, its logic node and the art path. DisplayName is only what
                // the card shows.
                var item = Item<PowerupItem>(name, PowerupType.SpellCard, PowerupUseType.OnPickup, Node<SpellCardItemLogic>(name + "Logic", Prefabs));
                var pickup = item.gameObject.AddComponent<SpellCardPickupItem>();
                pickup.PowerupItem = item;
                pickup.CardData = ScriptableObject.CreateInstance<SpellCardData>();
                pickup.CardData.Name = arcade.SpellCardItems[i].DisplayName;
                pickup.CardData.SpellPrefab = arcade.SpellPrefabs[i];
                pickup.CardData.Image = Art<Sprite>("Arcade/SpellCards/" + name);
                // The item is stored back on the entry, so later code finds the spell card's
                // prefab there.
                arcade.SpellCardItems[i].Prefab = item;
            }
        }

        /// <summary>A perk card: its image, name and hover image, the scaling that shows it and the sound of a hover.</summary>
        private static PerkCard PerkCardPrefab(string name, object parent)
        {
            var card = Wire(Ui<PerkCard>(name, parent, typeof(AudioSource)));
            card.ScalingEffect = card.gameObject.AddComponent<TransformScaler>();
            // Two nodes of 0.1 each: the first scales to 1.2 times, the second goes to its own
            // Scale, which is left unset.
            card.ScalingEffect.ScaleNodes = new[] { new TransformScaler.ScaleNode { Scale = Vector3.one * 1.2f, Duration = 0.1f }, new TransformScaler.ScaleNode { Duration = 0.1f } };
            return card;
        }

        /// <summary>The player (on a pad) walks to a few steps from the foe and stops, and hexes it with an arcane shot (X,
        /// charged to the full while the stick aims it). True when the foe is hexed.</summary>
        public static bool Hex(Player player, GameEntity foe)
        {
            // The cast throws when the primary entity isn't a PlayerController.
            var controller = (PlayerController)player.PrimaryEntity;
            return AtFullFrameRate(() =>
            {
                Approach(controller, foe);
                return Hex(controller, foe);
            });
        }

        /// <summary>The player hexes the foe as above, catches the ball (A) put next to him, aims it at the chicken with the
        /// stick and lets go; a miss, and he tries again. True when the foe is dead (a ball may have taken it on its way).</summary>
        public static bool Defeat(Player player, GameEntity foe)
        {
            var controller = (PlayerController)player.PrimaryEntity;
            return AtFullFrameRate(() =>
            {
                // At most three attempts. The loop stops once the foe is null or at zero health.
                for (int attempt = 0; attempt < 3 && foe != null && foe.Health > 0; attempt++)
                {
                    Approach(controller, foe);
                    // A foe whose avatar is already swapped counts as hexed and goes straight to
                    // the throw. Otherwise the throw only runs if the hex took.
                    if ((foe.Avatar != foe.OriginalAvatar || Hex(controller, foe)) && Throw(controller, foe))
                        return true;
                }
                // A ball can kill the foe while Throw returns false, so the outcome is checked
                // again here.
                return foe == null || foe.Health <= 0;
            });
        }

        /// <summary>
        /// Runs play at 1/60 s frames. The finally restores the old frame time even when play
        /// throws, so a failing assertion can't leave later tests at this rate.
        /// </summary>
        private static bool AtFullFrameRate(Func<bool> play)
        {
            float frameTime = FrameRunner.FrameTime;
            FrameRunner.FrameTime = 1f / 60f;
            try
            {
                return play();
            }
            finally
            {
                FrameRunner.FrameTime = frameTime;
            }
        }

        private static void Approach(PlayerController controller, GameEntity foe)
        {
            InputDevice pad = controller.Player.InputDevice;
            FrameRunner.RunUntil(() =>
            {
                // The target spot is 3 units from the foe, on the line towards the player. With
                // the player at (10, 0) and the foe at (0, 0), the spot is (3, 0). A player
                // exactly on the foe gets a zero direction, so the spot is the foe's own place.
                Vector2 at = controller.transform.position, spot = (Vector2)foe.transform.position + (at - (Vector2)foe.transform.position).normalized * 3f;
                // Steers with twice the offset, damped by half the velocity, so the player slows
                // down as he nears the spot instead of overshooting it.
                Hold(pad, (spot - at) * 2f - controller.Rigidbody2D.velocity * 0.5f);
                // Done within 0.3 of the spot and below 0.5 speed. After 300 frames it gives up
                // without saying so.
                return (spot - at).magnitude < 0.3f && controller.Rigidbody2D.velocity.magnitude < 0.5f;
            }, 300);
            Hold(pad, Vector2.zero);
        }

        private static bool Hex(PlayerController controller, GameEntity foe)
        {
            InputDevice pad = controller.Player.InputDevice;
            // The shot from before is remembered so an old shot isn't taken for the new one.
            ArcaneShot previous = controller.CurrentArcaneShot;
            // Waits at most 60 frames for CanCast, then presses anyway.
            FrameRunner.RunUntil(() => controller.CanCast, 60);
            pad.SetControlValue(InputControlType.Action3, 1f);
            FrameRunner.RunUntil(() =>
            {
                ArcaneShot shot = controller.CurrentArcaneShot;
                bool charging = shot != null && shot != previous;
                // The stick stays neutral until the new shot exists, then aims from the shot at
                // the foe.
                Hold(pad, charging ? foe.transform.position - shot.transform.position : Vector3.zero);
                // Done once the new shot has left the Charging state, or after 150 frames.
                return charging && shot.State != ArcaneShot.ArcaneShotState.Charging;
            }, 150);
            pad.SetControlValue(InputControlType.Action3, 0f);
            Hold(pad, Vector2.zero);
            // A hex shows as the foe's avatar being swapped, watched for up to 60 frames.
            return FrameRunner.RunUntil(() => foe.Avatar != foe.OriginalAvatar, 60);
        }

        private static bool Throw(PlayerController controller, GameEntity foe)
        {
            InputDevice pad = controller.Player.InputDevice;
            // At least one ball has to exist.
            Ball ball = Ball.Balls[0];
            FrameRunner.RunUntil(() => controller.CanCast, 60);
            // The ball is put 0.6 from the player towards the foe and stopped, so the catch meets
            // it.
            ball.transform.position = controller.transform.position + (foe.transform.position - controller.transform.position).normalized * 0.6f;
            ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            pad.SetControlValue(InputControlType.Action1, 1f);
            // The aim and release below still happen when nothing was caught, so the button isn't
            // left down.
            bool caught = FrameRunner.RunUntil(() => controller.CatchSpell.Holding, 30);
            Vector2 aim = (foe.transform.position - ball.transform.position).normalized;
            Hold(pad, aim);
            // Lets go once the catch points within 1.5 degrees of the aim, or after 25 frames.
            FrameRunner.RunUntil(() => Vector2.Angle(controller.CatchSpell.Direction, aim) < 1.5f, 25);
            pad.SetControlValue(InputControlType.Action1, 0f);
            Hold(pad, Vector2.zero);
            return caught && FrameRunner.RunUntil(() => foe == null || foe.Health <= 0 || !foe.gameObject.activeInHierarchy, 60);
        }

        /// <summary>The player keeps walking (left stick, or arrow keys) to the point, standing on it once there, until it has
        /// no entity any more (it died or left through a portal); true if that came within the frames.</summary>
        public static bool Walk(Player player, Vector2 to, int maxFrames = 600)
        {
            bool gone = RunTrialUntil(() =>
            {
                // The feet, not the centre, are steered onto the point. Without an entity the
                // stick is neutral.
                Vector2 away = player.HasEntities ? to - (Vector2)player.PrimaryEntity.Feet.position : Vector2.zero;
                // The 0.1 dead zone lets the player stand on the point instead of twitching around
                // it.
                Hold(player.InputDevice, away.magnitude > 0.1f ? away : Vector2.zero);
                return !player.HasEntities;
            }, maxFrames);
            Hold(player.InputDevice, Vector2.zero);
            return gone;
        }

        /// <summary>Runs frames until the condition holds, at most maxFrames of them; a spell card that a player ran into
        /// meanwhile (the game waits on its card) is taken by that player's Accept. True if the condition came to hold.</summary>
        public static bool RunTrialUntil(Func<bool> condition, int maxFrames)
        {
            // Each pass either answers a card or steps one frame, and both count against
            // maxFrames.
            for (int frame = 0; frame < maxFrames && !condition(); frame++)
            {
                var card = Object.FindObjectOfType<SpellCardSelectionScreen>();
                // Only a card screen that is enabled and fully faded in is answered.
                if (card != null && card.Enabled && card.GetComponent<CanvasGroup>().alpha >= 1f)
                {
                    // The taker is the player whose trials portrait is the card's sprite. First
                    // throws when none matches.
                    Player taker = ArcadeDirector.Players.First(p => p.Character.TrialsPortrait == card.CharacterPortrait.sprite);
                    if (taker.InputDevice is KeyboardDevice)
                        PressKey(Game.KeyboardSettings.A);
                    else
                        Press(taker.InputDevice, InputControlType.Action1);
                }
                else
                    FrameRunner.Step();
            }
            // Checked once more, so a condition met on the last frame still counts.
            return condition();
        }
    }
}
