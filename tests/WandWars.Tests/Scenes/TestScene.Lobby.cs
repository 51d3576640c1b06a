/*
 * Builds the lobby's whole hierarchy in code and assigns each component's fields and button events
 * by hand. BuildLobby creates panels in dependency order, so a panel exists before any field or
 * listener that points at it. Templates for repeated widgets go under an inactive Prefabs node.
 * Carousel and Choice build the selectors; Selection, SelectionBox and Campaign build the
 * character pickers; Choices connects a carousel's buttons to the panels they open. Nothing wakes
 * until the root is switched on at the end.
 */
using Staple;
using Staple.Cam;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace WandWars.Tests
{
    // The GameLobby scene: the scene root with its camera, the entity tracker and the menu canvas with its panels, wired as
    // the scene's inspector wires them. Only the main menu is active when the scene opens; a panel wakes when entered.
    public static partial class TestScene
    {
        /// <summary>
        /// Builds bottom-up: the stage panel first, then the team, mode, versus, settings and
        /// campaign panels that lead to it or to each other, and the main menu last, because its
        /// fields and listeners need all the others.
        /// </summary>
        private static void BuildLobby()
        {
            var root = new GameObject("Scene");
            // Unity holds back Awake and OnEnable on an inactive hierarchy, so no component starts
            // up while its fields are still unassigned; they all wake together at
            // root.SetActive(true).
            root.SetActive(false);
            var scene = root.AddComponent<Scene>();
            CameraRig(scene);
            Node<EntityTracker>("EntityTracker", scene);
            var canvas = Ui<CanvasScaler>("Canvas", scene, typeof(Canvas));
            GameObject prefabs = Node("Prefabs", scene);
            // Children of an inactive object stay inactive in the hierarchy, so templates such as
            // StageOption, TeamBox and the loadout items never run as live UI; they only serve as
            // prefabs for the panels to copy.
            prefabs.SetActive(false);

            var stages = Ui<StageSelectPanel>("StageSelectPanel", canvas);
            stages.Carousel = Carousel("Stages", stages);
            stages.StageImage = Ui<Image>("Stage", stages);
            stages.Border = Ui<Image>("Border", stages);
            stages.StageSelectorPrefab = MenuButton("StageOption", prefabs.transform);

            var team = Ui<TeamPanel>("TeamPanel", canvas);
            team.Container = Ui<HorizontalLayoutGroup>("Boxes", team).transform;
            team.ReadyButton = MenuButton("Ready", team);
            team.CPUSetupEnter = MenuButton("CPUSetup", team);
            team.CPUSetupBack = MenuButton("CPUSetupBack", team);
            // Sprites come from "UI/cpu_portrait_1" to "UI/cpu_portrait_4", one for each of the
            // four slots.
            team.CPUPortraits = new Sprite[4];
            for (int i = 0; i < 4; i++)
                team.CPUPortraits[i] = Art<Sprite>("UI/cpu_portrait_" + (i + 1));
            team.NextPanel = stages;
            // TeamSelectionBox needs a Selectable beside it, which is added on the same object.
            var teamBox = team.TeamBoxPrefab = Ui<TeamSelectionBox>("TeamBox", prefabs, typeof(Selectable));
            teamBox.Portrait = Ui<Image>("Portrait", teamBox);
            teamBox.TeamImage = Ui<Image>("Team", teamBox);
            teamBox.Outline = Ui<Image>("Outline", teamBox);
            teamBox.CPUDifficulty = Ui<Text>("CPUDifficulty", teamBox);
            teamBox.ArrowLeft = Arrow("ArrowLeft", teamBox);
            teamBox.ArrowRight = Arrow("ArrowRight", teamBox);
            teamBox.CPUArrowDown = Arrow("CPUArrowDown", teamBox);
            teamBox.CPUArrowUp = Arrow("CPUArrowUp", teamBox);

            var mode = Ui<ModeSelectPanel>("ModeSelectPanel", canvas);
            mode.ModeCarousel = Carousel("Mode", mode, "Medley", "Arcane Arena", "Team Arena", "Merlinball", "Hexout", "Team Hexout", "Eggnarok", "Spellstorm");
            mode.MatchLengthCarousel = Carousel("MatchLength", mode, "3", "5", "7", "10");
            mode.HexoutLengthCarousel = Carousel("HexoutLength", mode, "1", "2", "3");
            mode.RulesetCarousel = Carousel("Ruleset", mode);
            // Both length carousels sit at the same spot, 40 units under the mode carousel; the
            // ruleset carousel goes 40 units lower still.
            mode.MatchLengthCarousel.transform.localPosition = mode.HexoutLengthCarousel.transform.localPosition = new Vector3(0f, -40f);
            mode.RulesetCarousel.transform.localPosition = new Vector3(0f, -80f);
            // The ruleset button template also gets a LoadoutCharacter, with its own character
            // anchor and a single line to say.
            var ruleset = mode.RulesetButtonPrefab = MenuButton("Ruleset", prefabs.transform);
            var referee = ruleset.gameObject.AddComponent<LoadoutCharacter>();
            referee.CharacterPosition = Node("CharacterPosition", ruleset).transform;
            referee.ShitToSay = new[] { "My rules, my arena!" };
            mode.PlayButton = MenuButton("Play", mode);
            mode.LoadoutButton = MenuButton("Loadout", mode);
            mode.LoadoutBackButton = MenuButton("LoadoutBack", mode);
            mode.TeamPanel = team;
            mode.NextPanel = stages;
            // The loadout panel is a child of the mode panel, not of the canvas, so the final
            // switch-off loop misses it; it is turned off on its own further down.
            var loadout = mode.LoadoutPanel = Ui<LoadoutPanel>("LoadoutPanel", mode, typeof(CanvasGroup));
            loadout.Container = (RectTransform)Ui<GridLayoutGroup>("Items", loadout).transform;
            loadout.CharacterPosition = Node("CharacterPosition", loadout).transform;
            loadout.ItemNameTextField = Ui<Text>("ItemName", loadout);
            loadout.Backdrop = (RectTransform)Ui<Image>("Backdrop", loadout).transform;
            loadout.ShowSound = Art<AudioClip>("Audio/loadout_show");
            loadout.ItemPrefab = LoadoutItem<LoadoutItem>("Item", prefabs);
            var remove = LoadoutItem<LoadoutItemRemove>("RemoveItem", prefabs);
            remove.Icon = Ui<Image>("Icon", remove).transform;
            remove.RemoveSound = Art<AudioClip>("Audio/loadout_remove");
            loadout.RemoveItemPrefab = remove;
            var cinematic = loadout.SpellCinematicModePrefab = LoadoutItem<LoadoutItemCinematicMode>("CinematicItem", prefabs);
            cinematic.Icon = Ui<Image>("Icon", cinematic);
            cinematic.OnSprite = Art<Sprite>("UI/cinematic_on");
            cinematic.OffSprite = Art<Sprite>("UI/cinematic_off");
            cinematic.PressSound = Art<AudioClip>("Audio/loadout_press");
            loadout.gameObject.SetActive(false);

            // Four boxes, placed 150 units apart at x = 0, 150, 300 and 450.
            var versus = Selection<CharacterSelection>("CharacterSelection", canvas, 4);
            versus.BotEnterButton = MenuButton("BotEnter", versus);
            versus.BotExitButton = MenuButton("BotExit", versus);
            versus.ResetAllButton = MenuButton("ResetAll", versus);
            versus.NextPanel = mode;

            var settings = Ui<SettingsPanel>("SettingsPanel", canvas);
            settings.SettingsContainer = (RectTransform)Ui<VerticalLayoutGroup>("Controls", settings).transform;
            settings.ControlPrefab = Choice("Control", prefabs);
            // The settings template gets a Selectable added after it is built, because Choice does
            // not add one.
            settings.ControlPrefab.gameObject.AddComponent<Selectable>();

            var chapterOne = Campaign("CampaignChapterOne", canvas, CampaignType.ChapterOne, prefabs);
            var chapterTwo = Campaign("CampaignChapterTwo", canvas, CampaignType.ChapterTwo, prefabs);
            // Trials uses two boxes and lets one confirmed player go on.
            var trials = Selection<TrialsCharacterSelection>("TrialsCharacterSelection", canvas, 2);
            trials.MinimumConfirmedPlayers = 1;
            trials.LeaderboardButton = MenuButton("Leaderboard", trials);
            trials.HighestScoreObject = Node("HighestScore", trials);
            trials.HighestScorePoints = Ui<Text>("Points", trials.HighestScoreObject);
            trials.HighestScoreTrialNumber = Ui<Text>("TrialNumber", trials.HighestScoreObject);
            var campaign = Ui<Panel>("CampaignPanel", canvas);
            // Carousel children 0, 1 and 2 open chapter one, chapter two and trials, in that
            // order.
            Choices(campaign, Carousel("Chapters", campaign, "chapter one", "chapter two", "trials"), chapterOne, chapterTwo, trials);

            var menu = Ui<MainMenuPanel>("MainMenuPanel", canvas);
            menu.VersusPanel = versus;
            // One object serves as both SinglePlayerPanel and CampaignPanel.
            menu.SinglePlayerPanel = menu.CampaignPanel = campaign;
            menu.CampaignChapterOnePanel = chapterOne;
            menu.CampaignChapterTwoPanel = chapterTwo;
            menu.MenuContainer = Node("MenuContainer", menu, typeof(RectTransform));
            var items = menu.MainMenuCarousel = Carousel("Carousel", menu.MenuContainer, "tutorial", "versus", "settings", "campaign", "quit");
            menu.TutorialButton = items.Container.GetChild(0).GetComponent<MenuButton>();
            menu.QuitButton = items.Container.GetChild(4).GetComponent<MenuButton>();
            // Carousel sets StartingItem to the first button, "tutorial"; this points it at index
            // 1, "versus", instead.
            items.StartingItem = items.Container.GetChild(1).GetComponent<MenuButton>();
            // The null at index 0 leaves "tutorial" to its own listener below. Choices covers
            // indices 0 to 3 only, so "quit" at index 4 gets nothing from it and is wired
            // separately too.
            Choices(menu, items, null, versus, settings, campaign);
            menu.TutorialButton.OnSelect.AddListener(menu.Tutorial);
            menu.QuitButton.OnSelect.AddListener(menu.Quit);
            var instructions = menu.NavigationInstructions = Ui<NavigationInstructions>("NavigationInstructions", canvas, typeof(CanvasGroup));
            instructions.ZButton = MenuButton("ZButton", instructions);

            // The main menu and the navigation instructions are not in this list, so they stay on.
            // The loadout panel went off earlier.
            foreach (Panel panel in new Panel[] { stages, team, mode, versus, settings, chapterOne, chapterTwo, trials, campaign })
                panel.gameObject.SetActive(false);
            root.SetActive(true);
        }

        /// <summary>A scene's camera: the main one, following, pixel-scaled, with its vignette, bloom and overlay camera.</summary>
        private static Camera CameraRig(Scene scene)
        {
            // Every camera component is added when the node is created, so the GetComponent calls
            // below find them.
            GameObject go = Node("Main Camera", scene, typeof(Camera), typeof(CameraFollow), typeof(CameraController), typeof(ScalePixelCamera), typeof(CustomVignette), typeof(Bloom));
            go.tag = "MainCamera";
            // Pulled back 10 units on z, so the camera sits in front of sprites at z = 0.
            go.transform.position = new Vector3(0f, 0f, -10f);
            var follow = go.GetComponent<CameraFollow>();
            follow.FlashSprite = Node<SpriteRenderer>("Flash", go);
            follow.FlashSprite.gameObject.SetActive(false);
            // The overlay camera is a child of the main camera, given to the CameraController and
            // also listed for ScalePixelCamera.
            var overlay = go.GetComponent<CameraController>()._overlayCamera = Node<Camera>("OverlayCamera", go);
            go.GetComponent<ScalePixelCamera>().AdditionalCameras = new[] { overlay };
            // Assigns Scene.Camera and returns the same Camera in one step.
            return scene.Camera = go.GetComponent<Camera>();
        }

        /// <summary>The carousel's buttons, in order, go on to the panels (a null one: the button is wired elsewhere).</summary>
        private static void Choices(Panel panel, RectTransformCarousel carousel, params Panel[] next)
        {
            // Button i is matched with next[i], so the carousel needs at least next.Length
            // children or GetChild fails; extra children get no listener.
            for (int i = 0; i < next.Length; i++)
                if (next[i] != null)
                {
                    // In a C# for loop, every iteration shares the one variable i. A lambda that
                    // read next[i] directly would see i == next.Length once the loop ends, so the
                    // target is copied into a fresh local each time.
                    Panel target = next[i];
                    UnityEvent onSelect = carousel.Container.GetChild(i).GetComponent<MenuButton>().OnSelect;
                    // Listeners run in the order they were added, so SetNextPanel sets the target
                    // before Next moves to it.
                    onSelect.AddListener(() => panel.SetNextPanel(target));
                    onSelect.AddListener(panel.Next);
                }
        }

        /// <summary>A carousel of menu buttons, one per text, starting at the first, that the EventSystem can select.</summary>
        private static RectTransformCarousel Carousel(string name, object parent, params string[] texts)
        {
            // The carousel itself gets a Selectable and a CanvasGroup.
            var carousel = Ui<RectTransformCarousel>(name, parent, typeof(Selectable), typeof(CanvasGroup));
            carousel.Container = Ui<RectTransform>("Container", carousel);
            carousel.ArrowLeft = Arrow("ArrowLeft", carousel);
            carousel.ArrowRight = Arrow("ArrowRight", carousel);
            // Each text becomes one button, in order, so child indices match text positions.
            // Callers rely on this, for example "quit" at index 4 on the main menu.
            foreach (string text in texts)
                MenuButton(text, carousel.Container).ButtonText.text = text;
            // Passing true also searches inactive children. With no texts, as for the ruleset
            // carousel, there is no button, and StartingItem is null.
            carousel.StartingItem = carousel.Container.GetComponentInChildren<MenuButton>(true);
            return carousel;
        }

        /// <summary>A carousel of values (SimpleCarousel) with its arrows and teleport effect.</summary>
        private static SimpleCarousel Choice(string name, object parent)
        {
            var choice = Ui<SimpleCarousel>(name, parent);
            choice.Label = Ui<Text>("Label", choice);
            choice.TextValue = Ui<Text>("Value", choice);
            choice.LeftArrow = Arrow("ArrowLeft", choice);
            choice.RightArrow = Arrow("ArrowRight", choice);
            // The teleport effect's TransformScaler is added to the effect's own object, next to
            // the CarouselTeleportEffect.
            var teleport = choice.TeleportEffect = Ui<CarouselTeleportEffect>("Teleport", choice);
            teleport.Particles = Node<ParticleSystem>("Particles", teleport);
            teleport.Scaler = teleport.gameObject.AddComponent<TransformScaler>();
            return choice;
        }

        /// <summary>A character selection panel with its ready button and boxes, side by side.</summary>
        private static T Selection<T>(string name, Component parent, int boxes) where T : CharacterSelection
        {
            var panel = Ui<T>(name, parent);
            panel.ReadyButton = MenuButton("Ready", panel);
            // The ready device button is a child of the ready button, and it is the only entry in
            // UIDeviceButtons.
            panel.ReadyDeviceButton = DeviceButton("ReadyDevice", panel.ReadyButton);
            panel.UIDeviceButtons = new[] { panel.ReadyDeviceButton };
            // Boxes are laid out left to right, 150 units apart. A count of 0 makes none; Campaign
            // uses that and adds its own box.
            for (int i = 0; i < boxes; i++)
                SelectionBox("Box" + (i + 1), panel).transform.localPosition = new Vector3(150f * i, 0f);
            return panel;
        }

        /// <summary>A character selection box: the device's accept button, arrows, portrait, bot module and (where skins are
        /// chosen) the spot where the chosen character shows its skin.</summary>
        private static CharacterSelectionBox SelectionBox(string name, Component parent, bool skins = true)
        {
            var box = Ui<CharacterSelectionBox>(name, parent, typeof(AudioSource));
            box.AcceptButton = DeviceButton("Accept", box);
            box.ReadyGraphic = Node("Ready", box);
            box.PlayerNumberText = Ui<Text>("PlayerNumber", box);
            box.SelectionStateText = Ui<Text>("State", box);
            box.ArrowLeft = Arrow("ArrowLeft", box);
            box.ArrowRight = Arrow("ArrowRight", box);
            box.Portrait = Ui<Image>("Portrait", box);
            box.Name = Ui<Text>("Name", box);
            box.Description = Ui<Text>("Description", box);
            box.DescriptionBackground = Ui<Image>("DescriptionBackground", box);
            box.ColorAffectedGraphics = new Graphic[] { Ui<Image>("Frame", box) };
            box.ConfirmParticles = new[] { Node<ParticleSystem>("ConfirmParticles", box) };
            box.AIGraphic = Node("AI", box);
            box.BotPortrait = Art<Sprite>("UI/bot_portrait");
            box.KeyboardAcceptSprite = Art<Sprite>("UI/keyboard_accept");
            box.PreviousNextSound = Art<AudioClip>("Audio/character_next");
            box.ConfirmSound = Art<AudioClip>("Audio/character_confirm");
            box.UnconfirmSound = Art<AudioClip>("Audio/character_unconfirm");
            box.CharacterTakenSound = Art<AudioClip>("Audio/character_taken");
            // Campaign boxes pass false, which leaves SkinSelectionCharacter unassigned.
            if (skins)
            {
                box.SkinSelectionCharacter = Node<SkinSelectionCharacter>("Skin", box);
                box.SkinSelectionCharacter.CharacterPosition = Node("CharacterPosition", box).transform;
            }
            var bot = box.BotSelectionModule = Ui<BotSelectionModule>("Bot", box, typeof(Selectable), typeof(CanvasGroup));
            // The bot module keeps a reference back to the box that owns it.
            bot.CharacterBox = box;
            bot.PlayerNumberLabel = Ui<Text>("PlayerNumber", bot);
            bot.SelectionOutline = Ui<Image>("Outline", bot);
            bot.ControlsCanvasGroup = Ui<CanvasGroup>("Controls", bot);
            bot.PlayerTypeCarousel = Choice("PlayerType", bot.ControlsCanvasGroup);
            bot.PlayerTypeCarousel.UseVerticalActions = true; // up and down set the player type, left and right go to the next box
            return box;
        }

        /// <summary>A campaign chapter's selection: one box of its characters, their thumbs, the difficulty and the session dialog.</summary>
        private static CampaignCharacterSelection Campaign(string name, Component parent, CampaignType type, GameObject prefabs)
        {
            var panel = Selection<CampaignCharacterSelection>(name, parent, 0);
            // The single box stays at the panel's origin, because Selection placed none and this
            // one is not moved.
            var box = SelectionBox("Box", panel, false);
            box.CampaignCharactersOnly = true;
            box.CampaignType = type;
            var thumbs = Ui<CharacterThumbController>("Thumbs", panel);
            panel.Thumbs = thumbs.gameObject;
            // The thumbs and the box share the same CampaignType, so they list the same chapter.
            thumbs.Box = box;
            thumbs.CampaignType = type;
            thumbs.Arrow = Ui<Image>("Arrow", thumbs);
            thumbs.ArrowTransform = thumbs.Arrow.transform;
            var thumb = thumbs.ThumbPrefab = Ui<CharacterThumb>("Thumb", prefabs);
            thumb.ThumbImage = Ui<Image>("Image", thumb);
            thumb.LockedSprite = Art<Sprite>("UI/thumb_locked");
            thumb.InteractionScale = new Vector3(1.2f, 1.2f, 1f);
            thumb.ScaleDuration = 0.2f;
            panel.DifficultyCarousel = Carousel("Difficulty", panel, "normal", "legendary");
            for (int i = 0; i < 2; i++)
            {
                // The index is copied to a local for the same reason as in Choices: child 0
                // ("normal") calls SetDifficulty(0) and child 1 ("legendary") calls
                // SetDifficulty(1).
                int difficulty = i;
                panel.DifficultyCarousel.Container.GetChild(i).GetComponent<MenuButton>().OnSelect.AddListener(() => panel.SetDifficulty(difficulty));
            }
            var dialog = panel.SessionDialog = MenuDialog("SessionDialog", panel);
            panel.ContinueSessionButton = DialogOption(dialog, "continue", panel.StartGame);
            // The listener resets the session before starting, so "new game" starts clean;
            // "continue" calls StartGame only.
            DialogOption(dialog, "new game", () => { panel.ResetSession(); panel.StartGame(); });
            panel.NormalBadge = Node("NormalBadge", panel);
            panel.LegendaryBadge = Node("LegendaryBadge", panel);
            return panel;
        }

        /// <summary>
        /// Adds one labelled button to the dialog's options group, with a MenuButtonUIHelper and
        /// the given action as its OnSelect listener.
        /// </summary>
        private static MenuButton DialogOption(Dialog dialog, string text, UnityAction action)
        {
            MenuButton option = MenuButton(text, dialog.OptionsGroup);
            option.ButtonText.text = text;
            option.gameObject.AddComponent<MenuButtonUIHelper>();
            option.OnSelect.AddListener(action);
            return option;
        }

        /// <summary>
        /// Shared base for the three loadout templates: each is built under the prefabs node with a
        /// selected image and enter and failure sounds, and callers add their own extra parts.
        /// </summary>
        private static T LoadoutItem<T>(string name, GameObject prefabs) where T : LoadoutItem
        {
            var item = Ui<T>(name, prefabs);
            item.SelectedImage = Ui<Image>("Selected", item);
            item.EnterSound = Art<AudioClip>("Audio/loadout_enter");
            item.FailureSound = Art<AudioClip>("Audio/loadout_failure");
            return item;
        }
    }
}
