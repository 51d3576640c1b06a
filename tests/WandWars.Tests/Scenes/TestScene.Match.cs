using System;
using System.Reflection;
using System.Linq;
using InControl;
using Staple;
using Staple.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace WandWars.Tests
{
    // The match helpers that the splash scene keeps with the Game object (the HUD canvas, the announcer, the pause
    // dialog, the score screen and the skip instructions), and the small builders that the arena and prefab parts share.
    public static partial class TestScene
    {
        private static GameObject prefabHolder;

        static partial void BuildMatchHelpers(Game game)
        {
            // This is cleared each time the helpers are built.
            arenaPrefabs.Clear();
            GameObject hud = KeptRoot("HUD");
            game.HudCanvas = hud.AddComponent<Canvas>();
            hud.AddComponent<RectTransform>();
            var round = Ui<RoundScoreModule>("RoundScore", hud, typeof(CanvasGroup), typeof(VerticalLayoutGroup));
            Image scoreItem = ScoreItem("ScoreItem"), coin = ScoreItem("ScoreItemCoin");
            // Four modules, HUDModule1 to HUDModule4, share the two score item prefabs.
            for (int i = 1; i <= 4; i++)
                HudModule("HUDModule" + i, round, scoreItem, coin);
            game.Announcer = Wire(Ui<AnnouncerController>("Announcer", hud, typeof(AudioSource)));
            game.PauseDialog = MenuDialog("PauseDialog", hud);
            game.SkipInstructions = Ui<SkipInstructions>("SkipInstructions", hud);
            game.SkipInstructions.DeviceButton = DeviceButton("Button", game.SkipInstructions);

            GameObject screenRoot = KeptRoot("ScoreScreen");
            screenRoot.AddComponent<Canvas>();
            var screen = game.ScoreScreen = Ui<ScoreScreen>("ScoreScreen", screenRoot, typeof(AudioSource));
            screen.PanelsGroup = Ui<HorizontalLayoutGroup>("Panels", screen, typeof(LayoutElement));
            screen.PanelsGroup.GetComponent<LayoutElement>().preferredWidth = 800f;
            screen.MenuContainer = Ui<CanvasGroup>("Menu", screen);
            screen.MenuDialog = MenuDialog("MenuDialog", screen.MenuContainer);
            screen.BannerWidth = 20f;
            screen.PanelEnterDelay = 0.3f;
            screen.BackdropColor = new Color(0f, 0f, 0f, 0.8f);
            screen.ScoreLegend = Wire(Ui<ScoreLegend>("Legend", screen, typeof(CanvasGroup)));
            screen.ScorePanels = Enumerable.Range(1, 4).Select(i => Wire(Ui<PlayerScorePanel>("ScorePanel" + i, screen.PanelsGroup, typeof(CanvasGroup), typeof(AudioSource)))).ToArray();
            var progress = screen.Progress = Ui<ScoreScreenProgress>("Progress", screen);
            progress.FlashEffect = Node("Flash", progress);
            progress.BlurEffect = Node("Blur", progress);
            // Wire runs before the next lines, which build on ProgressBarObject and UnlockPopup.
            Wire(progress);
            progress.ProgressBar = progress.ProgressBarObject.AddComponent<UIBarTiled>();
            progress.DeviceButton = DeviceButton("Button", progress.UnlockPopup);
            progress.ContinueButton = MenuButton("Continue", progress.UnlockPopup);
            screen.StageSelectPanelPrefab = StageSelectPanelPrefab();
            // Wire fills only empty fields, so the ones set above are kept.
            Wire(screen);

            // the loaded scene wakes them; the match shows them when it needs them
            foreach (GameObject root in new[] { hud, screenRoot })
            {
                // The first activation runs each script's Awake before the root is hidden.
                root.SetActive(true);
                root.SetActive(false);
            }
            // The score screen's root stays active while the screen itself starts off.
            screenRoot.SetActive(true);
            screen.gameObject.SetActive(false);
        }

        /// <summary>A player's or team's score on the HUD: portrait, a row of score items, colour.</summary>
        private static HUDModule HudModule(string name, object parent, Image scoreItem, Image coin)
        {
            var module = Ui<HUDModule>(name, parent);
            module.ScoreItemPrefab = scoreItem;
            module.ScoreItemPrefabCoin = coin;
            return Wire(module);
        }

        /// <summary>The score screen's stage selection: a carousel of the unlocked stages (a prefab).</summary>
        private static StageSelectPanel StageSelectPanelPrefab()
        {
            var panel = Ui<StageSelectPanel>("StageSelectPanel", Prefabs);
            var carousel = panel.Carousel = Ui<RectTransformCarousel>("Carousel", panel, typeof(CanvasGroup), typeof(Selectable));
            carousel.Container = Ui<RectTransform>("Container", carousel);
            carousel.ArrowLeft = Arrow("ArrowLeft", carousel);
            carousel.ArrowRight = Arrow("ArrowRight", carousel);
            panel.StageImage = Ui<Image>("Stage", panel);
            panel.Border = Ui<Image>("Border", panel);
            panel.StageSelectorPrefab = MenuButton("StageOption", Prefabs);
            return panel;
        }

        /// <summary>A dialog of menu buttons, added from its option prefab, with the arrow that points at the selected one.</summary>
        private static Dialog MenuDialog(string name, object parent)
        {
            var dialog = Ui<Dialog>(name, parent);
            dialog.OptionPrefab = MenuButton("Option", Prefabs);
            dialog.OptionsGroup = Ui<VerticalLayoutGroup>("Options", dialog).transform;
            dialog.Arrow = Arrow("Arrow", dialog);
            return dialog;
        }

        private static MenuButton MenuButton(string name, object parent)
        {
            var button = Ui<MenuButton>(name, parent, typeof(CanvasGroup));
            button.ButtonText = Ui<Text>("Text", button);
            return button;
        }

        private static UIArrow Arrow(string name, object parent)
        {
            var arrow = Ui<UIArrow>(name, parent, typeof(Animation), typeof(AudioSource));
            arrow.FlashableImage = Ui<Image>("Image", arrow);
            arrow.InteractionSound = Art<AudioClip>("Audio/arrow");
            return arrow;
        }

        private static UIDeviceButton DeviceButton(string name, object parent)
        {
            var button = Ui<UIDeviceButton>(name, parent, typeof(Image));
            button.ControlType = InputControlType.Action1;
            return button;
        }

        private static Image ScoreItem(string name)
        {
            var item = Ui<Image>(name, Prefabs);
            var fill = Ui<SimpleImageAnimation>("Fill", item);
            fill.Frames = new[] { Art<Sprite>("UI/" + name + "_0"), Art<Sprite>("UI/" + name + "_1") };
            return item;
        }


        // ---- builders shared by the match, arena and prefab parts ----

        /// <summary>An inactive holder kept across loads: what is built under it is a prefab (its scripts do not wake),
        /// and Instantiate makes active copies of it.</summary>
        private static Transform Prefabs
        {
            get
            {
                // A destroyed holder compares equal to null in Unity, so it is made anew.
                if (prefabHolder == null)
                    prefabHolder = KeptRoot("Prefabs");
                return prefabHolder.transform;
            }
        }

        /// <summary>Takes the prefabs built so far out of the scene, as prefab assets are (Resources.Add, under
        /// "Prefabs/"): the scripts never wake and a frame no longer goes through them.</summary>
        private static void ReleasePrefabs()
        {
            foreach (Transform prefab in Prefabs.Cast<Transform>())
            {
                prefab.gameObject.SetActive(false);
                // With false, the prefab's local position, rotation and scale become its world
                // ones.
                prefab.SetParent(null, false);
                Resources.Add("Prefabs/" + prefab.name, prefab.gameObject);
            }
        }

        /// <summary>A root object kept across loads, inactive until its content is set.</summary>
        private static GameObject KeptRoot(string name)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            return root;
        }

        /// <summary>A new object under the parent (none: the scene's root) with the components, added in that order.</summary>
        private static GameObject Node(string name, object parent, params Type[] components)
        {
            var go = new GameObject(name);
            // A parent that is neither a GameObject nor a Component gives null, and the object
            // goes to the scene's root.
            Transform parentTransform = parent is GameObject g ? g.transform : (parent as Component)?.transform;
            go.transform.SetParent(parentTransform, false);
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        private static T Node<T>(string name, object parent, params Type[] components) where T : Component
        {
            return Node(name, parent, components).AddComponent<T>();
        }

        /// <summary>A UI object: a RectTransform under the parent, with the components.</summary>
        private static T Ui<T>(string name, object parent, params Type[] components) where T : Component
        {
            GameObject go = Node(name, parent, typeof(RectTransform));
            foreach (Type type in components)
                go.AddComponent(type);
            // A T already among the components, RectTransform included, is returned instead of
            // being added twice.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>Sets what an inspector would on the script's (or asset's) serialized fields that are still empty: art
        /// placeholders (a script's only), straight curves, and for engine parts (and simple animations) a child of that
        /// name, or a prefab when the field's name says it is one (…Prefab, …Effect) or the owner is an asset; an empty
        /// array of parts gets one.</summary>
        private static T Wire<T>(T script) where T : Object
        {
            // This walks the class chain up to MonoBehaviour or ScriptableObject. DeclaredOnly
            // reads each level's own fields once.
            for (Type type = script.GetType(); type != typeof(MonoBehaviour) && type != typeof(ScriptableObject); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The rule of serialization: a public field that is not NonSerialized, or a
                    // private one with SerializeField.
                    if (field.IsNotSerialized || !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                        continue;
                    Type fieldType = field.FieldType, element = fieldType.IsArray ? fieldType.GetElementType() : fieldType;
                    object value = field.GetValue(script);
                    if (fieldType == typeof(AnimationCurve) && (value == null || ((AnimationCurve)value).keys.Length == 0))
                        field.SetValue(script, Curve());
                    else if (fieldType.IsArray ? ((Array)value)?.Length > 0 : value as Object != null || !typeof(Object).IsAssignableFrom(fieldType))
                        continue;
                    object made = Part(field.Name, element, script);
                    if (made == null)
                        continue;
                    if (fieldType.IsArray)
                    {
                        // An empty array of parts becomes an array of exactly one.
                        var array = Array.CreateInstance(element, 1);
                        array.SetValue(made, 0);
                        made = array;
                    }
                    field.SetValue(script, made);
                }
            return script;
        }

        private static Object Part(string name, Type type, Object owner)
        {
            // The path is the owner's name and the field's name, joined by "/".
            string path = owner.name + "/" + name;
            if (type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Material))
                return owner is ScriptableObject ? null // a loaded asset's art is what its data file names
                    : type == typeof(Sprite) ? Art<Sprite>(path) : type == typeof(AudioClip) ? Art<AudioClip>(path) : (Object)Art<Material>(path);
            // An owner that is not a component (an asset) always gets prefabs kept under the
            // holder.
            bool prefab = name.Contains("Prefab") || name.EndsWith("Effect") || !(owner is Component);
            object parent = prefab ? Prefabs : owner;
            if (type == typeof(GameObject))
                return prefab ? Node(name, parent, typeof(SpriteRenderer), typeof(ParticleSystem)) : Node(name, parent, typeof(SpriteRenderer));
            if (type == typeof(Transform))
                return Node(name, parent, typeof(SpriteRenderer)).transform;
            if (type == typeof(SimpleAnimation))
            {
                var animation = Node<SimpleAnimation>(name, parent);
                animation.Frames = new[] { Art<Sprite>("Effects/" + name) };
                return animation;
            }
            if (type == typeof(SpriteAnimator))
            {
                var animator = Node<SpriteAnimator>(name, parent);
                animator.Clips = new[] { new SpriteAnimator.Clip { ID = "idle", Frames = new[] { Art<Sprite>("Sprites/" + name) }, Loop = true } };
                return animator;
            }
            // Only concrete engine components are made; game scripts and other types stay empty.
            if (type.Assembly != typeof(Object).Assembly || type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
                return null;
            Component part = type == typeof(RectTransform) ? Ui<RectTransform>(name, parent)
                : typeof(Graphic).IsAssignableFrom(type) ? Ui<RectTransform>(name, parent, type).gameObject.GetComponent(type)
                : Node(name, parent, type).GetComponent(type);
            if (part is Animation animationPart)
                animationPart.clip = new AnimationClip { name = name, length = 0.5f };
            return part;
        }

        /// <summary>A blank placeholder of art (a sprite, clip, material ...), named by its path.</summary>
        private static T Art<T>(string path) where T : Object
        {
            return Resources.Load<T>(path);
        }
    }
}
