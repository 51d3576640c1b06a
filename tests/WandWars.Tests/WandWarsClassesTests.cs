/*
 * Tests the game's own components against a level, input devices and UI built in code. It covers
 * the entity tracker marking the pathfinding nodes under dangers, the node graph's lookup and
 * rebuild, and player input reaching a character. It also covers the speech bubble's printing and
 * waiting, the AI setup and the spell director's cinematic events. Most tests reset FrameRunner
 * and build only the objects they need, turning them on once their fields are set; the last one
 * boots the whole game through TestScene. Node.DangerValue takes the spell tag of whoever asks, so
 * a danger reads 0 to its own tag and 1 to others.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WandWars.Tests
{
    public class WandWarsClassesTests
    {
        /// <summary>
        /// Stands in for a character: it records each call in order, with the move direction, so a
        /// test can compare what the input drove.
        /// </summary>
        private class ActorProbe : MonoBehaviour, ICharacterActor
        {
            public readonly List<string> Calls = new List<string>();

            public void Move(Vector2 direction) { Calls.Add("Move " + direction); }
            public void AbilityOne() { Calls.Add("AbilityOne"); }
            public void AbilityOneRelease() { Calls.Add("AbilityOneRelease"); }
            public void AbilityTwo() { Calls.Add("AbilityTwo"); }
            public void AbilityThree() { Calls.Add("AbilityThree"); }
            public void AbilityThreeRelease() { Calls.Add("AbilityThreeRelease"); }
        }

        /// <summary>
        /// A danger fixed to a 2 by 2 square round Center, whatever time is asked about.
        /// </summary>
        private class BoxDanger : IDanger
        {
            public int SpellTag { get; set; }
            public Vector2 Center;

            public IEnumerable<Tuple<Vector2, Vector2>> GetDangerExtentsIn(float time)
            {
                yield return Tuple.New(Center - Vector2.one, Center + Vector2.one);
            }
        }

        // a level as a scene holds it: the tracker, and a play area whose pathfinding graph the AI reads
        private static NodeGraph BuildLevel()
        {
            FrameRunner.Reset();
            new GameObject("entity_tracker").AddComponent<EntityTracker>();
            var edge = new GameObject("fence_edge");
            edge.SetActive(false);
            var edgePrefab = edge.AddComponent<PlatformReactiveEdge>();
            edgePrefab.FenceGraphic = edge.AddComponent<SpriteRenderer>();
            var level = new GameObject("level");
            level.SetActive(false);
            var playArea = level.AddComponent<PlayArea>();
            playArea.BuildFence = false;
            playArea.FenceEdgePrefab = edgePrefab;
            level.AddComponent<Pathfinding>();
            // Turned on only once the play area and pathfinding are set; the next step lets them
            // start and build the graph.
            level.SetActive(true);
            FrameRunner.Step();
            return SingletonBehaviour<Pathfinding>.Instance.NodeGraph;
        }

        [Fact]
        public void TrackerMarksTheNodesUnderADangerForTheAIUntilTheDangerGoes()
        {
            NodeGraph graph = BuildLevel();
            var dangerObject = new GameObject("danger");
            dangerObject.SetActive(false);
            dangerObject.transform.position = new Vector3(3f, 2f, 0f);
            // A 2 by 2 area centred at (3, 2) covers the node there, while the node at (-8, -4)
            // lies well outside it.
            dangerObject.AddComponent<RectAreaDanger>().Size = new Vector2(2f, 2f);
            dangerObject.SetActive(true);
            FrameRunner.Step();

            Node underDanger = graph.GetNode(new Vector3(3f, 2f, 0f));
            Assert.Equal(1f, underDanger.DangerValue(1));
            Assert.Equal(0f, graph.GetNode(new Vector3(-8f, -4f, 0f)).DangerValue(1));

            // Turning the danger's object off takes it out of the tracker, and one step later the
            // node reads 0 again.
            dangerObject.SetActive(false);
            FrameRunner.Step();
            Assert.Equal(0f, underDanger.DangerValue(1));
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void ADangerOnABodyAtRestStillMarksTheNodesUnderIt()
        {
            NodeGraph graph = BuildLevel();
            var dangerObject = new GameObject("danger");
            dangerObject.SetActive(false);
            dangerObject.transform.position = new Vector3(3f, 2f, 0f);
            var danger = dangerObject.AddComponent<RectAreaDanger>();
            danger.Size = new Vector2(2f, 2f);
            // The body is never moved, so its predicted position stays at its own (3, 2), and the
            // square is marked there.
            danger.PredictionRigidbody = dangerObject.AddComponent<Rigidbody2D>();
            dangerObject.SetActive(true);
            FrameRunner.Step();

            Assert.Equal(1f, graph.GetNode(new Vector3(3f, 2f, 0f)).DangerValue(1));
            Assert.Equal(new Vector2(3f, 2f), danger.PredictedPosition);
        }

        [Fact]
        public void TheGraphGivesEachPointOfANodesCellThatNode()
        {
            NodeGraph graph = BuildLevel();
            // Every point within 0.4 of a node spacing of a node, on either diagonal, must map to
            // that node; with nodes 0.5 apart, that is 0.2 each way.
            float off = graph.NodeDistance * 0.4f;
            foreach (Node[] column in graph.Nodes)
                foreach (Node node in column)
                {
                    Assert.Same(node, graph.GetNode(node.WorldPosition + new Vector3(off, off)));
                    Assert.Same(node, graph.GetNode(node.WorldPosition - new Vector3(off, off)));
                }
        }

        [Fact]
        public void ARebuiltGraphWorksOutAfreshWhereAMovedTileLetsTheAIWander()
        {
            FrameRunner.Reset();
            var block = new GameObject("moving_block");
            // The tile's object stays inactive, and the graph is given the tile directly.
            block.SetActive(false);
            var tile = block.AddComponent<Tile>();
            tile.TileType = TileType.MovingCollider;
            var graph = new NodeGraph(Vector3.zero, 40, 20, 0.5f, new[] { tile });
            // the nodes round the tile's way marked as a moving tile group marks them
            foreach (Node node in graph.NodesWithinExtents(new Vector2(-1f, -1f), new Vector2(2f, 2f)))
                node.Dynamic = true;
            graph.BuildDynamicNodesArray();
            graph.Rebuild();

            block.transform.position = new Vector3(4f, 0f);
            // Moving the block to (4, 0) and updating frees the node at its old place, (0.25,
            // 0.75), while the node at (4.25, 0.75) near its new place is not wanderable.
            graph.UpdateNodes(new List<Tile> { tile }, new List<System.Action>());
            Assert.True(graph.GetNode(new Vector3(0.25f, 0.75f)).Wanderable);
            Assert.False(graph.GetNode(new Vector3(4.25f, 0.75f)).Wanderable);
        }

        [Fact]
        public void ADangerIsNoDangerToItsOwnerButToEveryoneElse()
        {
            NodeGraph graph = BuildLevel();
            var tracker = SingletonBehaviour<EntityTracker>.Instance;
            // Tags 1 and 2 each own one danger on their own and share a third spot, (0, -3), where
            // both have one.
            tracker.AddDanger(new BoxDanger { SpellTag = 1, Center = new Vector2(4f, 2f) });
            tracker.AddDanger(new BoxDanger { SpellTag = 2, Center = new Vector2(-4f, 2f) });
            tracker.AddDanger(new BoxDanger { SpellTag = 1, Center = new Vector2(0f, -3f) });
            tracker.AddDanger(new BoxDanger { SpellTag = 2, Center = new Vector2(0f, -3f) });
            FrameRunner.Step();

            Node mine = graph.GetNode(new Vector3(4f, 2f, 0f));
            Node theirs = graph.GetNode(new Vector3(-4f, 2f, 0f));
            Node both = graph.GetNode(new Vector3(0f, -3f, 0f));
            // Tag 1's own danger at (4, 2) is nothing to it but full danger to tag 2.
            Assert.Equal(0f, mine.DangerValue(1));
            Assert.Equal(1f, mine.DangerValue(2));
            Assert.Equal(1f, theirs.DangerValue(1));
            Assert.Equal(1f, both.DangerValue(1));
            // At the shared spot each tag still sees the other's danger, so both read 1 rather
            // than anything higher.
            Assert.Equal(1f, both.DangerValue(2));
        }

        [Fact]
        public void PlayerInputDrivesTheCharacterFromItsDeviceWhileInputIsEnabled()
        {
            FrameRunner.Reset();
            var device = new InputDevice("pad");
            InputManager.AttachDevice(device);
            var wizard = new GameObject("wizard");
            // Built inactive so that both components are on the object before either wakes.
            wizard.SetActive(false);
            var actor = wizard.AddComponent<ActorProbe>();
            var input = wizard.AddComponent<PlayerInput>();
            wizard.SetActive(true);
            input.Setup(device);
            // The actions are kept per device, so asking twice gives the same object.
            Assert.Same(PlayerInput.GetActionsForDevice(device), PlayerInput.GetActionsForDevice(device));

            PlayerInput.Enabled = true;
            device.SetControlValue(InputControlType.LeftStickRight, 1f);
            device.SetControlValue(InputControlType.Action1, 1f);
            // Frame 1: stick right and Action1 down give Move right and AbilityOne.
            FrameRunner.Step();
            device.SetControlValue(InputControlType.LeftStickRight, 0f);
            device.SetControlValue(InputControlType.Action1, 0f);
            device.SetControlValue(InputControlType.Action3, 1f);
            // Frame 2: letting go of Action1 gives AbilityOneRelease, the stick back at rest gives
            // no Move, and Action3 down gives AbilityThree.
            FrameRunner.Step();
            device.SetControlValue(InputControlType.Action3, 0f);
            // Frame 3: letting go of Action3 gives AbilityThreeRelease; frame 4's Action2 then
            // gives AbilityTwo.
            FrameRunner.Step();
            device.SetControlValue(InputControlType.Action2, 1f);
            FrameRunner.Step();

            PlayerInput.Enabled = false;
            device.SetControlValue(InputControlType.Action2, 0f);
            device.SetControlValue(InputControlType.Action1, 1f);
            device.SetControlValue(InputControlType.LeftStickUp, 1f);
            // With input off, this frame's release, press and stick move all reach the character
            // as nothing.
            FrameRunner.Step();
            InputManager.DetachDevice(device);

            Assert.Equal(new[]
            {
                "Move " + Vector2.right, "AbilityOne",
                "AbilityOneRelease", "AbilityThree",
                "AbilityThreeRelease", "AbilityTwo",
            }, actor.Calls);
            Assert.Same(device, input.InputDevice);
        }

        [Fact]
        public void APlayerGivenAnotherDeviceHoldsItAndItsActions()
        {
            FrameRunner.Reset();
            var pad = new InputDevice("pad");
            var other = new InputDevice("other pad");
            // The first argument is left null; only the device and the actions are checked.
            var player = new Player(null, PlayerNumber.One, pad);

            // Changing the device also swaps the actions to the ones kept for the new device.
            player.ChangeInputDevice(other);
            Assert.Same(other, player.InputDevice);
            Assert.Same(PlayerInput.GetActionsForDevice(other), player.Actions);
        }

        private static SpeechBubble BuildSpeechBubble(out Text text, out UIDeviceButton button)
        {
            // Builds the bubble under a canvas: the bubble object, a printer with its text and
            // print effect, and the button.
            var canvas = new GameObject("speech_bubble");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            var bubbleObject = new GameObject("speech");
            bubbleObject.SetActive(false);
            bubbleObject.transform.SetParent(canvas.transform);
            var printerObject = new GameObject("printer");
            printerObject.transform.SetParent(bubbleObject.transform);
            var printer = printerObject.AddComponent<TextPrinter>();
            var textObject = new GameObject("text");
            textObject.transform.SetParent(printerObject.transform);
            text = textObject.AddComponent<Text>();
            var effect = new GameObject("print_effect");
            effect.transform.SetParent(printerObject.transform);
            printer.PrintEffect = effect.AddComponent<ParticleSystem>();
            var buttonObject = new GameObject("button");
            buttonObject.transform.SetParent(bubbleObject.transform);
            button = buttonObject.AddComponent<UIDeviceButton>();
            // The bubble object stays inactive until SpeechBubble is added and given its button,
            // so it wakes with the button set.
            var bubble = bubbleObject.AddComponent<SpeechBubble>();
            bubble.Button = button;
            bubbleObject.SetActive(true);
            return bubble;
        }

        [Fact]
        public void SpeechBubbleSaysEachPartAndWaitsForTheButtonBeforeGoingOn()
        {
            FrameRunner.Reset();
            var device = new InputDevice("pad");
            InputManager.AttachDevice(device);
            SpeechBubble bubble = BuildSpeechBubble(out Text text, out UIDeviceButton button);
            bubble.Action = PlayerInput.GetActionsForDevice(device).A;

            // The semicolon splits the text into two parts, printed one after the other, with the
            // space after the semicolon dropped.
            bubble.SayAndWaitForButton("You're late!; Ready?");
            Assert.True(FrameRunner.RunUntil(() => button.gameObject.activeSelf, 120));
            Assert.Equal("You're late!", text.text);
            // Sixty more frames without a press leave the first part on screen.
            FrameRunner.Run(60);
            Assert.Equal("You're late!", text.text);

            device.SetControlValue(InputControlType.Action1, 1f);
            FrameRunner.Step();
            device.SetControlValue(InputControlType.Action1, 0f);
            // The press hides the button in the same frame it is read.
            Assert.False(button.gameObject.activeSelf);
            Assert.True(FrameRunner.RunUntil(() => button.gameObject.activeSelf, 120));
            Assert.Equal("Ready?", text.text);
            // Between parts the bubble stays at full scale.
            Assert.True(bubble.transform.localScale == Vector3.one);

            device.SetControlValue(InputControlType.Action1, 1f);
            FrameRunner.Step();
            device.SetControlValue(InputControlType.Action1, 0f);
            // A press after the last part closes the bubble by scaling it to zero.
            Assert.True(FrameRunner.RunUntil(() => bubble.transform.localScale == Vector3.zero, 60));
            InputManager.DetachDevice(device);
            Assert.Empty(FrameRunner.Errors);
        }

        [Fact]
        public void SpeechBubbleGoesByItselfAfterSayButStaysAfterSayAndWait()
        {
            FrameRunner.Reset();
            SpeechBubble bubble = BuildSpeechBubble(out Text text, out UIDeviceButton button);

            bubble.Say("Anyway...");
            Assert.True(FrameRunner.RunUntil(() => text.text == "Anyway...", 120));
            float printed = Time.time;
            Assert.True(FrameRunner.RunUntil(() => bubble.transform.localScale == Vector3.zero, 240));
            // Say closes the bubble by itself, 1.5 to 2 seconds after the text is fully printed.
            Assert.InRange(Time.time - printed, 1.5f, 2f);

            bubble.SayAndWait("Cast your catch spell!");
            FrameRunner.Run(300);
            Assert.Equal("Cast your catch spell!", text.text);
            Assert.True(bubble.transform.localScale == Vector3.one);
            // SayAndWait keeps the text and the full-size bubble through 300 frames and shows no
            // button.
            Assert.False(button.gameObject.activeSelf);
        }

        [Fact]
        public void EntityAIGivesABotCharacterTheCommonAIOrDrivesItsOwnWithTheDifficulty()
        {
            FrameRunner.Reset();
            var wizard = new GameObject("wizard");
            wizard.SetActive(false);
            wizard.AddComponent<PlayerController>();
            var wizardAI = wizard.AddComponent<EntityAI>();
            // The wizard has no AI of its own, so refreshing gives it the common CharacterAI,
            // which takes the difficulty.
            wizardAI.RefreshAIComponents();
            wizardAI.SetDifficulty(0.75f);
            Assert.Equal(0.75f, wizard.GetComponent<CharacterAI>().Difficulty);

            var knight = new GameObject("knight");
            knight.SetActive(false);
            knight.AddComponent<Knight>();
            var knightAI = knight.AddComponent<KnightAI>();
            var entityAI = knight.AddComponent<EntityAI>();
            entityAI.RefreshAIComponents();
            entityAI.SetDifficulty(0.4f);
            // The knight's own KnightAI counts as its CharacterAI, so no other is added beside it,
            // and it takes the difficulty.
            Assert.Single(knight.GetComponents<CharacterAI>());
            Assert.Equal(0.4f, knightAI.Difficulty);
        }

        [Fact]
        public void SpellDirectorGoesOnToTheNextCinematicEventAfterOneThatTakesNoTime()
        {
            // Needs the whole game booted and in the lobby, where the SpellDirector instance
            // exists.
            TestScene.Boot();
            TestScene.ToLobby();
            SpellDirector director = SpellDirector.Instance;
            // With no duration and no clock to pause, the event ends as it is queued, so none is
            // active afterwards.
            director.QueueCinematicEvent(new CinematicEvent { EventType = CinematicEventType.Death, ClockIDsToPause = new int[0] });
            Assert.False(director.IsCinematicEventActive);

            bool started = false;
            director.QueueCinematicEvent(new CinematicEvent { EventType = CinematicEventType.Death, Duration = 0.2f, ClockIDsToPause = new[] { 0, 1 }, Callback = () => started = true });
            // The next event starts at once, calling its callback inside QueueCinematicEvent, and
            // stays active for its 0.2 s.
            Assert.True(started);
            Assert.True(director.IsCinematicEventActive);
            Assert.True(FrameRunner.RunUntil(() => !director.IsCinematicEventActive, 60));
            Assert.Empty(FrameRunner.Errors);
        }
    }
}
