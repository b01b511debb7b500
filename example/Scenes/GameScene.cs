// The host's part: the "Game" scene: the objects that the scene holds (camera, boards, the managers and the UI
// screens), their serialized references and data, activated once wired so that Awake reads set fields.
using System.Collections.Generic;
using Solbevio.Example.Host;
using UnityEngine;

namespace Solbevio.Example.Scenes
{
    public static class GameScene
    {
        public const string NAME = "Game";

        private static readonly string[] MANAGERS =
        {
            // The save handler (kept from the menu), the event system, camera, audio and input come from the menu's
            // builders; the others first: the later ones find them in their Awake.
            "ManagersNotifier", "InstantiatorManager", "GameDataManager", "GameTime", "DayNightCycle",
            "QueueManager", "LocalizationManager", "ItemConfigsLocalizationManager", "InputSpriteMatcher",
            "CardRarityManager", "AbilityCooldownManager", "SootDestructionCooldownManager", "StatusEffectCooldownManager",
            "CardCreator", "CardsInBoardManager", "CardTaskManager", "DraggableManager", "TeamManager", "InfoCardsManager",
            "RouteMechanicsManager", "SootManager", "CameraBehaviour", "CameraMoveEnabler", "ExplorationManager",
            "ExplorationMapManager", "MissionManager", "EventsManager", "BadgesManager", "AchievementsManager",
            "TutorialManager", "GameManager", "BoardManager", "DebugManager",
        };

        private static readonly string[] UI_MANAGERS =
        {
            "UIManager", "UIScreenFade", "ScreenText", "GameUINavigationManager", "DayNightVisualManager",
            "PackStoreNavigationBehavior",
        };

        private static readonly Dictionary<string, Component> s_parts = new Dictionary<string, Component>();

        public static Component Part(string p_type) => s_parts.TryGetValue(p_type, out Component l_c) ? l_c : null;

        public static void Build()
        {
            if (Assets.Loaded.Count == 0)
            {
                Assets.LoadAll(Assets.DataDir);
            }
            Prefabs.Build();
            s_parts.Clear();

            MenuScene.BuildPersistent();
            MenuScene.BuildBasics(NAME);
            Camera l_cam = Camera.main;

            GameObject l_root = SceneWiring.NewObject("Game");

            GameObject l_boards = SceneWiring.Child("Boards", l_root.transform, false);
            Component l_hub = Board(l_boards, "HubBoard", new Vector3(0f, 0f, 0f));
            Component l_routeA = Board(l_boards, "RouteBoardA", new Vector3(100f, 0f, 0f));
            Component l_routeB = Board(l_boards, "RouteBoardB", new Vector3(200f, 0f, 0f));

            GameObject l_walls = SceneWiring.Child("GameStartWalls", l_root.transform, false);
            GameObject l_initializerGo = SceneWiring.Child("GameInitializer", l_root.transform, false);
            Component l_initializer = SceneWiring.Add(l_initializerGo, "GameInitializer");

            // The screens' canvas is drawn by the camera, over the hub's view: a canvas pixel is a world unit over the
            // screen's height in pixels (the game reads world positions of its pages, e.g. where a store spawns a pack).
            GameObject l_canvas = SceneWiring.Child("Canvas", l_root.transform, true);
            l_canvas.AddComponent<Canvas>().worldCamera = l_cam;
            l_canvas.transform.localScale = Vector3.one * (2f * l_cam.orthographicSize / Screen.height);
            GameObject l_worldCanvas = SceneWiring.Child("WorldCanvas", l_root.transform, true);
            l_worldCanvas.AddComponent<Canvas>();
            foreach (string l_type in UI_MANAGERS)
            {
                Manager(l_canvas.transform, l_type, true);
            }
            // The yes/no prompt, over the screens, with its answer buttons wired as in the menu.
            s_parts["Prompt"] = MenuScene.BuildPrompt(l_canvas.transform);

            GameObject l_managers = SceneWiring.Child("Managers", l_root.transform, false);
            foreach (string l_type in MANAGERS)
            {
                Manager(l_managers.transform, l_type, false);
            }
            SceneWiring.Add(SceneWiring.Child("TrainerBattleAnimator", l_root.transform, false), "TrainerBattleAnimator");

            // References between the scene's own objects.
            Component l_board = Part("BoardManager");
            SceneWiring.Set(l_board, "m_gameInitializer", l_initializer);
            SceneWiring.Set(l_board, "m_hubBoard", l_hub);
            SceneWiring.Set(l_board, "m_routeBoardA", l_routeA);
            SceneWiring.Set(l_board, "m_routeBoardB", l_routeB);
            SceneWiring.Set(Part("TutorialManager"), "m_gameInitializer", l_initializer);
            SceneWiring.Set(Part("CameraBehaviour"), "m_mainCamera", l_cam);
            SceneWiring.Set(l_initializer, "m_gameStartWalls", l_walls);
            SceneWiring.Set(Part("UIManager"), "m_mainCanvasRectTransform", l_canvas.transform);
            SceneWiring.Set(Part("UIManager"), "m_worldCanvasRectTransform", l_worldCanvas.transform);

            SetPrefabs();
            SetDesign(l_initializer);
            InfoCards();
            GameData.SetScene(l_initializer);
            DebugPanel.Build(l_canvas.transform);
            GameProgress.Set();

            SceneWiring.AutoWire(l_root);
            // The inspect view's hints sit deeper than AutoWire goes: their buff rows get their parts here.
            foreach (Solbevio.UI.HoverHintSolbevioBuff l_buff in l_root.GetComponentsInChildren<Solbevio.UI.HoverHintSolbevioBuff>(true))
            {
                SceneWiring.AutoWire(l_buff.gameObject);
            }
            AbilityCooldownRows(l_root);
            GameData.FillSettings(l_root);
            GameData.SetScreens(l_root);
            OneOfEachScreen(l_root);
            // A card slot's scroller is the one of the list that holds it, which the list's screen gives it (SetScroller).
            foreach (Solbevio.UI.CardSlot l_slot in l_root.GetComponentsInChildren<Solbevio.UI.CardSlot>(true))
            {
                Component l_scroller = SceneWiring.Get<Component>(l_slot, "m_scroller");
                if (l_scroller != null && l_scroller.transform.parent == l_slot.transform)
                {
                    Object.DestroyImmediate(l_scroller.gameObject);
                    SceneWiring.Set(l_slot, "m_scroller", null);
                }
            }
            // A scene's sequence is a list, empty when it has no steps.
            foreach (ExecuteInOrderAnim l_anim in l_root.GetComponentsInChildren<ExecuteInOrderAnim>(true))
            {
                if (SceneWiring.Get(l_anim, "m_executeArray") == null)
                {
                    GameData.Sequence(l_anim, null);
                }
            }
            GameData.PauseMenu();
            GameData.HighlightRects();
            KnockedOutTexts();
            MenuScene.ButtonColumn(SceneWiring.Get<Component>(GameScene.Part("UIManager"), "m_pauseUI").transform);
            GameData.ShownBySequence(l_root);
            FadeParts();
            Walls(l_hub);
            Walls(l_routeA);
            Walls(l_routeB);
            ExplorationMap(l_root);
            SceneSettings.Game(l_root);
            GameData.Materials(l_root);

            l_root.SetActive(true);
        }

        /// <summary>
        /// A creature hint's rows for its abilities in cooldown, one per active-ability slot, hidden until shown.
        /// </summary>
        private static void AbilityCooldownRows(GameObject p_root)
        {
            foreach (Solbevio.UI.HoverHintSolbevio l_hint in p_root.GetComponentsInChildren<Solbevio.UI.HoverHintSolbevio>(true))
            {
                List<Solbevio.UI.HoverHintSolbevioAbility> l_rows = new List<Solbevio.UI.HoverHintSolbevioAbility>();
                for (int i = 0; i < 2; i++)
                {
                    GameObject l_row = SceneWiring.Child("AbilityCooldown" + i, l_hint.transform, true);
                    l_rows.Add(l_row.AddComponent<Solbevio.UI.HoverHintSolbevioAbility>());
                    SceneWiring.AutoWire(l_row);
                    l_row.SetActive(false);
                }
                SceneWiring.Set(l_hint, "m_abilitiesInfo", l_rows);
            }
        }

        /// <summary>
        /// The knock-out screen's two texts, as the scene's texts hold them (with a Localize of their terms).
        /// </summary>
        private static void KnockedOutTexts()
        {
            Component l_knockedOut = SceneWiring.Get<Component>(Part("UIManager"), "m_knockedOutUI");
            SceneSettings.Label(SceneWiring.Get<TMPro.TextMeshProUGUI>(l_knockedOut, "m_allSolbeviosWereDefeatedText"), "KnockedOut/AllDefeated");
            SceneSettings.Label(SceneWiring.Get<TMPro.TextMeshProUGUI>(l_knockedOut, "m_clickToContinueText"), "KnockedOut/ClickToContinue");
        }

        /// <summary>
        /// The scene holds each of UIManager's screens once: a reference that AutoWire met elsewhere first and made a
        /// second one for points at UIManager's, and the copy goes. The menu's screen is not in this scene.
        /// </summary>
        private static void OneOfEachScreen(GameObject p_root)
        {
            Component l_ui = Part("UIManager");
            Dictionary<System.Type, Component> l_screens = new Dictionary<System.Type, Component>();
            foreach (System.Reflection.FieldInfo l_field in l_ui.GetType().GetFields(DECLARED))
            {
                if (l_field.GetValue(l_ui) is Component l_screen && l_screen != null && !(l_screen is Transform) && l_screen.GetType().Namespace == "Solbevio.UI")
                {
                    l_screens[l_screen.GetType()] = l_screen;
                }
            }
            List<GameObject> l_copies = new List<GameObject>();
            foreach (Component l_component in p_root.GetComponentsInChildren<Component>(true))
            {
                for (System.Type l_t = l_component.GetType(); l_t != null && l_t.Assembly != typeof(Component).Assembly; l_t = l_t.BaseType)
                {
                    foreach (System.Reflection.FieldInfo l_field in l_t.GetFields(DECLARED))
                    {
                        if (!(l_field.GetValue(l_component) is Component l_value) || l_value == null)
                        {
                            continue;
                        }
                        if (l_value.GetType().Name == "MenuUI")
                        {
                            l_field.SetValue(l_component, null);
                            l_copies.Add(l_value.gameObject);
                        }
                        // A screen's static hint (the inspect view's, the capture's) is a panel of its own beside it.
                        else if (l_screens.TryGetValue(l_value.GetType(), out Component l_one) && l_one != l_value && l_component != l_ui && l_field.Name != "m_staticHint")
                        {
                            l_field.SetValue(l_component, l_one);
                            l_copies.Add(l_value.gameObject);
                        }
                    }
                }
            }
            foreach (GameObject l_copy in l_copies)
            {
                if (l_copy != null)
                {
                    Object.DestroyImmediate(l_copy);
                }
            }
        }

        private const System.Reflection.BindingFlags DECLARED = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;

        // The fade's text, loading image and autosave text are parts of the fade image, so they go with it.
        private static void FadeParts()
        {
            Component l_fade = Part("UIScreenFade");
            Component l_image = SceneWiring.Get<Component>(l_fade, "m_fadeImage");
            if (l_image == null)
            {
                return;
            }
            foreach (string l_field in new[] { "m_text", "m_loadingImage", "m_autoSaveText" })
            {
                object l_part = SceneWiring.Get(l_fade, l_field);
                Transform l_t = l_part is GameObject l_go ? l_go.transform : (l_part as Component)?.transform;
                l_t?.SetParent(l_image.transform, false);
            }
        }

        /// <summary>
        /// The first live component of that type under the root (the screens that AutoWire made).
        /// </summary>
        public static Component Find(GameObject p_root, string p_type)
        {
            System.Type l_type = Assets.FindType(p_type);
            foreach (Component l_c in p_root.GetComponentsInChildren<Component>(true))
            {
                if (l_type != null && l_type.IsInstanceOfType(l_c))
                {
                    return l_c;
                }
            }
            return null;
        }

        private static Component Manager(Transform p_parent, string p_type, bool p_ui)
        {
            GameObject l_go = SceneWiring.Child(p_type, p_parent, p_ui);
            Component l_component = SceneWiring.Add(l_go, p_type);
            if (l_component != null)
            {
                s_parts[p_type] = l_component;
            }
            return l_component;
        }

        private static Component Board(GameObject p_parent, string p_name, Vector3 p_position)
        {
            GameObject l_go = SceneWiring.Child(p_name, p_parent.transform, false);
            l_go.transform.position = p_position;
            return SceneWiring.Add(l_go, "Board");
        }

        // The walls that AutoWire made for a board: tagged and layered as the push code reads them.
        private static void Walls(Component p_board)
        {
            foreach (string l_field in new[] { "m_leftWall", "m_rightWall", "m_topWall", "m_bottomWall" })
            {
                if (SceneWiring.Get(p_board, l_field) is BoxCollider2D l_wall)
                {
                    l_wall.gameObject.tag = "Wall";
                    l_wall.gameObject.layer = LayerMask.NameToLayer("Wall");
                }
            }
        }

        private static void SetPrefabs()
        {
            Component l_creator = Part("CardCreator");
            SceneWiring.Set(l_creator, "m_cardPrefab", Prefabs.Get<Solbevio.Cards.Card>("PRF_Card"));
            SceneWiring.Set(l_creator, "m_battleCardPrefab", Prefabs.Get<Solbevio.Cards.Card>("PRF_BattleCard"));
            SceneWiring.Set(l_creator, "m_stackaCardPrefab", Prefabs.Get<Solbevio.Cards.Card>("PRF_StackaCard"));
            SceneWiring.Set(l_creator, "m_packPrefab", Prefabs.Get<Solbevio.Cards.Pack>("PRF_Pack"));
            SceneWiring.Set(l_creator, "m_tentPrefab", Prefabs.Get<Solbevio.Cards.Tent>("PRF_Tent"));
            SceneWiring.Set(l_creator, "m_housePrefab", Prefabs.Get<Solbevio.Cards.TeamMemberHouse>("PRF_House"));
            SceneWiring.Set(l_creator, "m_routeBlockPrefab", Prefabs.Get<Solbevio.Cards.RouteBlock>("PRF_RouteBlock"));
            SceneWiring.Set(l_creator, "m_trainerPrefab", Prefabs.Get<Solbevio.Cards.Trainer>("PRF_Trainer"));
            SceneWiring.Set(l_creator, "m_traderPrefab", Prefabs.Get<Solbevio.Cards.Trader>("PRF_Trader"));
            SceneWiring.Set(l_creator, "m_gymPrefab", Prefabs.Get<Solbevio.Cards.Trainer>("PRF_Gym"));
            SceneWiring.Set(l_creator, "m_missionPrefab", Prefabs.Get<Solbevio.Cards.Mission>("PRF_Mission"));
            SceneWiring.Set(l_creator, "m_equipmentPrefab", Prefabs.Get<Solbevio.Cards.Equipment>("PRF_Equipment"));
            SceneWiring.Set(l_creator, "m_storagePrefab", Prefabs.Get<Solbevio.Cards.Storage>("PRF_Storage"));
            SceneWiring.Set(l_creator, "m_radioComponentPrefab", Prefabs.Get<Solbevio.Cards.RadioComponent>("PRF_Radio"));
            Component l_tasks = Part("CardTaskManager");
            SceneWiring.Set(l_tasks, "m_cardTaskPrefab", Prefabs.Get<Solbevio.Cards.CardTask>("PRF_CardTask"));
            SceneWiring.Set(l_tasks, "m_captureTaskPrefab", Prefabs.Get<Solbevio.Cards.CaptureTask>("PRF_CaptureTask"));
        }

        // The assistant brings one tip a day from its pool.
        private static void InfoCards()
        {
            Component l_infoCards = Part("InfoCardsManager");
            GameData.Ref(l_infoCards, "m_assistantCardsPools", "CAT_AssistantInfo");
            SceneWiring.Set(l_infoCards, "m_assistantInterval", 1);
        }

        // The intro's layout on the hub board, and the camera's.
        private static void SetDesign(Component p_initializer)
        {
            SceneWiring.Set(p_initializer, "m_introProfessorPosition", new Vector3(0f, -2.5f, 0f));
            SceneWiring.Set(p_initializer, "m_introTrainerYPosition", 1.5f);
            SceneWiring.Set(p_initializer, "m_houseCardPosition", new Vector3(0f, -2.5f, 0f));
            SceneWiring.Set(p_initializer, "m_professorCardPosition", new Vector3(-4f, 2f, 0f));
            SceneWiring.Set(p_initializer, "m_trainerCardPosition", new Vector3(-2f, 2f, 0f));
            SceneWiring.Set(p_initializer, "m_trainerCardsSpan", 4f);
            SceneWiring.Set(p_initializer, "m_packPosition", new Vector3(3f, -2.5f, 0f));
            SceneWiring.Set(p_initializer, "m_cameraPosition", new Vector3(0f, 0f, 0f));
            SceneWiring.Set(p_initializer, "m_cameraOrthoSize", 5f);
            SceneWiring.Set(p_initializer, "m_solbevioCardsSpan", 4f);

            Component l_camera = Part("CameraBehaviour");
            SceneWiring.Set(l_camera, "m_minOrthoSize", 3f);
            SceneWiring.Set(l_camera, "m_maxOrthoSize", 8f);
            SceneWiring.Set(l_camera, "m_mapMinOrthoSize", 3f);
            SceneWiring.Set(l_camera, "m_focusObjectTime", 0.5f);
            SceneWiring.Set(l_camera, "m_zoomAnimationDuration", 0.3f);
            SceneWiring.Set(l_camera, "m_moveLerpIntensity", 10f);
            SceneWiring.Set(l_camera, "m_focusCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));

            Component l_creator = Part("CardCreator");
            SceneWiring.Set(l_creator, "m_autoStackRange", 1f);
        }

        // The exploration map: the hub point and one route point, joined by a route.
        private static void ExplorationMap(GameObject p_root)
        {
            Component l_map = Part("ExplorationMapManager");
            if (l_map == null)
            {
                return;
            }
            GameObject l_panel = SceneWiring.Get<GameObject>(l_map, "m_mapPanel");
            Transform l_parent = l_panel != null ? l_panel.transform : l_map.transform;
            List<string> l_routes = GameData.MapRoutes;
            System.Type l_pointType = Assets.FindType("ExplorationPointBehaviour");
            System.Type l_listType = typeof(List<>).MakeGenericType(l_pointType);
            System.Collections.IList l_points = (System.Collections.IList)System.Activator.CreateInstance(l_listType);
            for (int i = 0; i < l_routes.Count; i++)
            {
                GameObject l_go = SceneWiring.NewObject("Point_" + l_routes[i], l_parent);
                l_go.transform.localPosition = new Vector3(i * 3f, 0f, 0f);
                l_go.AddComponent<CircleCollider2D>();
                Component l_point = l_go.AddComponent(l_pointType);
                SceneWiring.Set(l_point, "m_routeDataConfig", GameData.Asset(typeof(Solbevio.SO.RouteDataConfig), l_routes[i]));
                SceneWiring.Set(l_point, "m_hubRouteConfig", GameData.Asset(typeof(Solbevio.SO.RouteDataConfig), l_routes[0]));
                SceneWiring.AutoWire(l_go);
                l_go.SetActive(true);
                l_points.Add(l_point);
            }
            for (int i = 0; i < l_points.Count; i++)
            {
                System.Collections.IList l_connected = (System.Collections.IList)System.Activator.CreateInstance(l_listType);
                for (int j = 0; j < l_points.Count; j++)
                {
                    if (j != i)
                    {
                        l_connected.Add(l_points[j]);
                    }
                }
                SceneWiring.Set(l_points[i], "ConnectedPoints", l_connected);
            }
            SceneWiring.Set(l_map, "m_points", l_points);
            RouteLines(l_map, l_parent, l_points);
            // The map screen's close button closes the map.
            Solbevio.UI.MapUI l_mapUI = p_root.GetComponentInChildren<Solbevio.UI.MapUI>(true);
            l_mapUI.CloseMapButton.onClick.AddListener(l_mapUI.CloseMap);
        }

        /// <summary>
        /// The map's route lines: the hub to Route 1, and Route 1 to Route 2 with the rocks' blocker on it (a route
        /// task with the rocks' card clears it). A line's spline runs between its points, in the map's space.
        /// </summary>
        private static void RouteLines(Component p_map, Transform p_parent, System.Collections.IList p_points)
        {
            GameObject l_blockerGo = SceneWiring.NewObject("Point_RTE_Rocks", p_parent);
            l_blockerGo.transform.localPosition = new Vector3(4.5f, 0f, 0f);
            l_blockerGo.AddComponent<CircleCollider2D>();
            Component l_blocker = l_blockerGo.AddComponent(Assets.FindType("ExplorationPointBehaviour"));
            SceneWiring.Set(l_blocker, "m_routeDataConfig", GameData.Asset(typeof(Solbevio.SO.RouteDataConfig), "RTE_Rocks"));
            SceneWiring.Set(l_blocker, "m_hubRouteConfig", GameData.Asset(typeof(Solbevio.SO.RouteDataConfig), "RTE_Hub"));
            SceneWiring.AutoWire(l_blockerGo);
            l_blockerGo.SetActive(true);

            List<Solbevio.Core.ExplorationRouteBehaviour> l_lines = new List<Solbevio.Core.ExplorationRouteBehaviour>();
            for (int i = 1; i < p_points.Count; i++)
            {
                Component l_a = (Component)p_points[i - 1];
                Component l_b = (Component)p_points[i];
                GameObject l_go = SceneWiring.NewObject("Route_" + l_a.name + "_" + l_b.name, p_parent);
                UnityEngine.U2D.SpriteShapeController l_shape = l_go.AddComponent<UnityEngine.U2D.SpriteShapeController>();
                l_shape.spline.InsertPointAt(0, l_a.transform.localPosition);
                l_shape.spline.InsertPointAt(1, l_b.transform.localPosition);
                Solbevio.Core.ExplorationRouteBehaviour l_line = l_go.AddComponent<Solbevio.Core.ExplorationRouteBehaviour>();
                SceneWiring.Set(l_line, "m_pointA", l_a);
                SceneWiring.Set(l_line, "m_pointB", l_b);
                SceneWiring.Set(l_line, "m_blocker", i == 2 ? l_blocker : null);
                SceneWiring.Set(l_line, "m_spriteShapeController", l_shape);
                SceneWiring.Set(l_line, "m_spriteShapeRenderer", l_go.AddComponent<UnityEngine.U2D.SpriteShapeRenderer>());
                l_go.SetActive(true);
                l_lines.Add(l_line);
            }
            SceneWiring.Set(p_map, "m_routes", l_lines);
        }
    }
}

namespace Solbevio.Example.Scenes
{
    /// <summary>
    /// Which assets of data/ the Game scene's objects hold: by name where the scene picks one, and every settings
    /// asset of a type that data/ has only one of.
    /// </summary>
    public static class GameData
    {
        private const System.Reflection.BindingFlags DECLARED = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;

        /// <summary>
        /// The asset that the scene's fields hold for a settings type of which data/ has several.
        /// </summary>
        private static readonly Dictionary<string, string> DEFAULTS = new Dictionary<string, string>
        {
            { "RecipesCatalogueConfig", "RCT_Hub" },
        };

        public static readonly List<string> MapRoutes = new List<string> { "RTE_Hub", "RTE_Route1", "RTE_Route2", "RTE_Route3", "RTE_Route4" };

        public static T Get<T>(string p_name) where T : ScriptableObject => (T)Asset(typeof(T), p_name);

        public static ScriptableObject Asset(System.Type p_type, string p_name)
        {
            foreach (ScriptableObject l_asset in Assets.Loaded)
            {
                if (l_asset.name == p_name && p_type.IsInstanceOfType(l_asset))
                {
                    return l_asset;
                }
            }
            Debug.LogWarning("GameData: no " + p_type.Name + " '" + p_name + "' in data/.");
            return null;
        }

        /// <summary>
        /// Sets a field to the named asset (of the field's type), or to a list of them.
        /// </summary>
        public static void Ref(Component p_target, string p_field, params string[] p_names)
        {
            System.Reflection.FieldInfo l_field = p_target == null ? null : Assets.FindField(p_target.GetType(), p_field);
            if (l_field == null)
            {
                Debug.LogError("GameData: no field '" + p_field + "' in " + (p_target == null ? "null" : p_target.GetType().Name) + ".");
                return;
            }
            System.Type l_type = l_field.FieldType;
            if (l_type.IsGenericType && l_type.GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IList l_list = (System.Collections.IList)System.Activator.CreateInstance(l_type);
                foreach (string l_name in p_names)
                {
                    l_list.Add(Asset(l_type.GetGenericArguments()[0], l_name));
                }
                l_field.SetValue(p_target, l_list);
                return;
            }
            l_field.SetValue(p_target, Asset(l_type, p_names[0]));
        }

        public static void SetScene(Component p_initializer)
        {
            Ref(p_initializer, "m_trainers", "CAT_Trainers");
            Ref(p_initializer, "m_initialSolbevios", "CAT_InitialSolbevios");
            Ref(p_initializer, "m_professor1Config", "CRD_Professor_Intro1");
            Ref(p_initializer, "m_professor2Config", "CRD_Professor_Intro2");
            Ref(p_initializer, "m_professor3Config", "CRD_Professor_Intro3");
            Ref(p_initializer, "m_professor4Config", "CRD_Professor_Intro4");
            Ref(p_initializer, "m_gameProfessorCard", "CRD_Professor");
            Ref(p_initializer, "m_hpSkewerConfig", "CRD_HpSkewer");
            // The task step ends when a task uses up the berry bush (the trainer gathers from it).
            Ref(p_initializer, "m_itemsToEndTaskTutorial", "CRD_BerryBush");
            Ref(p_initializer, "m_houseCardDataConfig", "CRD_House");
            Ref(p_initializer, "m_tutorialPackConfig", "PCK_Tutorial");
            Ref(p_initializer, "m_initialPackConfig", "PCK_Initial");

            Ref(GameScene.Part("BoardManager"), "m_hubRoute", "RTE_Hub");
            Component l_exploration = GameScene.Part("ExplorationManager");
            Ref(l_exploration, "m_hubRoute", "RTE_Hub");
            // Route 2 is open from the hub once a badge is won (its badgesToUnlock); before, only on a trip through Route 1.
            Ref(l_exploration, "m_defaultRoutes", "RTE_Route1", "RTE_Route2", "RTE_Route3", "RTE_Route4");
            // Setting out from the hub costs an adventure point (the compass asks for it).
            SceneWiring.Set(l_exploration, "m_exploreApCost", 1);

            Component l_tutorial = GameScene.Part("TutorialManager");
            Ref(l_tutorial, "m_introSteps", "TUT_Intro_Welcome", "TUT_Intro_TrainerChoice", "TUT_Intro_OpenPack", "TUT_Intro_Task", "TUT_Intro_Recipe", "TUT_Intro_SolbevioChoice");
            Ref(l_tutorial, "m_trainerChoiceStep", "TUT_Intro_TrainerChoice");
            Ref(l_tutorial, "m_solbevioChoiceStep", "TUT_Intro_SolbevioChoice");
            Ref(l_tutorial, "m_sellStoreConfig", "STR_Sell");
            Ref(l_tutorial, "m_dawnOfAdventureConfig", "STR_DawnOfAdventure");
            SceneWiring.Set(l_tutorial, "m_allUnblocked", Blocks(false));
            // A new game starts in the intro, where saving is off until the starter is chosen (a load replaces these).
            Solbevio.SO.BlockElements l_introBlocks = Blocks(false);
            l_introBlocks.SaveButtonState = false;
            SceneWiring.Set(l_tutorial, "currentBlocks", l_introBlocks);

            Component l_creator = GameScene.Part("CardCreator");
            Ref(l_creator, "m_moneyCard", "CRD_Coin");
            Ref(l_creator, "m_moneyCards", "CRD_Coin");
            Ref(l_creator, "m_notEnoughCardsDialogConfig", "DLG_NotEnoughCards");
            Ref(l_creator, "m_firstPackIdeaCard", "CRD_Idea_HpSkewer");
            Ref(l_creator, "m_missionCard", "CRD_Mission");
            Ref(l_creator, "m_cardBaseEnemy", "CBS_Red");
            // The radio that tells of route events, once they are unlocked.
            Ref(l_creator, "m_radioCardConfig", "CRD_Radio");

            Ref(GameScene.Part("MissionManager"), "m_firstMissionRewardConfig", "MIS_FirstMission");
            // The plant gym's badge (the one badge of data/).
            Ref(GameScene.Part("BadgesManager"), "m_plantBadge", "CRD_Badge_Plant");

            // The scene's texts (terms of data/Localization/terms.json).
            Component l_fade = GameScene.Part("UIScreenFade");
            Text(l_fade, "m_loadingText", "UI/Loading");
            Text(l_fade, "m_clickToContinueText", "UI/PressAnyButton");
            Component l_game = GameScene.Part("GameManager");
            Text(l_game, "m_yesText", "UI/Yes");
            Text(l_game, "m_notText", "UI/No");
            Text(l_game, "m_saveErrorText", "UI/SaveError");
            Component l_creator2 = GameScene.Part("CardCreator");
            // A plain text field: the term's text, not its name.
            SceneWiring.Set(l_creator2, "m_newWildSolbevioDescription", I2.Loc.LocalizationManager.GetTranslation("Cards/WildSolbevio/Description"));
            // What the radio tells of each kind of route event.
            Component l_events = GameScene.Part("EventsManager");
            foreach (string l_kind in new[] { "foil", "shiny", "trainer", "trader", "soot" })
            {
                Text(l_events, "m_" + l_kind + "EventLoc", "Events/" + char.ToUpper(l_kind[0]) + l_kind.Substring(1));
            }
        }

        /// <summary>
        /// The screens' and other parts' data that the scene picks by name.
        /// </summary>
        public static void SetScreens(GameObject p_root)
        {
            ExplorationTexts(p_root);
            ThunderWarning();
            SootLevels();
            Component l_stackpedia = GameScene.Find(p_root, "Stackpedia");
            if (l_stackpedia != null)
            {
                Ref(l_stackpedia, "m_initialSolbevios", "CAT_InitialSolbevios");
                StackpediaBook(l_stackpedia);
            }
            Ref(GameScene.Part("ItemConfigsLocalizationManager"), "m_trainerCards", "CRD_Trainer_1", "CRD_Trainer_2", "CRD_Trainer_3");
            // An equipment card's name in the hints is its equipment's (each of the catalogue's).
            List<Solbevio.SO.EquipmentConfigAndCard> l_equipments = new List<Solbevio.SO.EquipmentConfigAndCard>();
            foreach (Solbevio.SO.EquipmentDataConfig l_equipment in Get<Solbevio.SO.EquipmentsCatalogueConfig>("EQC_All").equipmentData)
            {
                l_equipments.Add(new Solbevio.SO.EquipmentConfigAndCard { equipmentCardDataConfig = l_equipment.cardData, equipmentDataConfig = l_equipment });
            }
            SceneWiring.Set(GameScene.Part("ItemConfigsLocalizationManager"), "m_equipmentReferences", l_equipments);
            Component l_options = GameScene.Find(p_root, "OptionsUI");
            if (l_options != null)
            {
                Ref(l_options, "m_comicoMasterFont", "FNT_Comico");
                Ref(l_options, "m_patrickMasterFont", "FNT_Patrick");
                SceneWiring.Set(l_options, "m_comicoFontTypeArray", new[] { Get<TMPro.TMP_FontAsset>("FNT_Comico_1"), Get<TMPro.TMP_FontAsset>("FNT_Comico_2") });
                SceneWiring.Set(l_options, "m_patrickFontTypeArray", new[] { Get<TMPro.TMP_FontAsset>("FNT_Patrick_1"), Get<TMPro.TMP_FontAsset>("FNT_Patrick_2") });
            }
            // The recipe book lists its entries from a first entry under the list (the others are copies of it).
            Component l_recipes = GameScene.Find(p_root, "RecipesUI");
            Transform l_entries = l_recipes == null ? null : SceneWiring.Get<Transform>(l_recipes, "m_recipeEntriesParent");
            if (l_entries != null && l_entries.childCount == 0)
            {
                GameObject l_entryGo = SceneWiring.Child("RecipeEntry", l_entries);
                Component l_entry = SceneWiring.Add(l_entryGo, "RecipeEntry");
                // The list scrolls in the book's scroll view, whose scroller (read by each entry) sizes its rows from
                // the list's first entry.
                UnityEngine.UI.ScrollRect l_scrollRect = SceneWiring.Get<UnityEngine.UI.ScrollRect>(l_recipes, "m_recipeScrollRect");
                Solbevio.UI.ScrollToSelection l_scroller = l_scrollRect.gameObject.AddComponent<Solbevio.UI.ScrollToSelection>();
                l_scrollRect.content = (RectTransform)l_entries;
                l_scrollRect.viewport = (RectTransform)l_scrollRect.transform;
                SceneWiring.Set(l_scroller, "m_scrollRect", l_scrollRect);
                SceneWiring.Set(l_scroller, "m_content", l_entries);
                SceneWiring.Set(l_scroller, "m_viewport", l_scrollRect.transform);
                SceneWiring.Set(l_scroller, "m_gridLayoutGroup", l_entries.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>());
                SceneWiring.Set(l_entry, "m_scroller", l_scroller);
                SceneWiring.AutoWire(l_entryGo);
                System.Collections.IList l_list = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(l_entry.GetType()));
                l_list.Add(l_entry);
                SceneWiring.Set(l_recipes, "m_recipeEntries", l_list);
            }
            Component l_stores = GameScene.Find(p_root, "StoresUI");
            if (l_stores != null)
            {
                SceneWiring.Set(l_stores, "storePrefab", Prefabs.Get("PRF_StoreUI"));
                // Along the bottom of the screen.
                l_stores.transform.localPosition = new Vector3(0f, 150f - Screen.height / 2f, 0f);
                // The carousel's six slot markers, left to right.
                RectTransform[] l_slots = new RectTransform[6];
                for (int i = 0; i < l_slots.Length; i++)
                {
                    l_slots[i] = (RectTransform)SceneWiring.Child("Slot" + i, l_stores.transform, true).transform;
                    l_slots[i].localPosition = new Vector3((i - 2.5f) * 300f, 0f, 0f);
                }
                SceneWiring.Set(l_stores, "slotPositions", l_slots);
                StoreArrows(l_stores);
            }
            Component l_explore = GameScene.Find(p_root, "ExploreUI");
            if (l_explore != null)
            {
                ExplorePanel(l_explore);
                BackpackSlots(l_explore);
            }
            Component l_stackPc = GameScene.Find(p_root, "StackPcUI");
            if (l_stackPc != null)
            {
                StackPcSlots(l_stackPc);
            }
            // The dialog windows are hidden until a dialog starts (and again once it ends).
            foreach (Solbevio.UI.DialogUI l_dialog in p_root.GetComponentsInChildren<Solbevio.UI.DialogUI>(true))
            {
                SceneWiring.Get<CanvasGroup>(l_dialog, "m_canvasGroup").alpha = 0f;
            }
            Component l_player = GameScene.Find(p_root, "ExplorationPlayerBehaviour");
            if (l_player != null)
            {
                Ref(l_player, "m_maleTrainerConfig", "CRD_Trainer_2");
                Ref(l_player, "m_femaleTrainerConfig", "CRD_Trainer_1");
            }
            InspectView(p_root);
            RecipeHintEntries(p_root);
            StatusTags(p_root);
            // The evolution screen points its card shake's one step at the evolving card.
            Component l_evolution = GameScene.Find(p_root, "EvolutionUI");
            if (l_evolution != null)
            {
                SceneWiring.Get<Solbevio.ObjectAnimationBehaviour>(l_evolution, "m_shakeCardAnim").entryUiAnimationsList.Add(new Solbevio.ObjectAnimation());
            }
        }

        /// <summary>
        /// Entry templates of the inspect view's "used in" list, and of its "how to get" list (each with the templates
        /// of its ingredients).
        /// </summary>
        private const int INSPECT_RECIPE_ENTRIES = 6;
        private const int INSPECT_HOW_TO_GET_ENTRIES = 3;
        private const int HOW_TO_GET_INGREDIENTS = 3;

        /// <summary>
        /// The inspect view's parts: the entry templates of its lists, its secondary hint's and Solbevio data's one step in and out, the
        /// recipe catalogues it lists from (one of each kind), and the tags whose cards show equipment and abilities
        /// (the Solbevios, the player's and wild ones).
        /// </summary>
        private static void InspectView(GameObject p_root)
        {
            Solbevio.UI.InspectCardUI l_inspect = p_root.GetComponentInChildren<Solbevio.UI.InspectCardUI>(true);
            Transform l_recipes = SceneWiring.Child("RecipeEntries", l_inspect.transform).transform;
            List<Solbevio.UI.RecipeEntry> l_entries = new List<Solbevio.UI.RecipeEntry>();
            for (int i = 0; i < INSPECT_RECIPE_ENTRIES; i++)
            {
                l_entries.Add(InspectRecipeEntry(l_recipes, "RecipeEntry" + i));
            }
            SceneWiring.Set(l_inspect, "m_recipeEntriesTemplates", l_entries);
            Transform l_howToGet = SceneWiring.Child("HowToGetEntries", l_inspect.transform).transform;
            List<Solbevio.UI.HowToMakeEntry> l_howToGetEntries = new List<Solbevio.UI.HowToMakeEntry>();
            for (int i = 0; i < INSPECT_HOW_TO_GET_ENTRIES; i++)
            {
                GameObject l_go = SceneWiring.Child("HowToGetEntry" + i, l_howToGet);
                Solbevio.UI.HowToMakeEntry l_entry = l_go.AddComponent<Solbevio.UI.HowToMakeEntry>();
                SceneWiring.Set(l_entry, "m_rectTransform", l_go.transform);
                // Wired before its ingredients, which the wiring would give scrollers again.
                WithoutScroller(l_entry, l_go);
                List<Solbevio.UI.RecipeEntry> l_ingredients = new List<Solbevio.UI.RecipeEntry>();
                for (int j = 0; j < HOW_TO_GET_INGREDIENTS; j++)
                {
                    l_ingredients.Add(InspectRecipeEntry(l_go.transform, "Ingredient" + j));
                }
                SceneWiring.Set(l_entry, "m_recipeTemplates", l_ingredients);
                l_howToGetEntries.Add(l_entry);
            }
            SceneWiring.Set(l_inspect, "m_howToGetEntriesTemplates", l_howToGetEntries);
            Solbevio.UI.UIAnimationBehaviour l_secondary = SceneWiring.Get<Solbevio.UI.UIAnimationBehaviour>(l_inspect, "m_secondaryHintAnimations");
            l_secondary.entryUiAnimationsList.Add(new Solbevio.ObjectAnimation { shouldMove = true, moveAnimationTime = 0.2f });
            l_secondary.leaveUiAnimationsList.Add(new Solbevio.ObjectAnimation { shouldMove = true, moveAnimationTime = 0.2f });
            // So does its Solbevio data panel (the Stackpedia button reads the card when that panel has left).
            Solbevio.UI.UIAnimationBehaviour l_data = SceneWiring.Get<Solbevio.UI.UIAnimationBehaviour>(l_inspect, "m_enableDisableSolbevioDataAnimations");
            l_data.entryUiAnimationsList.Add(new Solbevio.ObjectAnimation { shouldMove = true, moveAnimationTime = 0.2f });
            l_data.leaveUiAnimationsList.Add(new Solbevio.ObjectAnimation { shouldMove = true, moveAnimationTime = 0.2f });
            Ref(l_inspect, "m_resourcesRecipes", "RCT_Hub");
            Ref(l_inspect, "m_pseudoRecipes", "RCT_TaskActions");
            foreach (string l_field in new[] { "m_consumableRecipes", "m_plantingRecipes", "m_structureRecipes", "m_toolsRecipes" })
            {
                Ref(l_inspect, l_field, "RCT_None");
            }
            SceneWiring.Set(l_inspect, "m_showEquipmentAndAbilitiesTagList", new List<Solbevio.SO.CardTag> { Solbevio.SO.CardTag.Solbevio, Solbevio.SO.CardTag.WildSolbevio });
            InspectTexts(l_inspect);
            // An equipment slot's card name and art show with its equipment graphic.
            foreach (string l_slot in new[] { "m_equipmentWearSlot", "m_equipmentToolSlot" })
            {
                Component l_ui = SceneWiring.Get<Component>(l_inspect, l_slot);
                Transform l_graphic = SceneWiring.Get<GameObject>(l_ui, "m_equipmentGraphic").transform;
                SceneWiring.Get<Component>(l_ui, "m_cardNameTMP").transform.SetParent(l_graphic, false);
                SceneWiring.Get<Component>(l_ui, "m_cardMainArt").transform.SetParent(l_graphic, false);
            }
        }

        /// <summary>
        /// The inspect view's texts: its buttons' labels, and the forget prompt's (which show with the prompt).
        /// </summary>
        private static void InspectTexts(Component p_inspect)
        {
            // Each button's label is inside it.
            SceneWiring.Get<Component>(p_inspect, "m_closeButtonText").transform.SetParent(SceneWiring.Get<Component>(p_inspect, "m_closeInspectButton").transform, false);
            SceneWiring.Get<Component>(p_inspect, "m_stackpediaButtonText").transform.SetParent(SceneWiring.Get<Component>(p_inspect, "m_openStackpediaButton").transform, false);
            Text(p_inspect, "m_closeButtonLocalizedText", "Inspect/Close");
            Text(p_inspect, "m_stackpediaButtonLocalizedText", "Inspect/Stackpedia");
            Text(p_inspect, "m_unlockSkillText", "Inspect/UnlockSkill");
            Text(p_inspect, "m_unlockAbilityText", "Inspect/UnlockAbility");
            Text(p_inspect, "m_replaceSkill", "Inspect/ReplaceSkill");
            Text(p_inspect, "m_replaceAbility", "Inspect/ReplaceAbility");
            Transform l_prompt = SceneWiring.Get<GameObject>(p_inspect, "m_forgetAbilityUI").transform;
            SceneWiring.Get<Component>(p_inspect, "m_newAbilityText").transform.SetParent(l_prompt, false);
            Component l_forget = SceneWiring.Get<Component>(p_inspect, "m_forgetAbilityLocalize");
            l_forget.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            l_forget.transform.SetParent(l_prompt, false);
        }

        private static Solbevio.UI.RecipeEntry InspectRecipeEntry(Transform p_parent, string p_name)
        {
            GameObject l_go = SceneWiring.Child(p_name, p_parent);
            Solbevio.UI.RecipeEntry l_entry = l_go.AddComponent<Solbevio.UI.RecipeEntry>();
            SceneWiring.Set(l_entry, "m_rectTransform", l_go.transform);
            WithoutScroller(l_entry, l_go);
            return l_entry;
        }

        // An entry of the inspect view's lists is not in a scroll view: it has no scroller.
        private static void WithoutScroller(Component p_entry, GameObject p_go)
        {
            SceneWiring.AutoWire(p_go);
            Object.DestroyImmediate(SceneWiring.Get<Component>(p_entry, "m_scroller").gameObject);
            SceneWiring.Set(p_entry, "m_scroller", null);
        }

        /// <summary>
        /// The scene's text system (its status-effect texts) and the texts that show status-effect keywords: the hints'
        /// descriptions and the keyword hint's title.
        /// </summary>
        private static void StatusTags(GameObject p_root)
        {
            GameObject l_go = SceneWiring.Child("TextSystemBootstrapper", p_root.transform, false);
            l_go.transform.SetSiblingIndex(0);
            Ref(l_go.AddComponent<Solbevio.UI.TextSystemBootstrapper>(), "_statusConfig", "CFG_StatusEffectTexts");
            List<TMPro.TMP_Text> l_texts = new List<TMPro.TMP_Text>();
            foreach (Solbevio.UI.HoverHintSimple l_hint in p_root.GetComponentsInChildren<Solbevio.UI.HoverHintSimple>(true))
            {
                l_texts.Add(SceneWiring.Get<TMPro.TMP_Text>(l_hint, "m_simpleCardDescriptionTMP"));
                // A trainer's task speed shows in its panel, with it.
                Component l_speed = SceneWiring.Get<Component>(l_hint, "m_simpleTaskSpeedText");
                GameObject l_panel = SceneWiring.Get<GameObject>(l_hint, "m_simpleTaskSpeedPanel");
                if (l_speed != null && l_panel != null)
                {
                    l_speed.transform.SetParent(l_panel.transform, false);
                }
            }
            foreach (Solbevio.UI.StatusEffectHint l_hint in p_root.GetComponentsInChildren<Solbevio.UI.StatusEffectHint>(true))
            {
                // A hint deeper than AutoWire went gets its parts here.
                if (SceneWiring.Get<Component>(l_hint, "m_enableDisableAnimations") == null)
                {
                    SceneWiring.AutoWire(l_hint.gameObject);
                }
                l_texts.Add(SceneWiring.Get<TMPro.TMP_Text>(l_hint, "m_titleTMP"));
                // The keyword hint fades in and out in its enable/disable sequence (hidden at the start).
                Solbevio.UI.UIAnimationBehaviour l_fade = SceneWiring.Get<Solbevio.UI.UIAnimationBehaviour>(l_hint, "m_enableDisableAnimations");
                l_fade.entryUiAnimationsList.Add(MenuScene.Fade(l_hint.gameObject, 0f, 1f));
                l_fade.leaveUiAnimationsList.Add(MenuScene.Fade(l_hint.gameObject, 1f, 0f));
                (l_hint.GetComponent<CanvasGroup>() ?? l_hint.gameObject.AddComponent<CanvasGroup>()).alpha = 0f;
            }
            foreach (TMPro.TMP_Text l_text in l_texts)
            {
                if (l_text != null && l_text.GetComponent<Solbevio.UI.EnableStatusTags>() == null)
                {
                    l_text.gameObject.AddComponent<Solbevio.UI.EnableStatusTags>();
                }
            }
        }

        /// <summary>
        /// A recipe hint lists the recipe's cards from a first entry under its list (the others are copies of it). It and
        /// the pack hint put the idea title before an idea card's name.
        /// </summary>
        private static void RecipeHintEntries(GameObject p_root)
        {
            foreach (Solbevio.UI.HoverHintPack l_hint in p_root.GetComponentsInChildren<Solbevio.UI.HoverHintPack>(true))
            {
                Text(l_hint, "m_newBlueprintText", "Cards/Blueprint/Title");
            }
            foreach (Solbevio.UI.HoverHintRecipe l_hint in p_root.GetComponentsInChildren<Solbevio.UI.HoverHintRecipe>(true))
            {
                Text(l_hint, "m_newBlueprintTitle", "Cards/Blueprint/Title");
                // A hint deeper than AutoWire went gets its parts here.
                if (SceneWiring.Get<Transform>(l_hint, "m_cardEntriesParent") == null)
                {
                    SceneWiring.AutoWire(l_hint.gameObject);
                }
                Transform l_list = SceneWiring.Get<Transform>(l_hint, "m_cardEntriesParent");
                if (l_list.childCount == 0)
                {
                    GameObject l_go = SceneWiring.Child("CardEntry", l_list);
                    l_go.AddComponent<Solbevio.UI.HoverHintCardEntry>();
                    SceneWiring.AutoWire(l_go);
                }
            }
        }

        /// <summary>
        /// The carousel's arrows step through the stores (they are on only with more than three beside the sell store).
        /// </summary>
        private static void StoreArrows(Component p_stores)
        {
            Solbevio.UI.StoresUI l_stores = (Solbevio.UI.StoresUI)p_stores;
            SceneWiring.Get<UnityEngine.UI.Button>(p_stores, "btnNext").onClick.AddListener(l_stores.Next);
            SceneWiring.Get<UnityEngine.UI.Button>(p_stores, "btnPrevious").onClick.AddListener(l_stores.Previous);
        }

        /// <summary>
        /// The explore panel's parts sit in its PRT_ALL, which shows and hides them all; the AP group (the action's
        /// AP cost and the current AP) is shown only while an exploration is being prepared.
        /// </summary>
        private static void ExplorePanel(Component p_explore)
        {
            Transform l_all = SceneWiring.Get<GameObject>(p_explore, "m_prtALL").transform;
            GameObject l_apGroup = SceneWiring.Get<GameObject>(p_explore, "m_apGroup");
            foreach (string l_field in new[] { "m_apCostTMP", "m_currentApTMP", "m_apIconRT" })
            {
                SceneWiring.Get<Component>(p_explore, l_field).transform.SetParent(l_apGroup.transform, false);
            }
            Component l_compass = SceneWiring.Get<Component>(p_explore, "m_exploreButtonUI");
            // The compass sits in its hover hint, so that the pointer on the compass is on the hint's target.
            Component l_hint = SceneWiring.Get<Component>(p_explore, "m_exploreHoverHint");
            l_hint.transform.SetParent(SceneWiring.Get<GameObject>(p_explore, "m_exploreButtonGroup").transform, false);
            l_compass.transform.SetParent(l_hint.transform, false);
            // The gamepad's explore button, held until the compass's bar fills, presses the compass.
            Solbevio.UI.HoldInputFill l_hold = SceneWiring.Child("ExploreHoldFill", l_compass.transform).AddComponent<Solbevio.UI.HoldInputFill>();
            SceneWiring.Set(l_hold, "m_inputSource", Solbevio.UI.HoldInputFill.HoldInputSource.Explore);
            SceneWiring.Set(l_hold, "m_fillImage", l_hold.gameObject.AddComponent<UnityEngine.UI.Image>());
            l_hold.OnFillComplete = new UnityEngine.Events.UnityEvent();
            l_hold.OnFillComplete.AddListener(((Solbevio.UI.ExploreButtonUI)l_compass).ExploreWithGamepad);
            // The compass is the explore button: the one button that the panel listens to and the compass enables.
            Object.DestroyImmediate(SceneWiring.Get<Component>(p_explore, "m_exploreButton").gameObject);
            SceneWiring.Set(p_explore, "m_exploreButton", SceneWiring.Get<Component>(l_compass, "m_exploreButton"));
            foreach (string l_field in new[] { "m_exploreButtonGroup", "m_returnToHubButton", "m_backpackButtonGroup", "m_backpack", "m_apGroup" })
            {
                SceneWiring.Get<GameObject>(p_explore, l_field).transform.SetParent(l_all, false);
            }
            l_apGroup.SetActive(false);
        }

        /// <summary>
        /// What a backpack slot (not a Solbevio one) takes: resources, items and food (a card's every tag must be
        /// among these), capture devices and equipment.
        /// </summary>
        private const Solbevio.SO.CardTag CARRIED_TAGS = Solbevio.SO.CardTag.Resource | Solbevio.SO.CardTag.Item | Solbevio.SO.CardTag.Food
            | Solbevio.SO.CardTag.Berry | Solbevio.SO.CardTag.Consumable | Solbevio.SO.CardTag.CaptureDevice | Solbevio.SO.CardTag.Equipment;

        /// <summary>
        /// The backpack's slots, in its slot list (the list that its scroller scrolls): the Solbevio-only ones, then
        /// the others, as many of each as a new game starts with.
        /// </summary>
        private static void BackpackSlots(Component p_explore)
        {
            Solbevio.SO.GeneralGameSettingsConfig l_settings = SceneWiring.Get<Solbevio.SO.GeneralGameSettingsConfig>(p_explore, "m_backpackSettings");
            // The backpack panel holds its scroll view, whose list holds the slots.
            UnityEngine.UI.ScrollRect l_view = SceneWiring.Get<UnityEngine.UI.ScrollRect>(p_explore, "m_backpackScrollRect");
            RectTransform l_viewport = SceneWiring.Get<RectTransform>(p_explore, "m_backpackScrollSlotsRectTransform");
            RectTransform l_list = SceneWiring.Get<RectTransform>(p_explore, "m_backpackSlotsRectTransform");
            l_view.transform.SetParent(SceneWiring.Get<GameObject>(p_explore, "m_backpack").transform, false);
            l_viewport.SetParent(l_view.transform, false);
            l_list.SetParent(l_viewport, false);
            List<Solbevio.UI.CardSlot> l_slots = new List<Solbevio.UI.CardSlot>();
            int l_solbevioSlots = l_settings.StartingSolbevioBackpackSlotAmount;
            for (int i = 0; i < l_solbevioSlots + l_settings.StartingBackpackSlotAmount; i++)
            {
                Solbevio.UI.CardSlot l_slot = Slot(l_list, "BackpackSlot" + i);
                SceneWiring.Set(l_slot, "m_isBackpackSlot", true);
                SceneWiring.Set(l_slot, "m_solbevioOnly", i < l_solbevioSlots);
                // A Solbevio slot takes the team's Solbevios, the others what the player carries.
                SceneWiring.Set(l_slot, "m_tagsAllowed", i < l_solbevioSlots ? Solbevio.SO.CardTag.Solbevio : CARRIED_TAGS);
                l_slots.Add(l_slot);
            }
            SceneWiring.Set(p_explore, "m_cardSlots", l_slots);
            SlotScroller(SceneWiring.Get<Component>(p_explore, "m_scroller"), SceneWiring.Get<UnityEngine.UI.ScrollRect>(p_explore, "m_backpackScrollRect"), l_list);
        }

        /// <summary>
        /// The Stack PC's slots, in its scroll view's list: more than one page of its navigation (8 slots).
        /// </summary>
        private const int STACK_PC_SLOTS = 12;

        private static void StackPcSlots(Component p_stackPc)
        {
            UnityEngine.UI.ScrollRect l_view = SceneWiring.Get<UnityEngine.UI.ScrollRect>(p_stackPc, "m_scrollView");
            Transform l_list = SceneWiring.Child("Slots", l_view.transform).transform;
            List<Solbevio.UI.CardSlot> l_slots = new List<Solbevio.UI.CardSlot>();
            for (int i = 0; i < STACK_PC_SLOTS; i++)
            {
                Solbevio.UI.CardSlot l_slot = Slot(l_list, "StackPcSlot" + i);
                SceneWiring.Set(l_slot, "m_isStackPCSlot", true);
                SceneWiring.Set(l_slot, "m_solbevioOnly", true);
                SceneWiring.Set(l_slot, "m_tagsAllowed", Solbevio.SO.CardTag.Solbevio);
                l_slots.Add(l_slot);
            }
            SceneWiring.Set(p_stackPc, "m_cardSlots", l_slots);
            SlotScroller(SceneWiring.Get<Component>(p_stackPc, "m_scroller"), l_view, l_list);
        }

        /// <summary>
        /// A slot's card (its art, name, Solbevio data) is drawn inside its card group, which the slot hides when it is
        /// empty; the count text inside the count's object. An empty slot starts with its card group hidden.
        /// </summary>
        private static void SlotCardGroup(Solbevio.UI.CardSlot p_slot)
        {
            Transform Part(string p_field) => SceneWiring.Get(p_slot, p_field) is GameObject l_go ? l_go.transform : SceneWiring.Get<Component>(p_slot, p_field)?.transform;
            Transform l_group = Part("m_cardGroup");
            foreach (string l_field in new[] { "m_cardBorder", "m_cardFoilBorder", "m_cardBackground1", "m_cardBackground2", "m_cardBorderEffect",
                "m_cardMainArt", "m_cardNameContainer", "m_cardNameContainerShadow", "m_cardAddOnMainArt", "m_cardNameTMP", "m_solbevioData" })
            {
                Part(l_field)?.SetParent(l_group, false);
            }
            foreach (string l_field in new[] { "m_level", "m_levelText", "m_lifeAmountText", "m_attackAmountText", "m_elementIcon" })
            {
                Part(l_field)?.SetParent(Part("m_solbevioData"), false);
            }
            Part("m_stackCountTMP").SetParent(Part("m_stackCountGO"), false);
            l_group.gameObject.SetActive(false);
        }

        private static Solbevio.UI.CardSlot Slot(Transform p_list, string p_name)
        {
            GameObject l_go = SceneWiring.Child(p_name, p_list);
            Solbevio.UI.CardSlot l_slot = l_go.AddComponent<Solbevio.UI.CardSlot>();
            SceneWiring.AutoWire(l_go);
            // An empty slot's overlays (a knocked-out card's, a new card's marker) are hidden until a card needs them.
            SceneWiring.Get<GameObject>(l_slot, "m_unconsciousGraphicsGO").SetActive(false);
            SceneWiring.Get<GameObject>(l_slot, "m_newIndicator").SetActive(false);
            SlotCardGroup(l_slot);
            // A Solbevio's element icon, one per element: the game's element icons.
            SceneWiring.Set(l_slot, "m_elementIconList", new List<Solbevio.SO.ElementIcon>(Assets.Get<Solbevio.SO.IconMatcherConfig>("CFG_IconMatcher").elementIcons));
            return l_slot;
        }

        // A slot list's scroller and scroll view scroll that list (the scroller sizes its rows from the list's first slot).
        private static void SlotScroller(Component p_scroller, UnityEngine.UI.ScrollRect p_view, Transform p_list)
        {
            p_view.content = (RectTransform)p_list;
            if (p_scroller != null)
            {
                SceneWiring.Set(p_scroller, "m_scrollRect", p_view);
                SceneWiring.Set(p_scroller, "m_content", p_list);
            }
        }

        /// <summary>
        /// Entry widgets on a Stackpedia page: the book's page size (EntriesByPage counts them).
        /// </summary>
        private const int STACKPEDIA_ENTRIES_BY_PAGE = 9;

        /// <summary>
        /// The Stackpedia's page parts: the entry widgets of a page, a bookmark tab per element of the catalogue's
        /// Solbevios, an icon each for the strong and weak element, a route slot per route and an ability slot per
        /// ability that an entry can list.
        /// </summary>
        private static void StackpediaBook(Component p_book)
        {
            Solbevio.SO.StackpediaCatalogueConfig l_catalogue = SceneWiring.Get<Solbevio.SO.StackpediaCatalogueConfig>(p_book, "m_stackpediaCatalogue");
            // The page comes before the book in the scene, so its widgets are awake (their Selectable read) when the
            // book's Awake draws the first page.
            GameObject l_page = SceneWiring.Child("StackpediaPage", p_book.transform.parent);
            l_page.transform.SetSiblingIndex(p_book.transform.GetSiblingIndex());
            List<Solbevio.UI.StackpediaEntryUI> l_entries = new List<Solbevio.UI.StackpediaEntryUI>();
            for (int i = 0; i < STACKPEDIA_ENTRIES_BY_PAGE; i++)
            {
                // An entry is a button (the widget reads its Selectable on its own object).
                GameObject l_entryGo = SceneWiring.Child("Entry" + i, l_page.transform);
                Solbevio.UI.StackpediaEntryUI l_entry = l_entryGo.AddComponent<Solbevio.UI.StackpediaEntryUI>();
                SceneWiring.Set(l_entry, "m_button", l_entryGo.AddComponent<UnityEngine.UI.Button>());
                l_entries.Add(l_entry);
            }
            List<Solbevio.SO.Element> l_elements = new List<Solbevio.SO.Element>();
            int l_abilities = 0;
            foreach (Solbevio.SO.StackpediaEntry l_entry in l_catalogue.entries)
            {
                if (!l_elements.Contains(l_entry.battleCardConfig.Element))
                {
                    l_elements.Add(l_entry.battleCardConfig.Element);
                }
                l_abilities = Mathf.Max(l_abilities, new Solbevio.SO.StackpediaEntry(l_entry).abilities.Count);
            }
            l_elements.Sort();
            Solbevio.UI.StackpediaBookmark[] l_tabs = new Solbevio.UI.StackpediaBookmark[l_elements.Count];
            for (int i = 0; i < l_tabs.Length; i++)
            {
                l_tabs[i] = SceneWiring.Child("Bookmark" + l_elements[i], l_page.transform).AddComponent<Solbevio.UI.StackpediaBookmark>();
                SceneWiring.Set(l_tabs[i], "m_element", l_elements[i]);
            }
            Solbevio.UI.UIStackpediaRouteSlot[] l_routes = new Solbevio.UI.UIStackpediaRouteSlot[MapRoutes.Count];
            for (int i = 0; i < l_routes.Length; i++)
            {
                l_routes[i] = SceneWiring.Child("RouteSlot" + i, l_page.transform).AddComponent<Solbevio.UI.UIStackpediaRouteSlot>();
            }
            Solbevio.UI.UIStackpediaAbilitySlot[] l_abilitySlots = new Solbevio.UI.UIStackpediaAbilitySlot[l_abilities];
            for (int i = 0; i < l_abilitySlots.Length; i++)
            {
                l_abilitySlots[i] = SceneWiring.Child("AbilitySlot" + i, l_page.transform).AddComponent<Solbevio.UI.UIStackpediaAbilitySlot>();
            }
            SceneWiring.Set(p_book, "m_entriesUI", l_entries);
            SceneWiring.Set(p_book, "m_bookmarkElements", l_elements);
            SceneWiring.Set(p_book, "m_tabs", l_tabs);
            SceneWiring.Set(p_book, "m_routeSlots", l_routes);
            SceneWiring.Set(p_book, "m_abilitiesSlots", l_abilitySlots);
            SceneWiring.Set(p_book, "m_advantagesIMG", new[] { SceneWiring.Child("AdvantageIcon", l_page.transform).AddComponent<UnityEngine.UI.Image>() });
            SceneWiring.Set(p_book, "m_disvantagesIMG", new[] { SceneWiring.Child("DisadvantageIcon", l_page.transform).AddComponent<UnityEngine.UI.Image>() });
            SceneWiring.AutoWire(l_page);
            PageCamerasAndTabs(p_book, l_page, l_tabs);
            // The book's close button (scene-wired to UIManager.CloseStackpedia).
            UnityEngine.UI.Button l_close = MenuScene.NewButton(l_page.transform, "CloseButton", out TMPro.TextMeshProUGUI l_closeText);
            SceneSettings.Label(l_closeText, "Menu/Back");
            l_close.onClick.AddListener(() => Solbevio.UI.UIManager.Instance.CloseStackpedia());
            OpenCloseFade(p_book, l_page);
        }

        /// <summary>
        /// The book's pages are drawn by cameras of their own (rendered on demand, not the main camera), and each tab is
        /// a button that clicks it.
        /// </summary>
        private static void PageCamerasAndTabs(Component p_book, GameObject p_page, Solbevio.UI.StackpediaBookmark[] p_tabs)
        {
            foreach (string l_side in new[] { "Left", "Right" })
            {
                Camera l_camera = SceneWiring.Child(l_side + "PageCamera", p_page.transform, false).AddComponent<Camera>();
                l_camera.orthographic = true;
                l_camera.enabled = false;
                SceneWiring.Set(p_book, "m_" + l_side.ToLowerInvariant() + "PageCamera", l_camera);
            }
            foreach (Solbevio.UI.StackpediaBookmark l_tab in p_tabs)
            {
                l_tab.gameObject.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(l_tab.OnClick);
            }
        }

        /// <summary>
        /// The book shows and hides only through its open and close sequences (on the catalogue's pages and on the
        /// medals): each one's step fades the book and its page in or out. Closed at the start.
        /// </summary>
        private static void OpenCloseFade(Component p_book, GameObject p_page)
        {
            Solbevio.UI.UIAnimationBehaviour l_fade = MenuScene.FadeAnimation(p_book.gameObject, "OpenCloseFade");
            l_fade.entryUiAnimationsList.Add(MenuScene.Fade(p_page, 0f, 1f));
            l_fade.leaveUiAnimationsList.Add(MenuScene.Fade(p_page, 1f, 0f));
            p_page.AddComponent<CanvasGroup>().alpha = 0f;
            SceneWiring.Get<CanvasGroup>(p_book, "m_canvasGroup").alpha = 0f;
            foreach (string l_field in new[] { "m_openAnim", "m_openOnMedals" })
            {
                Sequence(SceneWiring.Get<Component>(p_book, l_field), p_b => l_fade.PlayEnteryAnimations());
            }
            foreach (string l_field in new[] { "m_closeAnim", "m_closeOnMedals" })
            {
                Sequence(SceneWiring.Get<Component>(p_book, l_field), p_b => l_fade.PlayLeaveAnimations());
            }
        }

        /// <summary>
        /// An ExecuteInOrderAnim's sequence: one step (no delay unless given) whose event runs the action, or none.
        /// </summary>
        public static void Sequence(Component p_anim, UnityEngine.Events.UnityAction<bool> p_action, float p_delay = 0f)
        {
            System.Type l_stepType = p_anim.GetType().GetNestedType("WaitAndExecute", System.Reflection.BindingFlags.NonPublic);
            System.Array l_steps = System.Array.CreateInstance(l_stepType, p_action == null ? 0 : 1);
            if (p_action != null)
            {
                UnityEngine.Events.UnityEvent<bool> l_event = new UnityEngine.Events.UnityEvent<bool>();
                l_event.AddListener(p_action);
                object l_step = System.Activator.CreateInstance(l_stepType);
                SceneWiring.Set(l_step, "doActionList", new List<UnityEngine.Events.UnityEvent<bool>> { l_event });
                SceneWiring.Set(l_step, "delayToplay", p_delay);
                l_steps.SetValue(l_step, 0);
            }
            SceneWiring.Set(p_anim, "m_executeArray", l_steps);
        }

        /// <summary>
        /// A hint window, a hover popup's text, the Stack PC, the inspect view and the trainer battle's intro show and hide by fading
        /// their canvas group in their enable/disable sequence (a popup's in its popup animation; hidden at the start); the inspect
        /// view lays out its panels once its window has come in, and the intro goes 4.5 s after it was called (the scene's animation
        /// events).
        /// </summary>
        public static void ShownBySequence(GameObject p_root)
        {
            List<Solbevio.UI.UIAnimationBehaviour> l_sequences = new List<Solbevio.UI.UIAnimationBehaviour>();
            foreach (Solbevio.UI.HoverHintManager l_hint in p_root.GetComponentsInChildren<Solbevio.UI.HoverHintManager>(true))
            {
                l_sequences.Add(l_hint.m_enableDisableAnimations);
            }
            void Fades(Solbevio.UI.UIAnimationBehaviour p_sequence, GameObject p_panel)
            {
                (p_panel.GetComponent<CanvasGroup>() ?? p_panel.AddComponent<CanvasGroup>()).alpha = 0f;
                p_sequence.entryUiAnimationsList.Add(MenuScene.Fade(p_panel, 0f, 1f));
                p_sequence.leaveUiAnimationsList.Add(MenuScene.Fade(p_panel, 1f, 0f));
            }
            // A popup's animation sits on the screens' manager, which stays active, so that the popup also fades out when its
            // target is turned off.
            Transform l_manager = GameScene.Part("UIManager").transform;
            foreach (Solbevio.UI.HoverPopupTarget l_popup in p_root.GetComponentsInChildren<Solbevio.UI.HoverPopupTarget>(true))
            {
                Solbevio.UI.UIAnimationBehaviour l_animation = SceneWiring.Get<Solbevio.UI.UIAnimationBehaviour>(l_popup, "m_popupAnimation");
                l_animation.transform.SetParent(l_manager, false);
                Fades(l_animation, SceneWiring.Get<Component>(l_popup, "m_popupText").gameObject);
            }
            l_sequences.Add(SceneWiring.Get<Solbevio.UI.UIAnimationBehaviour>(p_root.GetComponentInChildren<Solbevio.StackPcUI>(true), "m_enableDisableAnimations"));
            l_sequences.Add(p_root.GetComponentInChildren<Solbevio.UI.InspectCardUI>(true).EnableDisableAnimations);
            Solbevio.UI.TrainerBattleUI l_intro = p_root.GetComponentInChildren<Solbevio.UI.TrainerBattleUI>(true);
            l_sequences.Add(l_intro.EnableDisableAnimations);
            foreach (Solbevio.UI.UIAnimationBehaviour l_sequence in l_sequences)
            {
                Fades(l_sequence, l_sequence.transform.parent.gameObject);
            }
            Solbevio.UI.InspectCardUI l_inspect = p_root.GetComponentInChildren<Solbevio.UI.InspectCardUI>(true);
            l_inspect.EnableDisableAnimations.OnEntryAnimationsFinished ??= new UnityEngine.Events.UnityEvent<bool>();
            l_inspect.EnableDisableAnimations.OnEntryAnimationsFinished.AddListener(p_finished => l_inspect.EnableProperLayout());
            ExecuteInOrderAnim l_end = SceneWiring.Child("EndIntro", l_intro.transform).AddComponent<ExecuteInOrderAnim>();
            Sequence(l_end, p_finished => l_intro.Hide(), 4.3f);
            l_intro.EnableDisableAnimations.OnEntryAnimationsFinished ??= new UnityEngine.Events.UnityEvent<bool>();
            l_intro.EnableDisableAnimations.OnEntryAnimationsFinished.AddListener(p_finished => l_end.PlayList());
        }

        /// <summary>
        /// The parts of the screen that a tutorial dialog's highlight frames (the scene's list on the UIManager; the
        /// stores add theirs when they open).
        /// </summary>
        public static void HighlightRects()
        {
            Component l_ui = GameScene.Part("UIManager");
            Component l_time = SceneWiring.Get<Component>(l_ui, "m_timeUI");
            Component l_explore = SceneWiring.Get<Component>(l_ui, "m_exploreUI");
            List<Solbevio.UI.HighlightRectReference> l_rects = new List<Solbevio.UI.HighlightRectReference>();
            void Add(Solbevio.SO.HighlightType p_type, Component p_part)
            {
                if (p_part != null && p_part.transform is RectTransform l_rect)
                {
                    l_rects.Add(new Solbevio.UI.HighlightRectReference(p_type, l_rect));
                }
            }
            Add(Solbevio.SO.HighlightType.RECIPE_BOOK, SceneWiring.Get<Component>(l_ui, "m_recipesUI"));
            Add(Solbevio.SO.HighlightType.CLOCK, l_time);
            Add(Solbevio.SO.HighlightType.DAY, SceneWiring.Get<Component>(l_time, "m_currentDayTMP"));
            Add(Solbevio.SO.HighlightType.COMPASS, SceneWiring.Get<Component>(l_explore, "m_exploreButton"));
            Add(Solbevio.SO.HighlightType.BACKPACK, SceneWiring.Get<Component>(l_explore, "m_backpackButton"));
            Add(Solbevio.SO.HighlightType.RETURN_TO_HUB, SceneWiring.Get<Component>(l_explore, "m_returnToHubBtn"));
            SceneWiring.Set(l_ui, "m_highlightRectReferences", l_rects);
        }

        /// <summary>
        /// The pause menu: each button's label is the text inside it, with a Localize of its term (as in the scene);
        /// the quit label's Localize is the one that UIManager switches between quit and save-and-quit.
        /// </summary>
        public static void PauseMenu()
        {
            Component l_ui = GameScene.Part("UIManager");
            Component l_pause = SceneWiring.Get<Component>(l_ui, "m_pauseUI");
            foreach (string l_button in new[] { "Resume", "Stackpedia", "Save", "Options", "MainMenu", "Quit" })
            {
                string l_field = "m_" + char.ToLowerInvariant(l_button[0]) + l_button.Substring(1) + "Button";
                TMPro.TextMeshProUGUI l_label = SceneWiring.Get<UnityEngine.UI.Button>(l_pause, l_field).GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
                Object.DestroyImmediate(SceneWiring.Get<Component>(l_pause, l_field + "Text").gameObject);
                SceneWiring.Set(l_pause, l_field + "Text", l_label);
                SceneSettings.Label(l_label, "Pause/" + l_button);
                if (l_button == "Quit")
                {
                    Object.DestroyImmediate(SceneWiring.Get<Component>(l_pause, "m_quitGameButtonLocalize").gameObject);
                    SceneWiring.Set(l_pause, "m_quitGameButtonLocalize", l_label.GetComponent<I2.Loc.Localize>());
                }
            }
            SceneSettings.Label(SceneWiring.Get<TMPro.TextMeshProUGUI>(l_pause, "m_pauseTitleText"), "Pause/Title");
            Text(l_pause, "m_pauseTitleLocalizedText", "Pause/Title");
            Text(l_pause, "m_confirmBackToMenuLocalizedText", "Pause/ConfirmBackToMenu");
            Text(l_pause, "m_confirmClosingGameLocalizedText", "Pause/ConfirmQuit");
            Text(l_ui, "m_quitText", "Pause/Quit");
            Text(l_ui, "m_quitAndSaveText", "Pause/SaveAndQuit");
        }

        /// <summary>
        /// The exploration screens' texts: the preparation screen's titles, the explore panel's hints and prompts, the
        /// compass's names and the map's route hint (terms of data/Localization/terms-exploration.json).
        /// </summary>
        private static void ExplorationTexts(GameObject p_root)
        {
            Component l_preparation = GameScene.Find(p_root, "PreparationUI");
            foreach (string l_name in new[] { "description", "routeDiscoveredTitle", "startAdventureTitle", "returnToHubTitle", "gameOverTitle",
                "sootRiftTitle", "noAPLeft", "rockSlide", "descriptionGamepad" })
            {
                Text(l_preparation, "m_" + l_name + "LocalizedText", "Exploration/Preparation/" + l_name);
            }
            Component l_explore = GameScene.Find(p_root, "ExploreUI");
            foreach (string l_name in new[] { "newBackpackNoSolbevioHint", "forceReturnToHubHint", "newBackpackNoApHint", "missingRouteCardHint",
                "newReturnToHubPrompt", "newContinueExplorePrompt" })
            {
                Text(l_explore, "m_" + l_name, "Exploration/" + l_name);
            }
            foreach (Solbevio.UI.ExploreButtonUI l_button in p_root.GetComponentsInChildren<Solbevio.UI.ExploreButtonUI>(true))
            {
                Text(l_button, "m_buttonName", "Exploration/Button/Explore");
                Text(l_button, "m_confirmButtonName", "Exploration/Button/Go");
                Text(l_button, "m_keepExploring", "Exploration/Button/KeepExploring");
            }
            foreach (string l_type in new[] { "MapUI", "HoverHintRoute" })
            {
                Component l_hint = GameScene.Find(p_root, l_type);
                Text(l_hint, "m_cardsLocalizedString", "Exploration/Map/Cards");
                Text(l_hint, "m_solbeviosLocalizedString", "Exploration/Map/Solbevios");
            }
            Text(GameScene.Find(p_root, "MapUI"), "m_newEventLocalizedString", "Exploration/Map/NewEvent");
        }

        /// <summary>
        /// Soot's levels as the scene holds them: once soot is unlocked (its tutorial step), corruption starts at once and
        /// Route 4 is corrupted, whose wild Solbevios come out corrupted and where a soot rift opens; the level rises
        /// after two days.
        /// </summary>
        private static void SootLevels()
        {
            Component l_soot = GameScene.Part("SootManager");
            Solbevio.Cards.SootManager.CorruptionLevelConfig l_level = new Solbevio.Cards.SootManager.CorruptionLevelConfig
            {
                DaysToUpgrade = 2,
                CardsTagToCorrupt = Solbevio.SO.CardTag.Solbevio,
                CardsCorruptionChance = 1f,
                CardsTagToDestroy = new List<Solbevio.Cards.SootManager.CardsToDestroy>(),
                CardsToDestroyException = new List<Solbevio.SO.CardDataConfig>(),
            };
            Solbevio.Cards.SootManager.CorruptionLevelConfig l_higher = l_level;
            l_higher.CardsCorruptedGuaranteed = 1;
            SceneWiring.Set(l_soot, "m_badgesToStartCorruption", 0);
            SceneWiring.Set(l_soot, "m_normalRoutesCorruptionLevel", l_level);
            SceneWiring.Set(l_soot, "m_corruptionLevels", new List<Solbevio.Cards.SootManager.CorruptionLevelConfig> { l_level, l_higher });
            SceneWiring.Set(l_soot, "m_corruptionRoutesLevels", new List<Solbevio.Cards.SootManager.CorruptedRoutesConfig>
            {
                new Solbevio.Cards.SootManager.CorruptedRoutesConfig
                {
                    BadgeCount = 0,
                    RouteCountToCorrupt = 1,
                    DayIntervalToCorrupt = 1,
                    PossibleRoutesToCorrupt = new List<Solbevio.SO.RouteDataConfig> { Get<Solbevio.SO.RouteDataConfig>("RTE_Route4") },
                    PossibleSootRifts = new List<Solbevio.SO.CardDataConfig> { Get<Solbevio.SO.CardDataConfig>("CRD_SootRift") },
                },
            });
        }

        /// <summary>
        /// The thunder's warning on a route board: its sprite (sized by the game to the strike's range) and circle, which
        /// go dark until the strike falls.
        /// </summary>
        private static void ThunderWarning()
        {
            Component l_mechanics = GameScene.Part("RouteMechanicsManager");
            SceneWiring.Get<SpriteRenderer>(l_mechanics, "m_thunderWarningSprite").sprite = (Sprite)Assets.Placeholder(typeof(Sprite));
            SceneWiring.Get<SpriteRenderer>(l_mechanics, "m_thunderWarningCircleSPR").sprite = (Sprite)Assets.Placeholder(typeof(Sprite));
            SceneWiring.Set(l_mechanics, "m_initialThunderColor", new Color(1f, 1f, 1f, 0f));
            SceneWiring.Set(l_mechanics, "m_finalThunderColor", Color.black);
            SceneWiring.Set(l_mechanics, "m_appearThunderDuration", 1f);
            SceneWiring.Set(l_mechanics, "m_appearThunderCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        /// <summary>
        /// Sets a localized text field (I2's or the game's LocalizedString) to a term.
        /// </summary>
        public static void Text(Component p_target, string p_field, string p_term)
        {
            System.Reflection.FieldInfo l_field = p_target == null ? null : Assets.FindField(p_target.GetType(), p_field);
            if (l_field == null)
            {
                Debug.LogError("GameData: no text field '" + p_field + "'.");
                return;
            }
            l_field.SetValue(p_target, Assets.Convert(new Newtonsoft.Json.Linq.JValue(p_term), l_field.FieldType, p_field, null));
        }

        /// <summary>
        /// A block set that sets every element, to the given blocked state.
        /// </summary>
        public static Solbevio.SO.BlockElements Blocks(bool p_blocked)
        {
            Solbevio.SO.BlockElements l_blocks = new Solbevio.SO.BlockElements();
            foreach (System.Reflection.FieldInfo l_field in typeof(Solbevio.SO.BlockElements).GetFields(DECLARED))
            {
                if (l_field.FieldType != typeof(bool))
                {
                    continue;
                }
                bool l_isSetter = l_field.Name.StartsWith("<Set");
                // The states read as "enabled" (accessible, on) except the card-hover block.
                bool l_state = l_field.Name.StartsWith("<BlockCardHoverState") ? p_blocked : !p_blocked;
                l_field.SetValue(l_blocks, l_isSetter || l_state);
            }
            return l_blocks;
        }

        /// <summary>
        /// Fills each null reference to a settings asset (a ScriptableObject type of which data/ holds exactly one, or
        /// its DEFAULTS entry) on the components under p_root; debug fields stay empty.
        /// </summary>
        public static void FillSettings(GameObject p_root)
        {
            foreach (Component l_component in p_root.GetComponentsInChildren<Component>(true))
            {
                for (System.Type l_t = l_component.GetType(); l_t != null && l_t.Assembly != typeof(Component).Assembly; l_t = l_t.BaseType)
                {
                    foreach (System.Reflection.FieldInfo l_field in l_t.GetFields(DECLARED))
                    {
                        if (!typeof(ScriptableObject).IsAssignableFrom(l_field.FieldType) || l_field.Name.ToLowerInvariant().Contains("debug")
                            || (!l_field.IsPublic && !l_field.IsDefined(typeof(SerializeField), true)))
                        {
                            continue;
                        }
                        if (l_field.GetValue(l_component) is Object l_set && l_set != null)
                        {
                            continue;
                        }
                        ScriptableObject l_only = Only(l_field.FieldType);
                        if (l_only == null && DEFAULTS.TryGetValue(l_field.FieldType.Name, out string l_default))
                        {
                            l_only = Asset(l_field.FieldType, l_default);
                        }
                        if (l_only != null)
                        {
                            l_field.SetValue(l_component, l_only);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives each renderer without one a material of its own, as the renderers of a scene or prefab have.
        /// </summary>
        public static void Materials(GameObject p_root)
        {
            foreach (Renderer l_renderer in p_root.GetComponentsInChildren<Renderer>(true))
            {
                if (l_renderer.sharedMaterial == null)
                {
                    l_renderer.sharedMaterial = new Material((Shader)null) { name = "Placeholder" };
                }
            }
            // A text's material is its font's, which every text in a scene has.
            foreach (TMPro.TMP_Text l_text in p_root.GetComponentsInChildren<TMPro.TMP_Text>(true))
            {
                if (l_text.fontSharedMaterial == null)
                {
                    l_text.fontSharedMaterial = new Material((Shader)null) { name = "Placeholder Font Material" };
                }
            }
        }

        private static ScriptableObject Only(System.Type p_type)
        {
            ScriptableObject l_found = null;
            foreach (ScriptableObject l_asset in Assets.Loaded)
            {
                if (!p_type.IsInstanceOfType(l_asset))
                {
                    continue;
                }
                if (l_found != null)
                {
                    return null;
                }
                l_found = l_asset;
            }
            return l_found;
        }
    }
}
