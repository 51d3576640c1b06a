/*
 * Builds, in code, the prefabs the game would otherwise load from its assets, and stores them in
 * GlobalResources, ArcadeResources and SpellstormResources. It also registers them under resource
 * paths such as "Entities/<name>" and "Powerups/Items/ultimate_<name>". BuildPrefabs runs the
 * steps in an order that matters: later builders read what earlier ones stored. The wizards read
 * the chicken avatar, the knights read the spawn list's first prefab, and the trials need the
 * beast. The small helpers (Spell, Item, Ultimate, AvatarPrefab, Clips) create nodes under the
 * shared Prefabs parent and load art by path strings built from the names they are given.
 */
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The prefabs that the loaded resources point at (the inspector's part of their assets): characters, the ball and
    // spells, effects, the HUDs and screens. Characters are also put at "Entities/<short name>", where the game loads them.
    public static partial class TestScene
    {
        static partial void BuildPrefabs()
        {
            GlobalResources r = Game.GlobalResources;
            // A bounciness of 1 gives a fully elastic bounce; this one instance is handed on to
            // the ball's collider as its shared material.
            r.BouncyMaterial = new PhysicsMaterial2D { name = "Bouncy", bounciness = 1f };
            r.BallPrefab = BallPrefab(r.BouncyMaterial);
            r.CatchSpellPrefab = CatchSpellPrefab();
            // Both shots use one builder and differ only in name and DamageMode; the name also
            // prefixes their particle prefabs, e.g. "ArcaneShotHexoutDeath".
            r.ArcaneShot = ArcaneShotPrefab("ArcaneShot", ArcaneShot.DamageMode.Hex);
            r.ArcaneShotHexout = ArcaneShotPrefab("ArcaneShotHexout", ArcaneShot.DamageMode.Out);
            r.PlayerNumberIndicatorPrefab = Wire(Node<PlayerNumberIndicator>("PlayerNumberIndicator", Prefabs));
            // Range(1, 5) yields 1 to 5, so index 0 holds "UI/player_number_1" and index 4 holds
            // "UI/player_number_5".
            r.PlayerNumberIndicatorPrefab.NumberSprites = Enumerable.Range(1, 5).Select(i => Art<Sprite>("UI/player_number_" + i)).ToArray();
            r.CourtReturnTrackerPrefab = Wire(Node<CourtReturnTracker>("CourtReturnTracker", Prefabs, typeof(SpriteRenderer)));
            // The renderer is the SpriteRenderer requested as an extra component in the node call
            // above; it is looked up and assigned by hand.
            r.CourtReturnTrackerPrefab.Renderer = r.CourtReturnTrackerPrefab.GetComponent<SpriteRenderer>();
            // Only the transform of the aimer arrow is kept in the resources.
            r.PlayerAimerPrefab = Wire(Node<PlayerAimerArrow>("AimerArrow", Prefabs)).transform;
            r.InventoryDisplayPrefab = Node<EntityInventoryDisplay>("InventoryDisplay", Prefabs);
            r.SpeechBubble = SpeechBubblePrefab();
            // Built before the characters' wizards, because WizardPrefab copies
            // DefaultChickenAvatar into each controller's HexPrefab.
            r.DefaultChickenAvatar = AvatarPrefab<EntityAvatar>("Chicken", Prefabs);
            r.EggAvatar = AvatarPrefab<EntityAvatar>("EggAvatar", Prefabs);
            r.VersusScreenPrefab = VersusScreenPrefab();
            // One builder serves both HUDs; each call makes its own score item and four modules,
            // so the two HUDs share no children.
            r.HexoutHudPrefab = HexoutHudPrefab("HexoutHud");
            r.HenHuntHudPrefab = HexoutHudPrefab("HenHuntHud");
            // DefaultDeathPrefab and BallSpawnEffect are read just after this call and are not
            // assigned earlier in this method.
            Wire(r); // the effects and the plain prefabs
            Wire(r.DefaultDeathPrefab.AddComponent<DeathEffect>());
            r.BallSpawnEffect.AddComponent<BallSpawnEffect>().BallShowDelay = 0.3f;

            // the spawn list's items, each with its logic (an ultimate's with its spell)
            var shield = Node<ShieldPowerup>("ShieldLogic", Prefabs);
            shield.ShieldPrefab = Effect<SimpleAnimation>("Shield");
            // The flash node gets an AudioSource as well and a single frame of animation.
            Node<SimpleAnimation>("EnergyFlash", shield.ShieldPrefab, typeof(AudioSource)).Frames = new[] { Art<Sprite>("Effects/energy_flash") };
            Node<CircleCollider2D>("Collider", shield.ShieldPrefab).isTrigger = true;
            Node<ParticleSystem>("Particles", shield.ShieldPrefab);
            shield.SparksPrefab = Particles("ShieldSparks");
            var fireStorm = Spell<FireStorm>("FireStorm");
            fireStorm.ProjectilePrefab = Spell<FireStormProjectile>("FireStormProjectile");
            var nova = Spell<NovaSpell>("Nova");
            nova.ProjectilePrefab = Spell<Fireball>("NovaProjectile");
            // Passing false leaves out the usual trigger circle; the ray's hit area is instead the
            // Beam child's BoxCollider2D, made a trigger on the next line.
            var deathRay = Spell<DeathRay>("DeathRay", false);
            Node<SpriteRenderer>("Beam", deathRay, typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().isTrigger = true;
            // Keys are the names used in the spawn list. Every item is built, but only those whose
            // key matches a spawn list entry get stored below.
            var items = new Dictionary<string, PowerupItem>
            {
                { "fireball", Ultimate("fireball", Spell<Fireball>("Fireball")) },
                { "shield", Item<PowerupItem>("shield", PowerupType.Shield, PowerupUseType.OnPickup, shield) },
                { "death_ray", Ultimate("death_ray", deathRay) },
                { "firestorm", Ultimate("firestorm", fireStorm) },
                { "mega_spell", Ultimate("mega_spell", Spell<SuperluminalSpell>("MegaSpell")) },
                { "haste", Item<PowerupItem>("haste", PowerupType.Haste, PowerupUseType.OnPickup, Node<TimeStretchPowerup>("HasteLogic", Prefabs)) },
                { "nova", Ultimate("nova", nova) },
                { "freeze", Ultimate("freeze", FreezePrefab()) },
                { "bok", Ultimate("bok", Spell<HexSpell>("Bok")) }
            };
            // Indexing lets the changed entry be stored back at the same position in the spawn
            // list; entries with unknown names are left as they are.
            for (int i = 0; i < r.SpawnList.Count; i++)
            {
                WeightedItem entry = r.SpawnList[i];
                if (items.TryGetValue(entry.Name, out PowerupItem prefab))
                {
                    entry.Prefab = prefab;
                    // The same entry is stored in both the spawn list and r.Items under its name.
                    // The resource path always carries the "ultimate_" prefix, so "haste" is
                    // registered as "Powerups/Items/ultimate_haste".
                    r.SpawnList[i] = r.Items[entry.Name] = entry;
                    Resources.Add("Powerups/Items/ultimate_" + entry.Name, prefab);
                }
            }
            r.TreasureChestPrefab = Wire(Node<TreasureChest>("TreasureChest", Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D)));
            // Two clips, "Sprites/TreasureChest_idle" (looping) and "Sprites/TreasureChest_burst".
            r.TreasureChestPrefab.Animator.Clips = Clips("TreasureChest", "idle", "burst");

            // the beasts that the hen hunt turns a player into, and the trials' foes
            GameObject beast = BeastPrefab();
            var beastSpell = Spell<TransformationSpell>("HenHuntBeastSpell");
            // The spell keeps the beast's GameEntity component, not its GameObject.
            beastSpell.EntityPrefab = beast.GetComponent<GameEntity>();
            beastSpell.TransformationAvatar = AvatarPrefab<EntityAvatar>("BeastTransformation", Prefabs);
            // The timer root carries a MeshRenderer, and its TextMesh goes on a child named
            // "Text".
            beastSpell.TimerPrefab = Node<TransformationSpellTimer>("TransformationTimer", Prefabs, typeof(MeshRenderer));
            Node<TextMesh>("Text", beastSpell.TimerPrefab);
            r.HenHuntBeastSpellPrefab = beastSpell;
            r.TurretPrefab = Wire(Node<Turret>("Turret", Prefabs, typeof(SpriteRenderer)));
            // Must come after the spawn list is filled: knights and arcade.SpellPrefabs read the
            // spawn list's prefabs.
            BuildTrialsPrefabs(r, beast);

            // Portrait fields are filled through reflection by field name, and only when still
            // null, so portraits already set are kept. For short name "wizard", a null HUDPortrait
            // becomes "Portraits/wizard_HUDPortrait".
            foreach (Character character in r.Characters.Values)
            {
                string name = character.ShortName;
                foreach (string portrait in new[] { "Portrait", "PortraitDeselected", "HUDPortrait", "BigPortrait", "TrialsPortrait", "LeaderboardPortrait" })
                    if (typeof(Character).GetField(portrait).GetValue(character) == null)
                        typeof(Character).GetField(portrait).SetValue(character, Art<Sprite>("Portraits/" + name + "_" + portrait));
                character.Prefab = WizardPrefab<PlayerController>(name, character.Color, r);
                // Registered under the short name, e.g. "Entities/wizard", the same path scheme
                // the foes use.
                Resources.Add("Entities/" + name, character.Prefab);
            }
            // Runs once every prefab above and in the trials builders has been made.
            ReleasePrefabs();
        }

        /// <summary>A wizard: the PlayerController on a body with its aimer, and its avatar child (body sprite with
        /// animations, feet, shooting point, broom, hit collider on the avatar layer, voice).</summary>
        private static GameObject WizardPrefab<T>(string name, Color color, GlobalResources r) where T : PlayerController
        {
            // The root holds the Rigidbody2D and the controller; the avatar, with its body, broom
            // and hit box, hangs below it.
            GameObject go = Node(name, Prefabs, typeof(Rigidbody2D));
            go.layer = 8;
            // The avatar is always named "Avatar", so every wizard's clips and voice load from
            // paths like "Sprites/Avatar_idle" and "Audio/Avatar_cast"; only the broom art uses
            // the character's name.
            var avatar = AvatarPrefab<PlayerAvatar>("Avatar", go);
            // The broom is parented to the avatar's body and sits 0.2 below its origin.
            avatar.Broom = Node<Broom>("Broom", avatar.Body, typeof(SpriteRenderer));
            avatar.Broom.transform.localPosition = new Vector3(0f, -0.2f);
            // For name "vampire" this loads "Brooms/vampire_ultimate", with "Brooms/vampire" for
            // the normal sprite on the next lines.
            avatar.Broom.UltimateSprite = Art<Sprite>("Brooms/" + name + "_ultimate");
            avatar.Broom.GetComponent<SpriteRenderer>().sprite = Art<Sprite>("Brooms/" + name);
            Node<ParticleSystem>("BroomFire", avatar.Broom);
            avatar.BlurTrail = avatar.Body.gameObject.AddComponent<SpriteBlurTrail>();
            // Generic so that knights reuse this body with their own Knight controller. The
            // default and outline colors below are both the color passed in.
            var controller = go.AddComponent<T>();
            controller.HexPrefab = r.DefaultChickenAvatar;
            controller.DefaultColor = color;
            controller.OutlineColor = color;
            controller.UltimateCastTime = 0.3f;
            go.AddComponent<PlayerAimer>();
            return go;
        }

        /// <summary>A foe's body: the entity script on a body with an avatar, wired as the inspector would.</summary>
        private static T EntityPrefab<T>(string name) where T : GameEntity
        {
            // Same root layout and layer as the wizards, but with an EntityAvatar and whatever
            // entity script T is.
            GameObject go = Node(name, Prefabs, typeof(Rigidbody2D));
            go.layer = 8;
            AvatarPrefab<EntityAvatar>("Avatar", go);
            var entity = Wire(go.AddComponent<T>());
            // Registered as "Entities/<name>", e.g. "Entities/sentinel". The component is
            // returned, and callers take its gameObject when they need the object.
            Resources.Add("Entities/" + name, go);
            return entity;
        }

        private static GameObject BeastPrefab()
        {
            var beast = EntityPrefab<Pacman>("beast");
            // The trigger circle and the damager script go on the entity's DamagerObject, which is
            // read right after the entity is wired.
            beast.DamagerObject.AddComponent<CircleCollider2D>().isTrigger = true;
            beast.DamagerObject.AddComponent<PacmanDamager>();
            return beast.gameObject;
        }

        /// <summary>The trials' and spellstorm's prefabs: foes, HUDs, screens, portal, spawner and drops.</summary>
        private static void BuildTrialsPrefabs(GlobalResources r, GameObject beast)
        {
            ArcadeResources arcade = ArcadeDirector.ArcadeResources;
            var sentinel = EntityPrefab<Psychic>("sentinel");
            sentinel.ProjectilePrefab = Spell<DamagingProjectile>("SentinelProjectile");
            Node<SpriteRenderer>("Graphic", sentinel.ProjectilePrefab);
            // Maps foe names to prefabs so the arcade entities below can be matched by name.
            var foes = new Dictionary<string, GameObject> { { "beast", beast }, { "sentinel", sentinel.gameObject } };
            foreach (ArcadeEntity knight in arcade.Knights.Concat(arcade.Squires))
            {
                // Each knight and squire gets a wizard body in opaque mid-gray with a Knight
                // controller.
                GameObject go = WizardPrefab<Knight>(knight.Name, new Color(0.5f, 0.5f, 0.5f, 1f), r);
                var controller = go.GetComponent<Knight>();
                // a knight's own health (a trial or boss fight sets its own): the base health of the arcade's knights or squires
                controller.Health = arcade.Knights.Contains(knight) ? arcade.KnightBaseHealth : arcade.SquireBaseHealth;
                // Holds one entry: the spell of the spawn list's first item if that item is an
                // UltimateItem, otherwise null. With "fireball" first, the list holds the Fireball
                // spell.
                controller.SpellPrefabs = new List<Spell> { r.SpawnList[0].Prefab is UltimateItem u ? u.SpellPrefab : null };
                // Each knight gets its own shield and summoning spells, named like "<name>Shield"
                // and "<name>Summoning".
                controller.ShieldSpell = Spell<ShieldSpell>(knight.Name + "Shield");
                controller.SummoningSpell = Spell<SummoningSpell>(knight.Name + "Summoning");
                Wire(go.AddComponent<KnightAI>());
                Resources.Add("Entities/" + knight.Name, go);
                // A later knight or squire with the same name replaces the earlier entry here.
                foes[knight.Name] = go;
            }
            // Each pool, knight or squire entity whose name has a built foe gets a one-element
            // prefab array; the others keep theirs.
            foreach (ArcadeEntity entity in arcade.EntityPool.Concat(arcade.Knights).Concat(arcade.Squires))
                if (foes.TryGetValue(entity.Name, out GameObject prefab))
                    entity.Prefabs = new[] { prefab };
            arcade.Beasts = new[] { beast };
            arcade.Sentinels = new[] { sentinel.gameObject };
            arcade.TurretPrefab = r.TurretPrefab;
            var spawner = Wire(Node<TrialSpawner>("TrialSpawner", Prefabs));
            spawner.DustPrefab = Effect<SpriteRenderer>("TrialDust").transform;
            spawner.SpawnEffect = Effect<SimpleAnimation>("TrialSpawnEffect");
            arcade.TrialSpawner = spawner;
            arcade.TrialPortal = Wire(Node<TrialPortal>("TrialPortal", Prefabs, typeof(CircleCollider2D)));
            arcade.TrialPortal.SpriteAnimator.Clips = Clips("TrialPortal", "open", "idle", "close");
            arcade.ArcadeUIPrefab = Wire(Ui<ArcadeScreen>("ArcadeScreen", Prefabs, typeof(Animator)));
            arcade.PerkScreenPrefab = Wire(Ui<PerkScreen>("PerkScreen", Prefabs, typeof(CanvasGroup)));
            arcade.SpellCardSelectionScreen = Wire(Ui<SpellCardSelectionScreen>("SpellCardSelectionScreen", Prefabs, typeof(CanvasGroup)));
            arcade.PerkCardPickupScreen = Wire(Ui<SpellCardSelectionScreen>("PerkCardPickupScreen", Prefabs, typeof(CanvasGroup)));
            arcade.TrialHUD = Wire(Ui<TrialHUD>("TrialHUD", Prefabs));
            arcade.KnightHUD = Wire(Ui<KnightHUD>("KnightHUD", Prefabs));
            arcade.LoserScreen = Wire(Ui<LoserScreen>("LoserScreen", Prefabs, typeof(CanvasGroup)));
            arcade.PerkCardDeck = Wire(Ui<PerkCardDeck>("PerkCardDeck", Prefabs, typeof(CanvasGroup)));
            arcade.HighScoreDisplay = Wire(Ui<HighScoreDisplay>("HighScoreDisplay", Prefabs));
            arcade.RespawnGem.Prefab = Item<PowerupItem>(arcade.RespawnGem.Name, PowerupType.Other, PowerupUseType.OnPickup, Node<RespawnGem>("RespawnGemLogic", Prefabs));
            arcade.PerkCardPrefab = Item<PowerupItem>("perk_card", PowerupType.SpellCard, PowerupUseType.OnPickup, Node<SpellCardItemLogic>("PerkCardLogic", Prefabs));
            // Spells follow the spawn list's order. OfType drops non-ultimates such as shield and
            // haste, and entries with a null prefab.
            arcade.SpellPrefabs = r.SpawnList.Select(x => x.Prefab).OfType<UltimateItem>().Select(x => x.SpellPrefab).ToArray();
            // Through reflection, each public Spell[] field on these passives gets the whole
            // SpellPrefabs array, one shared instance, and each Spell field gets its first
            // element, which needs at least one ultimate in the spawn list.
            foreach (KnightPassive passive in arcade.KnightPassives.Concat(arcade.KnightSpellSequences).Concat(arcade.SquirePassives))
                foreach (var field in passive.GetType().GetFields().Where(f => f.FieldType == typeof(Spell) || f.FieldType == typeof(Spell[])))
                    field.SetValue(passive, field.FieldType.IsArray ? (object)arcade.SpellPrefabs : arcade.SpellPrefabs[0]);

            SpellstormResources storm = Game.SpellstormResources;
            storm.Hud = arcade.TrialHUD;
            storm.Portal = arcade.TrialPortal;
            // The loss dialog is a CanvasGroup node, and only its GameObject is kept; its menu
            // dialog is added as a child on the next line.
            storm.LossDialog = Ui<CanvasGroup>("LossDialog", Prefabs).gameObject;
            MenuDialog("Dialog", storm.LossDialog);
            storm.TrophyPrefab = Effect<SpriteRenderer>("Trophy").gameObject;
            storm.ConfettiPrefab = Particles("Confetti").gameObject;
            // Every boss, plus the one loaded from "Campaign/black_knight", fights with the first
            // knight's prefab, so arcade.Knights must hold at least one entry.
            foreach (BossSettings boss in storm.Bosses.Concat(storm.FinalBosses).Append(Resources.Load<BossSettingsResource>("Campaign/black_knight").BossSettings))
                boss.Prefabs = new[] { foes[arcade.Knights[0].Name] };
            // These run after the shared arcade parts above are set; the screen builder reads
            // arcade.LoserScreen, assigned earlier.
            BuildArcadePrefabs(arcade);
            BuildScreenPrefabs(arcade);
        }

        /// <summary>
        /// Declared without a body here; C# drops calls to a partial void method that has no
        /// implementing declaration, so both builders are optional.
        /// </summary>
        static partial void BuildArcadePrefabs(ArcadeResources arcade);
        static partial void BuildScreenPrefabs(ArcadeResources arcade);

        /// <summary>An avatar: feet, an animated body sprite with the shooting point, a hit collider on layer 16 and the voice.</summary>
        private static T AvatarPrefab<T>(string name, object parent) where T : EntityAvatar
        {
            // EntityAudio is added with the node so the GetComponent call further down finds it.
            // The parent is typed object, and callers pass either Prefabs or a GameObject.
            GameObject go = Node(name, parent, typeof(EntityAudio));
            var avatar = go.AddComponent<T>();
            avatar.Feet = Node("Feet", go).transform;
            avatar.Feet.localPosition = new Vector3(0f, -0.4f);
            var body = Node<SpriteAnimator>("Body", go);
            // Seven clips, all loaded as "Sprites/<name>_<id>", e.g. "Sprites/Chicken_cast"; only
            // "idle" loops.
            body.Clips = Clips(name, "idle", "cast", "cast_holding", "cast_recovery", "ultimate", "damaged", "attack");
            avatar.Body = body.transform;
            // The shooting point is a child of the body, 0.4 ahead and 0.1 up in the body's local
            // space.
            avatar.ShootPosition = Node("ShootPosition", body).transform;
            avatar.ShootPosition.localPosition = new Vector3(0.4f, 0.1f);
            avatar.HitBoxRadius = 0.4f;
            // The hit box lives on its own child so its layer can differ from the root's. Its
            // radius is 0.35, while HitBoxRadius above holds 0.4.
            var hit = Node<CircleCollider2D>("HitBox", go);
            hit.gameObject.layer = 16;
            hit.radius = 0.35f;
            var audio = go.GetComponent<EntityAudio>();
            // One clip per sound list, e.g. name "EggAvatar" gives "Audio/EggAvatar_cast",
            // "_death" and "_voice".
            audio.PrimaryAbilitySounds = new[] { Art<AudioClip>("Audio/" + name + "_cast") };
            audio.DeathSounds = new[] { Art<AudioClip>("Audio/" + name + "_death") };
            audio.VoiceSounds = new[] { Art<AudioClip>("Audio/" + name + "_voice") };
            return avatar;
        }

        private static Ball BallPrefab(PhysicsMaterial2D bouncy)
        {
            // One node carries the body, collider and sound; the ball is on layer 10 and tagged
            // "Ball".
            GameObject go = Node("Ball", Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource));
            go.layer = 10;
            go.tag = "Ball";
            var collider = go.GetComponent<CircleCollider2D>();
            collider.radius = 0.25f;
            collider.sharedMaterial = bouncy;
            var ball = go.AddComponent<Ball>();
            ball.StartingColor = Color.white;
            ball.SparksEffect = Node<ParticleSystem>("Sparks", go);
            // The inside particles sit under a "Rotor" child, not directly under the ball.
            ball.InsideParticles = Node<ParticleSystem>("InsideParticles", Node("Rotor", go));
            ball.ShadowOffset = new Vector3(0f, -0.3f);
            // The explosion is a separate prefab under Prefabs, not a child of the ball.
            var explosion = Node<Explosion>("Explosion", Prefabs, typeof(ParticleSystem));
            ball.ExplosionPrefab = Wire(explosion);
            return Wire(ball);
        }

        /// <summary>The catch: two trigger circles in front of the caster (off until cast), its flash and its effects.</summary>
        private static CatchSpell CatchSpellPrefab()
        {
            GameObject go = Node("CatchSpell", Prefabs);
            // Two circles along the local x axis: radius 0.6 at 0.5 covers -0.1 to 1.1, and radius
            // 0.5 at 1.2 covers 0.7 to 1.7, so together they reach 1.7 ahead with overlap between
            // 0.7 and 1.1.
            foreach (var (x, radius) in new[] { (0.5f, 0.6f), (1.2f, 0.5f) })
            {
                var circle = go.AddComponent<CircleCollider2D>();
                circle.isTrigger = true;
                circle.offset = new Vector2(x, 0f);
                circle.radius = radius;
            }
            var spell = go.AddComponent<CatchSpell>();
            spell.Animation = Node<SimpleAnimation>("Flash", go);
            spell.Animation.Frames = new[] { Art<Sprite>("Effects/catch") };
            // The flash does not start by itself; its renderer is taken from the same Flash node.
            spell.Animation.PlayAutomatically = false;
            spell.SpriteRenderer = spell.Animation.GetComponent<SpriteRenderer>();
            spell.CatchParticles = Particles("CatchParticles");
            Node<ParticleSystem>("Stream", spell.CatchParticles);
            // Shake amount ranges from 0.1 to 1 and duration from 0.1 to 0.3, each shaped by its
            // own curve.
            spell.ScreenShakeAmount = new CurvedFloatRange { Min = 0.1f, Max = 1f, Curve = Curve() };
            spell.ScreenShakeDuration = new CurvedFloatRange { Min = 0.1f, Max = 0.3f, Curve = Curve() };
            spell.ShieldGrowthEffect = Wire(Node<ShieldGrowthEffect>("ShieldGrowthEffect", Prefabs));
            return Wire(spell);
        }

        private static ArcaneShot ArcaneShotPrefab(string name, ArcaneShot.DamageMode mode)
        {
            // Shares layer 10 with the ball and uses a smaller 0.2 collider radius.
            GameObject go = Node(name, Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(AudioSource));
            go.layer = 10;
            go.GetComponent<CircleCollider2D>().radius = 0.2f;
            var shot = go.AddComponent<ArcaneShot>();
            shot.Mode = mode;
            // Two particle prefabs per shot, e.g. "ArcaneShotDeath" and "ArcaneShotDeathByCatch".
            shot.DeathPrefab = Particles(name + "Death");
            shot.DeathByCatchPrefab = Particles(name + "DeathByCatch");
            return Wire(shot);
        }

        private static CharacterSpeechBubble SpeechBubblePrefab()
        {
            // The root carries its own Canvas and CanvasScaler. The speech, its device button and
            // the printer with its Text child and print effect nest below it.
            var bubble = Node<CharacterSpeechBubble>("SpeechBubble", Prefabs, typeof(Canvas), typeof(CanvasScaler));
            var speech = bubble.Speech = Ui<SpeechBubble>("Speech", bubble);
            speech.Button = DeviceButton("Button", speech);
            var printer = Ui<TextPrinter>("Printer", speech);
            Ui<Text>("Text", printer);
            printer.PrintEffect = Node<ParticleSystem>("PrintEffect", printer);
            return bubble;
        }

        private static VersusScreen VersusScreenPrefab()
        {
            var screen = Ui<VersusScreen>("VersusScreen", Prefabs, typeof(CanvasGroup));
            // Reflection sets three public Text fields by name, each a UI node with its own
            // Animator; a name with no matching public field would make SetValue throw.
            foreach (string text in new[] { "LevelName", "ModeName", "MatchLength" })
                typeof(VersusScreen).GetField(text).SetValue(screen, Ui<Text>(text, screen, typeof(Animator)));
            // The fighter image is its own prefab under Prefabs, with a "Difficulty" text child,
            // and only its GameObject is stored.
            screen.SpritePrefab = Ui<Image>("Fighter", Prefabs).gameObject;
            Ui<Text>("Difficulty", screen.SpritePrefab);
            return Wire(screen);
        }

        private static HexoutHud HexoutHudPrefab(string name)
        {
            var hud = Ui<HexoutHud>(name, Prefabs);
            Image item = ScoreItem(name + "Item");
            // Four modules, "HUDModule1" to "HUDModule4", all given the same score item image for
            // both item arguments.
            hud.Modules = Enumerable.Range(1, 4).Select(i => HudModule("HUDModule" + i, hud, item, item)).ToArray();
            return hud;
        }

        private static UltimateItem Ultimate(string name, Spell spell)
        {
            // Every ultimate is player-aimed and gets its own "<name>Logic" powerup node.
            var item = Item<UltimateItem>(name, PowerupType.Ultimate, PowerupUseType.PlayerAimed, Node<UltimatePowerup>(name + "Logic", Prefabs));
            item.SpellPrefab = spell;
            // "death_ray" becomes "DEATH RAY"; ToUpper uses the current culture.
            item.SpellCinematicName = name.Replace('_', ' ').ToUpper();
            // Loaded as "Audio/<name>_cinematic", e.g. "Audio/nova_cinematic".
            item.CinematicSound = Art<AudioClip>("Audio/" + name + "_cinematic");
            return item;
        }

        /// <summary>An item on the ground (a pickup body, its sprite over the ground point) with the logic it hands on.</summary>
        private static T Item<T>(string name, PowerupType type, PowerupUseType use, PowerupLogic logic) where T : PowerupItem
        {
            var item = Node<T>("Item_" + name, Prefabs, typeof(Rigidbody2D), typeof(CircleCollider2D));
            item.PowerupName = name;
            item.PowerupType = type;
            item.PowerupUseType = use;
            // Only shield-type items are unique.
            item.Unique = type == PowerupType.Shield;
            item.PowerupLogicPrefab = logic;
            item.Ground = Node("Ground", item).transform;
            item.Sprite = Node<SpriteRenderer>("Sprite", item);
            // The ground sprite and the HUD sprite are one sprite, "Items/<name>"; the pickup
            // sound on the next line is shared by all items.
            item.Sprite.sprite = item.HUDSprite = Art<Sprite>("Items/" + name);
            item.PickupSound = Art<AudioClip>("Audio/pickup");
            return item;
        }

        /// <summary>A spell: a kinematic body with a trigger circle, its parts and effects wired as the inspector would.</summary>
        private static T Spell<T>(string name, bool trigger = true) where T : Spell
        {
            GameObject go = Node(name, Prefabs, typeof(Rigidbody2D));
            // Kinematic, so physics forces do not move the spell.
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            if (trigger)
                go.AddComponent<CircleCollider2D>().isTrigger = true;
            // Wired last, once the body and any trigger circle exist.
            return Wire(go.AddComponent<T>());
        }

        /// <summary>A sprite animator's clips of those names, one frame each, the first (idle) looping.</summary>
        private static SpriteAnimator.Clip[] Clips(string name, params string[] ids)
        {
            // Each clip has a single frame, "Sprites/<name>_<id>". Loop depends on the id, not the
            // position: Clips("TrialPortal", "open", "idle", "close") loops only the second clip.
            return ids.Select(id => new SpriteAnimator.Clip { ID = id, Frames = new[] { Art<Sprite>("Sprites/" + name + "_" + id) }, Loop = id == "idle" }).ToArray();
        }

        private static ParticleSystem Particles(string name)
        {
            // A bare particle system node placed under Prefabs, with no other components.
            return Node<ParticleSystem>(name, Prefabs);
        }
    }
}
