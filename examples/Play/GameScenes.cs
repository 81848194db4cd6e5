// What the game's scenes, prefabs and assets would hold: the bootstrap, the frontend, the loading screen and the two levels.
using System;
using System.Collections.Generic;
using EchoPlatformer;
using FMODUnity;
using Game.Frontend;
using Game.GameplayUI;
using Game.LevelSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Register must run before any scene is built: the builders handed to AddScene read Catalog
    /// and the prefab fields that Register fills.
    /// </summary>
    public static class GameScenes
    {
        /// <summary>
        /// Level01 and Level02 are also the sceneId values of the two level definitions made in
        /// Register.
        /// </summary>
        public const string Bootstrap = "SCN_GameBootstrap", Frontend = "SCN_Frontend", Loading = "SCN_Loading", Level01 = "SCN_Level01", Level02 = "SCN_Level02";

        /// <summary>
        /// One catalog instance is shared by the bootstrap's LevelManager and the frontend's
        /// LevelSelectController.
        /// </summary>
        public static LevelCatalog Catalog { get; private set; }
        /// <summary>
        /// Prefab templates are made once per Register and used by every scene built afterwards.
        /// </summary>
        static GameObject playerPrefab, gameplayPanelPrefab;
        static LevelButtonView levelButtonPrefab;

        /// <summary>Makes the assets and prefabs and adds the game's scenes to the build settings.</summary>
        public static void Register()
        {
            LevelDefinition first = Definition("level_01", "First Echo", "Take the key to the exit door.", LevelType.Tutorial, Level01);
            LevelDefinition second = Definition("level_02", "Second Echo", "", LevelType.Challenge, Level02);
            // Set assigns the named serialized field and returns its target, so the catalog is
            // created and filled in one expression.
            Catalog = Set(ScriptableObject.CreateInstance<LevelCatalog>(), "levels", new List<LevelDefinition> { first, second });
            playerPrefab = Host.Prefab("Player", BuildPlayer);
            gameplayPanelPrefab = Host.Prefab("UI_GameplayPanel", BuildGameplayPanel, typeof(RectTransform));
            // Each prefab gets the component types listed after its builder. The level button
            // needs all four present, because BuildLevelButton only looks them up with
            // GetComponent.
            levelButtonPrefab = Host.Prefab("LevelButton", BuildLevelButton, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LevelButtonView)).GetComponent<LevelButtonView>();
            Host.AddScene(Bootstrap, BuildBootstrap);
            Host.AddScene(Frontend, BuildFrontend);
            Host.AddScene(Loading, BuildLoading);
            // Both levels build their own gameplay panel. The second is offset 100 units along x,
            // so its objects stand apart from the first level's in world space.
            Host.AddScene(Level01, () => BuildLevel(first, true, Vector3.zero));
            Host.AddScene(Level02, () => BuildLevel(second, true, new Vector3(100f, 0f, 0f)));
        }

        /// <summary>
        /// Creates a LevelDefinition asset, names it after its id and fills its five serialized
        /// fields by name.
        /// </summary>
        public static LevelDefinition Definition(string id, string name, string description, LevelType type, string scene)
        {
            var definition = ScriptableObject.CreateInstance<LevelDefinition>();
            definition.name = id;
            Set(definition, "levelId", id); Set(definition, "displayName", name); Set(definition, "description", description);
            Set(definition, "levelType", type); Set(definition, "sceneId", scene);
            return definition;
        }

        /// <summary>
        /// Keeps the target's static type through Host.Set, which lets calls chain as in
        /// BuildBootstrap.
        /// </summary>
        static T Set<T>(T target, string field, object value) => Host.Set(target, field, value);

        static void BuildPlayer(GameObject player)
        {
            player.tag = "Player";
            player.transform.localScale = new Vector3(.9f, 1.5f, .9f);
            var capsule = player.AddComponent<CapsuleCollider>();
            // Unity scales colliders with the transform, so this capsule is 1.5 × 1.5 = 2.25 units
            // tall with radius .45 × .9 = .405 in world space.
            capsule.height = 1.5f; capsule.radius = .45f;
            var body = player.AddComponent<Rigidbody>();
            body.useGravity = false; body.mass = 2f; body.constraints = RigidbodyConstraints.FreezeRotation;
            player.AddComponent<MeshRenderer>();
            player.AddComponent<CharacterMotor>();
            player.AddComponent<CrushDetector>();
            player.AddComponent<PlayerController>();
        }

        static void BuildBootstrap()
        {
            // Set returns its target, so the LevelManager gets both its catalog and its player
            // prefab in one chained call.
            var levels = Set(Set(new GameObject("LevelManager").AddComponent<LevelManager>(), "catalog", Catalog), "playerPrefab", playerPrefab);
            // The camera carries a CinemachineCamera, which LevelManager points at each spawned
            // player through followPlayer.
            var camera = new GameObject("Main Camera", typeof(Camera), typeof(AudioListener), typeof(CinemachineCamera)) { tag = "MainCamera" };
            levels.followPlayer = camera.GetComponent<CinemachineCamera>();
            Set(new GameObject("UIManager").AddComponent<UIManager>(), "gameplayPanelPrefab", gameplayPanelPrefab);
            // SoundManager knows only these three ids; PlayAt or PlayAttached with any other
            // SoundId finds no entry and plays nothing.
            Set(new GameObject("SoundManager").AddComponent<SoundManager>(), "sounds", new List<SoundEventEntry>
            {
                Sound(SoundId.Summon, "event:/SFX/Summon"), Sound(SoundId.PlayerJump, "event:/SFX/PlayerJump"), Sound(SoundId.Die, "event:/SFX/Die"),
            });
        }

        static SoundEventEntry Sound(SoundId id, string path) => new SoundEventEntry { key = id, eventReference = new EventReference { Path = path } };

        /// <summary>
        /// The main menu starts active and the level select hidden. PLAY calls
        /// FrontendController.ShowLevelSelect, which goes through UIManager.
        /// </summary>
        static void BuildFrontend()
        {
            Transform canvas = Canvas("FrontendCanvas");
            GameObject menu = Ui("MainMenu", canvas);
            Label(menu.transform, "Title", "ONE MORE ECHO");
            var frontend = canvas.gameObject.AddComponent<FrontendController>();
            Button(menu.transform, "PLAY", frontend.ShowLevelSelect);
            GameObject select = Ui("LevelSelect", canvas);
            // The level select starts hidden; FrontendController.Present activates it and rebuilds
            // its list when asked for that screen.
            select.SetActive(false);
            Label(select.transform, "Title", "SELECT LEVEL");
            var controller = select.AddComponent<LevelSelectController>();
            Set(controller, "catalog", Catalog); Set(controller, "buttonPrefab", levelButtonPrefab);
            Set(controller, "buttonContainer", Ui("Levels", select.transform).transform); Set(controller, "lockSequentially", true);
            Set(frontend, "mainMenuRoot", menu); Set(frontend, "levelSelectRoot", select); Set(frontend, "levelSelect", controller);
        }

        /// <summary>
        /// The Title label is created first, so once a level fills it in, it becomes the name
        /// Driver's click command matches.
        /// </summary>
        static void BuildLevelButton(GameObject button)
        {
            var view = button.GetComponent<LevelButtonView>();
            Set(view, "button", button.GetComponent<Button>());
            Set(view, "titleLabel", Label(button.transform, "Title", ""));
            Set(view, "descriptionLabel", Label(button.transform, "Description", ""));
            Set(view, "statusLabel", Label(button.transform, "Status", ""));
        }

        static void BuildLoading()
        {
            Transform canvas = Canvas("LoadingCanvas");
            var group = canvas.gameObject.AddComponent<CanvasGroup>();
            // At zero alpha Driver treats the canvas as hidden until something raises the group's
            // alpha; LoadingScreen is handed this same group.
            group.alpha = 0f;
            Label(canvas, "Message", "LOADING...");
            Set(canvas.gameObject.AddComponent<LoadingScreen>(), "canvasGroup", group);
        }

        /// <summary>A level scene at its place in the world: its DefaultLevel and spawn point, the gameplay (echoes, ground, coin, key, pickup, exit door) and its UI.</summary>
        public static void BuildLevel(LevelDefinition definition, bool ownPanel, Vector3 origin)
        {
            // The spawn point is a child of the level, so SpawnPlayer uses it instead of falling
            // back to the level's own transform.
            var level = new GameObject("Level").AddComponent<DefaultLevel>();
            var spawn = new GameObject("PlayerSpawn");
            spawn.transform.SetParent(level.transform);
            // Positions are offsets from origin: level 02, at x 100, puts the spawn at (94, 1.2,
            // 0).
            spawn.transform.position = origin + new Vector3(-6f, 1.2f, 0f);
            var root = new GameObject("GameplayRoot");
            Set(level, "definition", definition); Set(level, "gameplayRoot", root); Set(level, "playerSpawnPoint", spawn.transform);
            // buildWorldOnAwake is switched off; the ground, items and door below are made by hand
            // under this root.
            Set(root.AddComponent<EchoManager>(), "buildWorldOnAwake", false);
            // A unit cube scaled to (30, 1, 5) at y -.5 has its top at y 0 and spans x -10 to 20
            // around origin.
            Shape("Ground", root, origin, PrimitiveType.Cube, new Vector3(5f, -.5f, 0f), new Vector3(30f, 1f, 5f), false);
            // The coin and key are triggers so that InventoryItem's OnTriggerEnter runs when an
            // actor touches them.
            Shape("Coin", root, origin, PrimitiveType.Sphere, new Vector3(-3f, .6f, 0f), Vector3.one * .5f, true).AddComponent<CoinItem>();
            Shape("Key", root, origin, PrimitiveType.Cube, new Vector3(0f, .6f, 0f), Vector3.one * .4f, true).AddComponent<KeyItem>();
            Shape("Echo Limit Upgrade", root, origin, PrimitiveType.Sphere, new Vector3(3f, 1.2f, 0f), Vector3.one * .65f, true).AddComponent<EchoLimitPickup>();
            GameObject door = Shape("Exit Door", root, origin, PrimitiveType.Cube, new Vector3(8f, 2f, 0f), new Vector3(.7f, 4f, 4.7f), false);
            // A kinematic rigidbody is not moved by physics forces.
            door.AddComponent<Rigidbody>().isKinematic = true;
            // The door keeps its solid primitive collider and gains this trigger. The size is
            // local, so with the door's scale (.7, 4, 4.7) it spans about 2.8 × 3.6 × 4.7 world
            // units around the door's centre.
            var doorway = door.AddComponent<BoxCollider>();
            doorway.isTrigger = true; doorway.size = new Vector3(4f, .9f, 1f);
            Set(Set(door.AddComponent<Door>(), "unlockWithKeys", true), "requiredKeys", new List<KeyRequirement> { new KeyRequirement() });
            // A pause canvas is built for every level; the gameplay panel only when ownPanel is
            // true.
            if (ownPanel) BuildGameplayPanel(Ui("UI_GameplayPanel", Canvas("GameplayCanvas")));
            BuildPausePanel(Canvas("PauseCanvas"));
        }

        /// <summary>
        /// The position is set after parenting, so it is the world point origin + position. The
        /// scale is local, and the primitive's own collider takes the trigger flag.
        /// </summary>
        static GameObject Shape(string name, GameObject parent, Vector3 origin, PrimitiveType type, Vector3 position, Vector3 scale, bool trigger)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.SetParent(parent.transform);
            go.transform.position = origin + position;
            go.transform.localScale = scale;
            go.GetComponent<Collider>().isTrigger = trigger;
            return go;
        }

        /// <summary>
        /// Each section is a child of root with its view component. The view's fields point at the
        /// texts and objects made for it, and the section is then stored on the GameplayPanel under
        /// its own name. SelectedObjectPanel, NotificationPanel and CloneRecordingPanel start
        /// inactive.
        /// </summary>
        static void BuildGameplayPanel(GameObject root)
        {
            var panel = root.AddComponent<GameplayPanel>();
            Set(root.AddComponent<GameplayPanelPresenter>(), "view", panel);
            // Both skill buttons share this one style asset.
            var style = ScriptableObject.CreateInstance<UIButtonStyle>();

            var skills = Ui("SkillPanel", root.transform).AddComponent<SkillPanelView>();
            Set(skills, "AnchorSkill", SkillButton(skills.transform, "AnchorSkill", style));
            Set(skills, "LoopSkill", SkillButton(skills.transform, "LoopSkill", style));
            Set(skills, "flowText", Label(skills.transform, "Flow", ""));
            Set(panel, "SkillPanel", skills);

            var capacityPanel = Ui("CloneCapacityPanel", root.transform).AddComponent<CloneCapacityPanelView>();
            var capacity = Ui("Capacity", capacityPanel.transform).AddComponent<CapacitySlotGroupView>();
            Label(capacity.transform, "Caption", "ECHOES");
            Set(capacity, "currentValue", Label(capacity.transform, "Current", "0"));
            Label(capacity.transform, "Of", "/");
            Set(capacity, "maximumValue", Label(capacity.transform, "Maximum", "0"));
            // The warning starts hidden, and the view is handed the object itself to toggle.
            GameObject full = Ui("FullWarning", capacity.transform);
            Label(full.transform, "Text", "ECHO LIMIT REACHED");
            full.SetActive(false);
            Set(capacity, "fullWarning", full);
            Set(capacity, "slotContainer", Ui("Slots", capacity.transform).transform);
            // The slot prefab is made inside the panel builder, so every call makes a new Slot
            // prefab whose view's fill is that slot's own Image.
            Set(capacity, "slotPrefab", Host.Prefab("Slot", slot => Set(slot.AddComponent<CapacitySlotView>(), "fill", slot.AddComponent<Image>()), typeof(RectTransform)).GetComponent<CapacitySlotView>());
            Set(capacityPanel, "capacity", capacity);
            Set(panel, "CloneCapacityPanel", capacityPanel);

            var resources = Ui("PlayerResourcePanel", root.transform).AddComponent<PlayerResourceView>();
            Set(resources, "coinResource", Resource(resources.transform, "COINS"));
            Set(resources, "keyResource", Resource(resources.transform, "KEYS"));
            Set(panel, "PlayerResourcePanel", resources);

            var selected = Ui("SelectedObjectPanel", root.transform).AddComponent<SelectedObjectView>();
            // Each of the four text fields gets a label named after the field itself.
            foreach (string field in new[] { "objectName", "objectType", "objectState", "description" }) Set(selected, field, Label(selected.transform, field, ""));
            var prompt = Ui("ActionPrompt", selected.transform).AddComponent<InputPromptView>();
            Set(prompt, "bindingText", Label(prompt.transform, "Binding", "")); Set(prompt, "actionText", Label(prompt.transform, "Action", ""));
            Set(selected, "actionPrompt", prompt);
            selected.gameObject.SetActive(false);
            Set(panel, "SelectedObjectPanel", selected);

            var notification = Ui("NotificationPanel", root.transform).AddComponent<NotificationView>();
            Set(notification, "messageText", Label(notification.transform, "Message", ""));
            notification.gameObject.SetActive(false);
            Set(panel, "NotificationPanel", notification);

            var recording = Ui("CloneRecordingPanel", root.transform).AddComponent<CloneRecordingView>();
            recording.gameObject.SetActive(false);
            Set(panel, "CloneRecordingPanel", recording);
        }

        /// <summary>
        /// Text children Key, Title and Subtitle back the view's binding, action and subtitle
        /// fields, which SkillButtonView.Refresh writes from its data. Progress is an Image child,
        /// and Unavailable is the overlay holding an UNAVAILABLE text.
        /// </summary>
        static SkillButtonView SkillButton(Transform parent, string name, UIButtonStyle style)
        {
            var view = Ui(name, parent, typeof(Image)).AddComponent<SkillButtonView>();
            Set(view, "background", view.GetComponent<Image>()); Set(view, "style", style);
            Set(view, "bindingText", Label(view.transform, "Key", ""));
            Set(view, "actionText", Label(view.transform, "Title", ""));
            Set(view, "subtitleText", Label(view.transform, "Subtitle", ""));
            Set(view, "progressFill", Ui("Progress", view.transform, typeof(Image)).GetComponent<Image>());
            GameObject unavailable = Ui("Unavailable", view.transform);
            Label(unavailable.transform, "Text", "UNAVAILABLE");
            Set(view, "disabledOverlay", unavailable);
            return view;
        }

        static IconValueView Resource(Transform parent, string caption)
        {
            var view = Ui(caption, parent).AddComponent<IconValueView>();
            Label(view.transform, "Caption", caption);
            Set(view, "valueText", Label(view.transform, "Value", "0"));
            Set(view, "changeText", Label(view.transform, "Change", ""));
            return view;
        }

        /// <summary>
        /// PAUSE sits directly on the canvas, while RESUME, MAIN MENU and RETRY sit inside
        /// PausePanel. None gets a listener here, so what they do rests with UIPausePanel.
        /// </summary>
        static void BuildPausePanel(Transform canvas)
        {
            var pause = canvas.gameObject.AddComponent<UIPausePanel>();
            Set(pause, "openPauseButton", Button(canvas, "PAUSE"));
            GameObject panel = Ui("PausePanel", canvas);
            Label(panel.transform, "Title", "PAUSED");
            Set(pause, "pausePanel", panel);
            Set(pause, "resumeButton", Button(panel.transform, "RESUME"));
            Set(pause, "mainMenuButton", Button(panel.transform, "MAIN MENU"));
            Set(pause, "retryButton", Button(panel.transform, "RETRY"));
        }

        /// <summary>
        /// A parentless root holding the canvas components; the host's GameObject turns the listed
        /// RectTransform into the object's transform.
        /// </summary>
        static Transform Canvas(string name) =>
            new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)).transform;

        /// <summary>
        /// RectTransform is put first for every call, so the GameObject constructor makes it the
        /// transform instead of adding a component. SetParent with worldPositionStays false keeps
        /// the local values, so the child sits at its parent's origin.
        /// </summary>
        static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var all = new Type[components.Length + 1];
            all[0] = typeof(RectTransform);
            components.CopyTo(all, 1);
            var go = new GameObject(name, all);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Returns the Text so callers can hand it straight to a view field.
        /// </summary>
        static Text Label(Transform parent, string name, string value)
        {
            var text = Ui(name, parent, typeof(Text)).GetComponent<Text>();
            text.text = value;
            return text;
        }

        /// <summary>
        /// The object is named after the label and also holds a Label text with it, so Driver
        /// matches this button by either. A listener is added only when one is given.
        /// </summary>
        static Button Button(Transform parent, string label, UnityAction onClick = null)
        {
            var button = Ui(label, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            Label(button.transform, "Label", label);
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }
    }
}
