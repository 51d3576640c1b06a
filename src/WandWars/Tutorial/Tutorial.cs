/*
 * Runs the single-player tutorial as a scripted match. Start picks or creates the player and
 * spawns a non-colliding tutor whose speech bubble carries the dialogue. Run then walks through
 * four lessons, each waiting on a game condition before going on: catching and charging the
 * sphere, hitting practice pumpkins, turning a dummy with an arrow, and using a fireball powerup.
 * Between lessons the level is reset behind a swipe transition, and player input is switched off
 * during some of the talk. The script ends with EndMatch, after which Run stops camera following
 * and sets Quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;
using UnityEngine;

namespace WandWars
{
    /// <summary>
    /// This is the match class that handles the flow of a tutorial level.
    /// </summary>
    public class Tutorial : MatchBase
    {
        /// <summary>
        /// The tutor's bubble, through which all of the tutor's lines are spoken.
        /// </summary>
        private CharacterSpeechBubble speechBubble;

        private Player player;

        private TutorialLevel level;

        /// <summary>
        /// The tutor character, spawned in Start with its colliders off so that it takes no part in
        /// collisions.
        /// </summary>
        private PlayerController tutor;

        public Tutorial(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
        {
        }

        public override void Start()
        {
            base.Start();

            // The level must be a TutorialLevel, because the as-cast yields null otherwise and the
            // later calls on level would fail.
            level = Level.Instance as TutorialLevel;

            player = players.FirstOrDefault();

            // For now, create a tutorial instance with default parameters, if no players added.
            if (player == null)
            {
                // With no players supplied, a default apprentice is created as player one on the
                // first input device. This needs at least one device to be connected.
                player = new Player(Game.GlobalResources.Characters["apprentice"], PlayerNumber.One, InControl.InputManager.Devices[0]);
                AddPlayer(player);
            }
            
            // Spawn the tutor
            var tutorGo = Scene.InstantiateInScene(Game.GlobalResources.Characters["sorcerer"].Prefab, new Vector3(7f, -5f, 0f), Quaternion.identity) as GameObject;
            tutor = tutorGo.GetComponent<PlayerController>();
            tutor.SetStartingDirection(Vector2.left);
            tutor.GetComponent<Collider2D>().enabled = false;
            tutor.Avatar.Collider.enabled = false;
            speechBubble = tutor.SpeechBubble;
            speechBubble.transform.localScale = Vector3.one * 0.05f;
            // The tutor's speech button type is set to Action4 and its action to the player's Y,
            // so the player advances the tutor's lines.
            speechBubble.Speech.Button.ControlType = InputControlType.Action4;
            speechBubble.Speech.Action = player.Actions.Y;

            // Points the level's instruction prompts at the player's device.
            level.SetInputDevice(player.InputDevice);
        }

        public override IEnumerator Run()
        {
            // The routine is kept so it can be stopped after the loop.
            cameraFollowRoutine = StartCoroutine(CameraFollow());
            StartCoroutine(InGameMenu());

            Level.StartLevel();

            // The whole tutorial is one pass of this body, which ends with EndMatch.
            while (!matchEnded)
            {               
                RoundNumber++;

                yield return new WaitForSeconds(1f);

                // Input stays off while the character spawns and the sphere is introduced.
                PlayerInput.Enabled = false;

                SpawnCharacter(player, false);

                yield return new WaitForSeconds(1.5f);

                yield return speechBubble.Speech.SayAndWaitForButton("You're late, " + player.Character.ShortName + "!");
                yield return speechBubble.Speech.SayAndWaitForButton("Are you ready to learn the basics of Wand Wars?");

                Level.BallSpawners.ForEach(s => s.Spawn());

                // Needs the spawners to have produced at least one ball. The first one is the ball
                // that the catch lesson tracks.
                Ball ball = Ball.Balls[0];
                ball.IncreaseSize(0.2f);

                yield return speechBubble.Speech.SayAndWaitForButton("As you might know already, this is a merlin sphere...");
                yield return speechBubble.Speech.SayAndWaitForButton("The sphere's magic is powerful!");
                yield return speechBubble.Speech.SayAndWaitForButton("Nobody really knows how it works...; Except me of course!...");
                yield return speechBubble.Speech.Say("Anyway...");
                // This line isn't yielded on, so the script moves straight on to show the
                // instruction and wait for the catch.
                speechBubble.Speech.SayAndWait("Cast your catch spell to deflect the sphere and make it yours!");
                level.ShowInstruction(0);
                
                PlayerInput.Enabled = true;
                // The catch lesson ends as soon as the sphere has any owner.
                while (ball.Owner == null)
                {
                    yield return null;
                }
                level.HideInstruction(0);

                speechBubble.Speech.SayAndWait("Excellent! Now cast again and hold the sphere to charge it!");
                yield return new WaitForSeconds(1f);
                level.ShowInstruction(1);
                yield return new WaitForSeconds(1f);
                
                // Charging is detected as the sphere growing past the size it had when this lesson
                // began.
                float startingSize = ball.Size;
                while (ball.Size <= startingSize)
                {
                    yield return null;
                }
                level.HideInstruction(1);

                yield return speechBubble.Speech.SayAndWaitForButton("When holding, you can also aim the sphere.");
                yield return speechBubble.Speech.SayAndWaitForButton("Holding until fully charged will increase the sphere's energy.");
                yield return speechBubble.Speech.SayAndWaitForButton("Hitting an opponent with your sphere will eliminate them from the arena.");

                Ball.CleanUpAllBalls();

                yield return speechBubble.Speech.SayAndWaitForButton("I will summon some practice pumpkins. Defeat them all!");

                for (int i = 0; i < 4; i++)
                {
                    // Each pumpkin appears 3.5 units from (0, 1) in a random direction, half a
                    // second after its teleport effect.
                    var spawnPos = new Vector2(0f, 1f) + UnityEngine.Random.insideUnitCircle.normalized * 3.5f;
                    Scene.InstantiateInScene(Game.GlobalResources.TeleportEffect, spawnPos, Quaternion.identity);
                    yield return new WaitForSeconds(0.5f);

                    var dummyGo = Scene.InstantiateInScene(level.TrainingDummyPrefab, spawnPos, Quaternion.identity) as GameObject;
                    dummyGo.AddComponent<TrainingDummyAI>();
                }

                // Gives the player a ball to throw at the pumpkins.
                PlayerSpawn.SpawnBall(player.PrimaryEntity);

                // The pumpkin lesson ends once the tracker's entity count falls to two.
                while (EntityTracker.Instance.Entities.Count > 2)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(0.01f);

                yield return speechBubble.Speech.Say("Good aim!");

                yield return speechBubble.Speech.Say("Now, let's use another ability.");
                level.ShowInstruction(2);
                yield return speechBubble.Speech.SayAndWait("Try charging your magic arrow and aim it at the ball.");
                // Re-reads the first ball, since the earlier one was cleaned up and a new one was
                // spawned for the pumpkins.
                ball = Ball.Balls[0];
                // The arrow lesson ends when the ball reaches the Floating state.
                while (ball.State != Ball.BallState.Floating)
                {
                    yield return null;
                }
                level.HideInstruction(2);

                yield return speechBubble.Speech.Say("Interesting trajectory...");
                yield return speechBubble.Speech.SayAndWaitForButton("You put the ball into a floating state.");
                yield return speechBubble.Speech.SayAndWaitForButton("It's slow and completely harmless when it contains the dark magic of an arrow.");
                yield return speechBubble.Speech.Say("Let's proceed to the next challenge");

                player.DespawnEntities();
                Ball.CleanUpAllBalls();

                yield return new WaitForSeconds(1.5f);

                // The same swipe is reused for both resets: In covers the screen, the level
                // resets, and Out reveals it again.
                ITransition transition = Transitions.GetTransitionOfType(TransitionType.Swipe);
                yield return StartCoroutine(transition.In());
                Level.ResetLevel();
                yield return StartCoroutine(transition.Out());

                PlayerInput.Enabled = false;

                SpawnCharacter(player, false, true);

                yield return speechBubble.Speech.SayAndWaitForButton("It's time to perform more tricks!");
                speechBubble.Speech.SayAndWait("Charge a magic arrow and aim at the training dummy.");
                level.ShowInstruction(2);
                
                Vector3 dummySpawn = Level.BallSpawners[0].transform.position;
                Scene.InstantiateInScene(Game.GlobalResources.TeleportEffect, dummySpawn, Quaternion.identity);
                var dummy = Scene.InstantiateInScene(level.TrainingDummyPrefab, dummySpawn, Quaternion.identity) as GameObject;
                var dummyEntity = dummy.GetComponent<GameEntity>();
                dummyEntity.SetStartingDirection(Vector2.left);

                dummy.AddComponent<TrainingDummyAI>();
                UnityEngine.Object.Destroy(dummy.GetComponent<TrainingDummyAI>());

                PlayerInput.Enabled = true;

                // The lesson ends once the dummy's avatar differs from its original one.
                while (dummyEntity.Avatar == dummyEntity.OriginalAvatar)
                {
                    yield return null;
                }
                level.HideInstruction(2);

                yield return new WaitForSeconds(1f);

                yield return speechBubble.Speech.Say("How amusing!");
                yield return speechBubble.Speech.SayAndWaitForButton("That's how you turn your enemies into defenseless chickens...");
                yield return speechBubble.Speech.SayAndWaitForButton("The longer you charge, the longer they stay in bird form.");
                yield return speechBubble.Speech.SayAndWaitForButton("Charging also makes the arrow faster!");
                yield return speechBubble.Speech.Say("Onto the final lesson...");

                // Clears the dummy and the player before the next reset.
                dummyEntity.TeleportOut(false);
                player.DespawnEntities();

                yield return new WaitForSeconds(0.5f);

                yield return StartCoroutine(transition.In());
                Level.ResetLevel();
                yield return StartCoroutine(transition.Out());

                SpawnCharacter(player, false, true);

                yield return speechBubble.Speech.SayAndWaitForButton("Wand Wars arenas are filled with mysterious spells.");
                yield return speechBubble.Speech.SayAndWaitForButton("Ultimate powerup magic will help you obliterate and outwit your opponents.");
                yield return speechBubble.Speech.Say("Here's another training dummy.");

                dummySpawn = Level.BallSpawners[0].transform.position;
                Scene.InstantiateInScene(Game.GlobalResources.TeleportEffect, dummySpawn, Quaternion.identity);
                dummy = Scene.InstantiateInScene(level.TrainingDummyPrefab, dummySpawn, Quaternion.identity) as GameObject;
                dummyEntity = dummy.GetComponent<GameEntity>();
                dummyEntity.SetStartingDirection(Vector2.left);
                dummy.AddComponent<TrainingDummyAI>();

                speechBubble.Speech.SayAndWait("Collect a powerup gem, face the target you want to aim at, and use the magical item!");
                level.ShowInstruction(3);

                yield return new WaitForSeconds(2f);

                var spawner = Level.PowerupSpawners[0];
                // The fireball item is added to the level's custom spawn list, which is switched
                // on, before the first powerup spawner is triggered.
                Level.Instance.EnableCustomSpawnList = true;
                Level.Instance.CustomSpawnList.Add(Game.GlobalResources.Items["fireball"]);
                spawner.Spawn();

                yield return new WaitForSeconds(1.5f);

                while(EntityTracker.Instance.Entities.Count > 2)
                {
                    // If the player holds no ultimate powerup and the first spawn point is empty,
                    // for example after the fireball was used without clearing the dummy, the
                    // spawner is stopped and spawned again.
                    if (player.PrimaryEntity.Inventory.GetPowerup(PowerupType.Ultimate) == null && spawner.SpawnPoints[0].Powerup == null)
                    {
                        spawner.Stop();
                        spawner.Spawn();
                    }
                    yield return null;
                }

                yield return new WaitForSeconds(0.01f);

                level.HideInstruction(3);

                yield return speechBubble.Speech.Say("Exceptional!; You are ready to compete in the tournaments.; Good luck, " + player.Character.ShortName + ".");

                tutor.TeleportOut();
                yield return new WaitForSeconds(1f);

                // The player's bubble gets the same 0.05 scale as the tutor's and is kept inside
                // the viewport for the closing lines.
                player.SpeechBubble.transform.localScale = Vector3.one * 0.05f;
                player.SpeechBubble.ClampToViewport = true;

                yield return player.SpeechBubble.Speech.Say("What!?...");
                yield return player.SpeechBubble.Speech.Say("He calls this a lesson?");

                yield return new WaitForSeconds(1.5f);

                EndMatch();
            }

            // Stops the camera follow that was started at the top of Run.
            StopCoroutine(cameraFollowRoutine);

            Quit = true;
        }
    }
}
