/*
 * Builds the arena scenes for every registered level name. BuildArena fills an inactive root with
 * a level script, camera rig, tile map and walls, play area, spawn points and powerup spawner,
 * then each mode's extras (Merlin Ball targets, egg zones, a timer), and only then activates it.
 * Prefabs shared across arenas are made through Cached, kept in one dictionary by key, and rebuilt
 * once the held object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Staple;
using Staple.Cam;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The arenas that the matches load: one layout (a fenced play area with four spawn points facing the middle, a few
    // styled wall tiles, the camera rig and the powerup spawner), with each mode's additions.
    public static partial class TestScene
    {
        /// <summary>The level names an arena is registered under.</summary>
        private static readonly string[] ArenaNames =
        {
            "MerlinBall", "Merlinball", "EggArena_A", "EggArena_B", "EggArena_C", "Tutorial", "Pretrialgrounds",
            "Trialground_A", "Trialground_B", "Trialground_C", "Trialground_D", "Trialground_E", "Trialground_F",
            "Trialground_G", "Trialground_H", "Trialground_I"
        };

        /// <summary>The spawn points' places, by player number (One to Four), each facing the middle.</summary>
        public static readonly Vector3[] SpawnPositions = { new Vector3(-3.5f, 1.5f), new Vector3(3.5f, -1.5f), new Vector3(-3.5f, -1.5f), new Vector3(3.5f, 1.5f) };

        /// <summary>The wall tiles' places (an L of four, styled by their neighbours).</summary>
        public static readonly Vector2[] WallTiles = { new Vector2(-1f, 4f), new Vector2(0f, 4f), new Vector2(1f, 4f), new Vector2(1f, 5f) };

        /// <summary>
        /// Keyed by prefab name; a destroyed entry compares equal to null under Unity's equality,
        /// so Cached rebuilds it.
        /// </summary>
        private static readonly Dictionary<string, Object> arenaPrefabs = new Dictionary<string, Object>();

        static partial void RegisterArenas()
        {
            // foreach gives each pass a fresh variable, so every lambda builds the arena of its
            // own name.
            foreach (string level in ArenaNames)
                SceneManager.SetContent(level, () => BuildArena(level));
        }

        private static void BuildArena(string level)
        {
            // The mode checks use the lower-cased name: "MerlinBall" and "Merlinball" both become
            // "merlinball", and "Pretrialgrounds" contains "trialground" just as every
            // "Trialground_" name does, so it counts as a trial too.
            string name = level.ToLower();
            bool merlin = name == "merlinball", egg = name.StartsWith("eggarena"), trial = name.Contains("trialground");
            var root = new GameObject(level);
            // Components added while the root is inactive get no Awake or OnEnable until the final
            // SetActive(true), so they all start with their fields already wired.
            root.SetActive(false);
            var scene = root.AddComponent<Scene>();
            // A name starting "cutscene" gets a CutsceneLevel, the tutorial its TutorialLevel with
            // instructions, every other name a plain Level.
            Level levelScript = name == "tutorial" ? TutorialLevel(root) : name.StartsWith("cutscene") ? root.AddComponent<CutsceneLevel>() : root.AddComponent<Level>();
            // The track is looked up by the level name as given, not the lower-cased one.
            levelScript.Track = Art<AudioClip>("Music/" + level);
            levelScript.DestructibleTileHealthCurve = Curve();
            levelScript.EnableBallGlint = true;
            root.AddComponent<LevelDrama>().DramaColorConfig = new DramaColorConfig { RedChannel = Curve(), GreenChannel = Curve(), BlueChannel = Curve() };
            Node<EntityTracker>("EntityTracker", root);
            scene.Camera = CameraRig(root);

            var tileMap = Node<TileMap>("TileMap", root);
            TileStyle style = ScriptableObject.CreateInstance<TileStyle>();
            style.TileType = TileType.Collider;
            style.SpriteSets = new[] { new SpriteSet { Sprites = Enumerable.Range(0, 16).Select(i => Art<Sprite>("Tiles/wall_" + i)).ToArray() } };
            tileMap.TileStyles.Add(style);
            // The map is passed in explicitly, so these tiles land on this arena's map rather than
            // on whatever TileMap.Instance holds.
            foreach (Vector2 at in WallTiles)
                AddTile<Tile>(TileType.Collider, at, tileMap);
            if (levelScript is TutorialLevel tutorial)
                tutorial.LevelLayouts = new[] { tileMap.gameObject };

            var playArea = Node<PlayArea>("PlayArea", root);
            // A 26 by 15 area from the origin; its fence graphics are hidden, but the fence edge
            // prefab is still set.
            playArea.Rectangle = new Rect(0f, 0f, 26f, 15f);
            playArea.ShowFenceGraphics = false;
            playArea.FenceEdgePrefab = Cached("FenceEdge", FenceEdge);
            playArea.gameObject.AddComponent<Pathfinding>();

            var spawn = Node<PlayerSpawn>("PlayerSpawn", root);
            // Merlin Ball and egg arenas start with no ball; every other arena uses the specific
            // rule.
            spawn.BallSpawnRuleType = merlin || egg ? BallSpawnRuleType.NoBall : BallSpawnRuleType.Specific;
            spawn.SpawnEffect = Cached("SpawnEffect", () => Effect<SimpleAnimation>("SpawnEffect"));
            spawn.DustPrefab = Cached("Dust", () => Effect<SpriteRenderer>("Dust").transform);
            spawn.CharacterShowDelay = 0.5f;
            for (int i = 0; i < 4; i++)
            {
                var point = Node<PlayerSpawnPoint>("SpawnPoint" + (i + 1), spawn);
                point.transform.localPosition = SpawnPositions[i];
                point.FacingDirection = SpawnPositions[i].x < 0f ? FacingDirection.Right : FacingDirection.Left;
                // The index is cast straight to PlayerNumber, so SpawnPositions must follow the
                // enum's order, player One first.
                point.StartingPlayerNumber = (PlayerNumber)i;
                // Even indices are team 0 and odd ones team 1: One (-3.5, 1.5) and Three (-3.5,
                // -1.5) on the left facing right, Two and Four on the right facing left.
                point.TeamIndex = i % 2;
                // Trial spawn points sit at twice the player offsets, e.g. (-7, 3) for player One.
                if (trial)
                    Node<TrialSpawnPoint>("TrialSpawnPoint" + (i + 1), root).transform.localPosition = SpawnPositions[i] * 2f;
            }

            var powerups = Node<PowerupSpawner>("PowerupSpawner", root);
            powerups.SpawnDelay = 8f;
            powerups.SpawnInterval = 15f;
            powerups.ItemBubblePrefab = Cached("ItemBubble", ItemBubble);
            powerups.BubbleTravelCurve = Curve();
            // Two powerup points, three units above and below the middle.
            foreach (Vector3 at in new[] { new Vector3(0f, 3f), new Vector3(0f, -3f) })
                Node("PowerupPoint", powerups).transform.localPosition = at;

            if (merlin)
            {
                // Balls here are spawned only on request, not by the spawner itself.
                Node<BallSpawner>("BallSpawner", root).ManualSpawning = true;
                for (int team = 0; team < 2; team++)
                {
                    var target = Node<MerlinBallTarget>("Target" + team, root, typeof(CircleCollider2D));
                    target.TeamIndex = team;
                    // Team 0's goal is at x = -10, on the same side as its spawns, team 1's at x =
                    // 10.
                    target.transform.localPosition = new Vector3(team == 0 ? -10f : 10f, 0f);
                    target.GetComponent<CircleCollider2D>().isTrigger = true;
                    target.GetComponent<CircleCollider2D>().radius = 1.5f;
                    target.DefensePoints = new[] { Node("Defense", target).transform };
                    target.GoalEffect = Cached("GoalEffect", () => Effect<ParticleSystem>("GoalEffect").gameObject);
                    target.SpritesToColor = new[] { Node<SpriteRenderer>("Ring", target) };
                    target.ParticleSystemsToColor = new ParticleSystem[0];
                }
            }
            if (egg)
            {
                for (int i = 0; i < 4; i++)
                {
                    var zone = Node<EggHoldZone>("EggHoldZone" + (i + 1), root);
                    // Each player's hold zone is a 2 by 2 square at twice that player's spawn
                    // offset, e.g. (7, -3) for Two.
                    zone.transform.localPosition = SpawnPositions[i] * 2f;
                    zone.Size = new Vector2(2f, 2f);
                    zone.PlayerNumber = (PlayerNumber)i;
                    zone.ProgressImage = Ui<UnityEngine.UI.Image>("Progress", zone);
                    zone.LitGraphic = Node("Lit", zone, typeof(SpriteRenderer));
                    zone.UnlitGraphic = Node("Unlit", zone, typeof(SpriteRenderer));
                }
                var eggSpawner = Node<EggSpawner>("EggSpawner", root);
                eggSpawner.EggPrefab = Cached("Egg", EggPrefab);
                var timer = Node<LevelTimer>("LevelTimer", root, typeof(MeshRenderer));
                timer.transform.localPosition = new Vector3(0f, 6f);
                timer.RemainingTime = 30f;
                Node<TextMesh>("Text", timer);
                // Only "eggarena_c" shows the 30 second timer and gets a chicken spawner; the
                // other egg arenas keep the timer object inactive.
                timer.gameObject.SetActive(name == "eggarena_c");
                if (name == "eggarena_c")
                    ChickenSpawner(root);
            }
            ReleasePrefabs();
            root.SetActive(true);
        }

        private static Camera CameraRig(GameObject root)
        {
            GameObject go = Node("Main Camera", root, typeof(Camera), typeof(AudioListener));
            // The tag is what Camera.main looks for.
            go.tag = "MainCamera";
            // Ten units back along z, looking at the 2D layout at z = 0.
            go.transform.localPosition = new Vector3(0f, 0f, -10f);
            var follow = go.AddComponent<CameraFollow>();
            follow.FlashSprite = Node<SpriteRenderer>("Flash", go);
            follow.FlashSprite.gameObject.SetActive(false);
            go.AddComponent<ScalePixelCamera>();
            go.AddComponent<CustomVignette>();
            go.AddComponent<Bloom>();
            var curves = go.AddComponent<ColorCorrectionCurves>();
            curves.redChannel = Curve();
            curves.greenChannel = Curve();
            curves.blueChannel = Curve();
            var drama = go.AddComponent<DramaDirector>();
            // One set of drama particles serves every arena while the cache entry lives.
            drama.DramaParticlesPrefab = Cached("DramaParticles", () =>
            {
                var particles = Node<DramaParticles>("DramaParticles", Prefabs);
                particles.StreakParticles = new[] { Node<ParticleSystem>("Streaks", particles) };
                particles.LightningParticles = new[] { Node<ParticleSystem>("Lightning", particles) };
                return particles;
            });
            drama.StreakAmount = new FloatRange(0f, 50f);
            drama.StreakSpeed = new FloatRange(5f, 20f);
            drama.LightningAmount = new CurvedFloatRange { Min = 0f, Max = 10f, Curve = Curve() };
            drama.ScreenShakeRange = new CurvedFloatRange { Min = 0f, Max = 0.1f, Curve = Curve() };
            drama.Mixer = new AudioMixer { name = "Drama" };
            drama.NormalSnapshot = new AudioMixerSnapshot { name = "Normal" };
            drama.MaxDramaSnapshot = new AudioMixerSnapshot { name = "MaxDrama" };
            drama.DramaBackground = Art<AudioClip>("Audio/drama");
            drama.MinCurve = Curve();
            go.AddComponent<CameraController>();
            return go.GetComponent<Camera>();
        }

        /// <summary>A tile of the type on the tile map (the loaded arena's when none is given) with its lower left corner at
        /// the point: its sprite on a child, a solid box on the wall layer, its fields wired as the inspector would.</summary>
        public static T AddTile<T>(TileType type, Vector2 at, TileMap tileMap = null) where T : Tile
        {
            // With no map given, the tile goes under TileMap.Instance, the loaded arena's map.
            GameObject go = Node(type + "Tile", tileMap ?? TileMap.Instance);
            // Held inactive until it is wired and its type set, so the tile's own start-up code
            // sees final values.
            go.SetActive(false);
            // Layer 9, the same layer the fence edges use.
            go.layer = 9;
            go.transform.localPosition = at;
            // A default 1 by 1 box shifted by half a unit covers the cell whose lower left corner
            // is the point: at (0, -5) it spans x 0 to 1 and y -5 to -4.
            go.AddComponent<BoxCollider2D>().offset = new Vector2(0.5f, 0.5f);
            Node<SpriteRenderer>("Sprite", go, typeof(TopDown2DSorter));
            var tile = go.AddComponent<T>();
            if (tile is TimedTile timed)
            {
                timed.OffObject = Node("Off", go);
                // Clip sets are named after the tile type, e.g. "LethalTile" for TileType.Lethal.
                Node<SpriteAnimator>("Animator", timed.OffObject).Clips = Clips(type + "Tile", "idle", "transition_to_on", "transition_to_off", "on");
            }
            Wire(tile);
            // Assigned after Wire, so the given type is the one that stands.
            tile.TileType = type;
            go.SetActive(true);
            return tile;
        }

        private static Level TutorialLevel(GameObject root)
        {
            root.AddComponent<AudioSource>();
            var level = root.AddComponent<TutorialLevel>();
            // Four instructions, numbered 1 to 4, each sliding in to the origin and then 200 units
            // down, 0.3 s per move.
            level.Instructions = Enumerable.Range(1, 4).Select(i =>
            {
                var instruction = Ui<TransformMover>("Instruction" + i, root);
                instruction.MoveCommands = new[] { new TransformMover.MoveCommand { Position = Vector3.zero, Duration = 0.3f }, new TransformMover.MoveCommand { Position = new Vector3(0f, -200f), Duration = 0.3f } };
                return instruction;
            }).ToArray();
            // The training dummy is a white player wizard built once and shared by later tutorial
            // loads.
            level.TrainingDummyPrefab = Cached("TrainingDummy", () => WizardPrefab<PlayerController>("dummy", Color.white, Game.GlobalResources));
            level.InstructionButtons = new UIDeviceButton[0];
            level.InstructionSound = Art<AudioClip>("Audio/instruction");
            return level;
        }

        private static PlatformReactiveEdge FenceEdge()
        {
            var edge = Node<PlatformReactiveEdge>("FenceEdge", Prefabs, typeof(BoxCollider2D));
            edge.gameObject.layer = 9;
            // the inner face 0.2 inside the edge, 4 thick outwards (local up leaves the play area): a fast ball is pushed back in, not through, in a step
            edge.GetComponent<BoxCollider2D>().size = new Vector2(30f, 4f);
            edge.GetComponent<BoxCollider2D>().offset = new Vector2(0f, 1.8f);
            edge.FenceGraphic = Node<SpriteRenderer>("Graphic", edge);
            edge.HostileGraphic = Node("Hostile", edge, typeof(SpriteRenderer));
            // Layer masks with one bit per layer: it reacts to layer 10 and can kill on layer 8.
            edge.ReactToLayers = 1 << 10;
            edge.KillableLayers = 1 << 8;
            return edge;
        }

        private static ItemBubble ItemBubble()
        {
            var bubble = Wire(Node<ItemBubble>("ItemBubble", Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D)));
            bubble.Animator.Clips = Clips("ItemBubble", "idle", "burst");
            return bubble;
        }

        private static GameObject EggPrefab()
        {
            GameObject go = Node("Egg", Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer));
            // High linear drag brings a pushed egg to rest within a short distance.
            go.GetComponent<Rigidbody2D>().drag = 12f;
            var egg = go.AddComponent<Egg>();
            egg.CenterLocation = Node("Center", go).transform;
            return go;
        }

        /// <summary>An effect prefab: the component on an object with a sprite renderer and frames to show.</summary>
        private static T Effect<T>(string name) where T : Component
        {
            GameObject go = Node(name, Prefabs, typeof(SpriteRenderer));
            var animation = go.AddComponent<SimpleAnimation>();
            animation.Frames = new[] { Art<Sprite>("Effects/" + name) };
            // SpawnEffect asks for SimpleAnimation and Dust for SpriteRenderer, both already on
            // the object, so they are returned as they are; any other type is added.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>A prefab made once a boot (the prefab holder goes with a reset).</summary>
        private static T Cached<T>(string key, Func<T> make) where T : Object
        {
            // The key alone identifies the prefab: a later call with the same key gets the first
            // object whatever its make would build, and the cast throws if the type differs.
            if (!arenaPrefabs.TryGetValue(key, out Object made) || made == null)
                arenaPrefabs[key] = made = make();
            return (T)made;
        }

        /// <summary>A straight curve from (0, 0) to (1, 1).</summary>
        private static AnimationCurve Curve()
        {
            // Tangents of 1 at both keys keep the curve a straight line, so every value maps to
            // itself.
            return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        }
    }
}
