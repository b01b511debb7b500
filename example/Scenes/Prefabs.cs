// The host's part: the prefabs that the game instantiates (cards, packs, tasks, the parts that card tags add), built
// as a prefab asset would hold them: inactive GameObject trees kept across scene loads, with their components and
// children wired, the 2D colliders on the layers that the drag and stack code queries.
using System;
using System.Collections.Generic;
using System.Reflection;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Example.Host;
using UnityEngine;

namespace Solbevio.Example.Scenes
{
    public static class Prefabs
    {
        /// <summary>
        /// Card size in world units: the colliders that drag, stack and push test.
        /// </summary>
        private static readonly Vector2 CARD_SIZE = new Vector2(1.4f, 2f);

        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static GameObject s_holder;
        private static readonly Dictionary<string, GameObject> s_built = new Dictionary<string, GameObject>();

        public static GameObject Get(string p_name) => s_built.TryGetValue(p_name, out GameObject l_go) ? l_go : null;

        public static T Get<T>(string p_name) where T : Component => Get(p_name)?.GetComponent<T>();

        /// <summary>
        /// The named layers that the game's code asks for by name.
        /// </summary>
        public static void FillLayers()
        {
            SetLayer(8, "CardDrag");
            SetLayer(9, "Drag");
            SetLayer(10, "Card");
            SetLayer(11, "Combat");
            SetLayer(12, "Wall");
        }

        private static void SetLayer(int p_index, string p_name)
        {
            if (LayerMask.NameToLayer(p_name) < 0)
            {
                LayerMask.LayerNames[p_index] = p_name;
            }
        }

        /// <summary>
        /// Builds every prefab once (after the data is loaded) and registers each by name.
        /// </summary>
        public static void Build()
        {
            if (s_holder != null)
            {
                return;
            }
            FillLayers();
            s_holder = new GameObject("Prefabs");
            s_holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(s_holder);

            // The arena first: a creature card's fighter holds it.
            Register("PRF_CombatArena", MakeArena());
            Register("PRF_Card", MakeCard("PRF_Card", false));
            Register("PRF_BattleCard", MakeCard("PRF_BattleCard", true));
            Register("PRF_StackaCard", MakeCard("PRF_StackaCard", true));
            Register("PRF_Pack", MakePack());
            Register("PRF_Trainer", MakeTrainer("PRF_Trainer"));
            Register("PRF_Gym", MakeTrainer("PRF_Gym"));
            Register("PRF_Trader", MakeSimple("PRF_Trader", typeof(Trader)));
            TraderSettings(Get<Trader>("PRF_Trader"));
            Register("PRF_House", MakeHouse());
            Register("PRF_RouteBlock", MakeSimple("PRF_RouteBlock", typeof(RouteBlock)));
            Register("PRF_Mission", MakeSimple("PRF_Mission", typeof(Mission)));
            Register("PRF_Equipment", MakeSimple("PRF_Equipment", typeof(Equipment)));
            Register("PRF_Storage", MakeSimple("PRF_Storage", typeof(Storage)));
            Register("PRF_Radio", MakeSimple("PRF_Radio", typeof(RadioComponent)));
            Register("PRF_Tent", MakeTent());
            Register("PRF_CardTask", MakeSimple("PRF_CardTask", typeof(CardTask), true));
            GameData.Ref(Get<CardTask>("PRF_CardTask"), "m_missionCardDataConfig", "CRD_Mission");
            Register("PRF_CaptureTask", MakeSimple("PRF_CaptureTask", typeof(CaptureTask), true));
            CaptureDevices(Get<CaptureTask>("PRF_CaptureTask"));
            Register("PRF_StoreUI", MakeStoreUI());
        }

        private static void Register(string p_name, GameObject p_prefab)
        {
            s_built[p_name] = p_prefab;
            Assets.RegisterPrefab(p_name, p_prefab);
        }

        private static GameObject Root(string p_name, bool p_ui = false)
        {
            GameObject l_go = p_ui ? new GameObject(p_name, typeof(RectTransform)) : new GameObject(p_name);
            l_go.transform.SetParent(s_holder.transform, false);
            return l_go;
        }

        /// <summary>
        /// A trader's design: its stock, the game time it takes to restock, and its offer and out-of-stock texts.
        /// </summary>
        private static void TraderSettings(Trader p_trader)
        {
            SceneWiring.Set(p_trader, "m_maxStock", 3);
            SceneWiring.Set(p_trader, "m_timeToRestock", 120f);
            SceneWiring.Set(p_trader, "m_offerDescription", new Solbevio.Adaptors.LocalizedString("Trader/Offer"));
            SceneWiring.Set(p_trader, "m_outOfStock", new Solbevio.Adaptors.LocalizedString("Trader/OutOfStock"));
        }

        /// <summary>
        /// A house's slot: hovering is on, and its background covers the card's middle, where a click on a resident
        /// takes it out of the house.
        /// </summary>
        private static void HouseSlot(HouseSlotGraphic p_slot)
        {
            SpriteRenderer l_bg = SceneWiring.Get<SpriteRenderer>(p_slot, "m_bg");
            l_bg.drawMode = SpriteDrawMode.Sliced;
            l_bg.size = new Vector2(1f, 1f);
            SceneWiring.Set(p_slot, "m_isHoverEnabled", true);
        }

        /// <summary>
        /// A card: the body (push collider, rigidbody, behaviours) on the root, the drag and stack collider on a child
        /// in "CardDrag", the art on a "Graphics" child (the card scales it on enable), the fighter on its own child.
        /// </summary>
        private static GameObject MakeCard(string p_name, bool p_battle)
        {
            GameObject l_root = BoardBody(p_name, out BoxCollider2D l_body, out BoxCollider2D l_dragCollider);
            Stackable l_stackable = l_dragCollider.gameObject.AddComponent<Stackable>();

            GameObject l_graphics = Child("Graphics", l_root);
            CardGraphics l_cardGraphics = l_graphics.AddComponent<CardGraphics>();
            SceneWiring.Set(l_cardGraphics, "m_cardObject", Child("CardObject", l_graphics));
            // A house card shows one slot per resident (the data's houses have one).
            GameObject l_houseSlots = Child("HouseSlots", l_graphics);
            SceneWiring.Set(l_cardGraphics, "m_houseSlotGraphicsParent", l_houseSlots);
            SceneWiring.Set(l_cardGraphics, "HouseSlotGraphics", new List<HouseSlotGraphic> { Child("HouseSlot", l_houseSlots).AddComponent<HouseSlotGraphic>() });

            // The pop-ups over the card (damage, level up...): the first one, inactive, is the one the others copy.
            PopUpBehavior l_popUps = Child("PopUps", l_graphics).AddComponent<PopUpBehavior>();
            GameObject l_popUp = Child("PopUp", l_popUps.gameObject);
            SceneWiring.Set(l_popUps, "m_popUps", new List<PopUp> { l_popUp.AddComponent<PopUp>() });
            l_popUp.SetActive(false);

            Card l_card = l_root.AddComponent<Card>();
            Draggable l_draggable = l_root.AddComponent<Draggable>();
            CardCollision l_collision = l_root.AddComponent<CardCollision>();
            foreach (string l_type in new[] { "TransformAnimator", "CardAudioPlayer", "CardSootBehavior", "EquipmentBehavior",
                         "RouteMechanicsBehavior", "CardWobbleEffectBehaviour", "CardHoldFeedbackBehaviour" })
            {
                SceneWiring.Add(l_root, l_type);
            }
            if (p_battle)
            {
                // A creature: its abilities on the card, its fighter (combat collider, triggers, movement, status
                // effects, graphics) on a child.
                // The passive ability that soot gives a corrupted creature.
                Component l_abilities = SceneWiring.Add(l_root, "AbilityBehaviour");
                GameData.Ref(l_abilities, "m_sootAbility", "ABL_Soot");
                AbilitySlots(l_abilities);
                GameObject l_fighterGo = Child("Fighter", l_root);
                l_fighterGo.layer = LayerMask.NameToLayer("Combat");
                l_fighterGo.AddComponent<BoxCollider2D>().size = CARD_SIZE;
                Fighter l_fighter = l_fighterGo.AddComponent<Fighter>();
                Fighter(l_fighter, l_root);
                foreach (string l_type in new[] { "TriggerBehaviour", "CombatGraphics", "StatusEffectBehavior" })
                {
                    SceneWiring.Add(l_fighterGo, l_type);
                }
                // A wild creature chases the nearest fighter it finds on the Combat layer.
                SceneWiring.Set(SceneWiring.Add(l_fighterGo, "MovementBehaviour"), "m_targetLayer", (LayerMask)LayerMask.GetMask("Combat"));
                // The knocked-out stars turn around a pivot; the controller sizes them from the first star.
                Component l_unconscious = SceneWiring.Add(l_fighterGo, "UnconsciousController");
                GameObject l_pivot = Child("PivotStars", l_fighterGo);
                SceneWiring.Set(l_unconscious, "m_pivotStarts", l_pivot.transform);
                SceneWiring.Set(l_unconscious, "m_stars", new List<Transform> { Child("Star", l_pivot).transform });
            }

            SceneWiring.Set(l_draggable, "m_collider2D", l_dragCollider);
            SceneWiring.Set(l_stackable, "m_collider", l_dragCollider);
            SceneWiring.Set(l_collision, "m_collider", l_body);
            SceneWiring.Set(l_card, "m_layer", (LayerMask)LayerMask.GetMask("CardDrag"));
            SceneWiring.Set(l_collision, "m_collisionLayer", (LayerMask)LayerMask.GetMask("Card", "Wall"));
            SceneWiring.Set(l_stackable, "m_offsetFromParent", -0.4f);
            SceneWiring.Set(l_stackable, "m_followParentDelay", 0.05f);
            SceneWiring.Set(l_stackable, "m_maxStackSize", 30);
            SceneWiring.Set(l_draggable, "m_dragDepth", -1f);
            GameData.Ref(l_card, "m_inactiveStackDataConfig", "STK_Inactive");
            GameData.Ref(l_stackable, "m_solbevioStackDataConfig", "STK_Solbevio");
            GameData.Ref(l_stackable, "m_inactiveStackDataConfig", "STK_Inactive");
            GameData.Ref(l_cardGraphics, "m_greyCardBase", "CBS_Grey");
            GameData.Ref(l_cardGraphics, "m_redCardBase", "CBS_Red");
            GameData.Ref(l_cardGraphics, "m_originalCardBase", "CBS_Default");
            // An idea card's name follows this title.
            GameData.Text(l_cardGraphics, "m_newBlueprintTitle", "Cards/Blueprint/Title");
            Finish(l_root);
            HouseSlot(l_cardGraphics.HouseSlotGraphics[0]);
            if (p_battle)
            {
                DefeatAnimations(l_root.GetComponentInChildren<Fighter>(true));
                AbilityButtons(l_root, l_graphics, l_root.GetComponentInChildren<Fighter>(true));
            }
            return l_root;
        }

        /// <summary>
        /// A creature's two active-ability buttons, under the card's art below the card; in combat they move under
        /// the fighter. Each button is a round sprite that the pointer hovers and clicks, with its icon, its
        /// cooldown fill and its "play" mark.
        /// </summary>
        private static void AbilityButtons(GameObject p_card, GameObject p_graphics, Fighter p_fighter)
        {
            GameObject l_parent = Child("ActiveAbilities", p_graphics);
            ActiveAbilityGraphicsManager l_manager = l_parent.AddComponent<ActiveAbilityGraphicsManager>();
            SceneWiring.Set(l_manager, "m_normalLayer", "Card");
            SceneWiring.Set(l_manager, "m_abilityBehaviour", p_card.GetComponent<AbilityBehaviour>());
            SceneWiring.Set(l_manager, "m_stackable", p_card.GetComponentInChildren<Stackable>(true));
            SceneWiring.Set(l_manager, "m_cardParent", p_graphics.transform);
            SceneWiring.Set(l_manager, "m_combatParent", p_fighter.transform);
            SceneWiring.Set(l_manager, "m_appearCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            SceneWiring.Set(l_manager, "m_parentDefaultPosition", new Vector2(0f, -1.3f));
            SceneWiring.Set(l_manager, "m_childEnabledDefaultPosition", Vector2.zero);
            SceneWiring.Set(l_manager, "m_childInCombatPosition", Vector2.zero);
            SceneWiring.Set(l_manager, "m_childHidePosition", new Vector2(0f, 0.5f));
            for (int i = 1; i <= 2; i++)
            {
                GameObject l_go = Child("AbilityButton" + i, l_parent);
                ActiveAbilityCardButton l_button = l_go.AddComponent<ActiveAbilityCardButton>();
                l_button.slot = i == 1 ? AbilitySlot.ACTIVE_1 : AbilitySlot.ACTIVE_2;
                SpriteRenderer l_round = Child("Button", l_go).AddComponent<SpriteRenderer>();
                l_round.drawMode = SpriteDrawMode.Sliced;
                l_round.size = new Vector2(0.6f, 0.6f);
                SceneWiring.Set(l_button, "m_button", l_round);
                SceneWiring.Set(l_button, "m_hoverTarget", l_round);
                SpriteRenderer l_icon = Child("Icon", l_go).AddComponent<SpriteRenderer>();
                SceneWiring.Set(l_button, "m_abilityIcon", l_icon);
                SceneWiring.Set(l_button, "m_iconSprite", l_icon);
                SceneWiring.Set(l_button, "m_fillSprite", Child("Fill", l_go).AddComponent<SpriteRenderer>());
                SceneWiring.Set(l_button, "m_playIMG", Child("Play", l_go).AddComponent<SpriteRenderer>());
                SceneWiring.Set(l_button, "m_activeColor", Color.white);
                SceneWiring.Set(l_button, "m_disableColor", Color.gray);
                SceneWiring.Set(l_manager, i == 1 ? "m_button1" : "m_button2", l_button);
            }
            SceneWiring.AutoWire(l_parent);
            GameData.Materials(l_parent);
        }

        /// <summary>
        /// A creature equips as many skills and abilities as the inspect view has slots for (two of each); one more to
        /// learn asks which to forget.
        /// </summary>
        private static void AbilitySlots(Component p_abilities)
        {
            SceneWiring.Set(p_abilities, "EquippedActiveAbilityMaxAmount", 2);
            SceneWiring.Set(p_abilities, "EquippedPassiveAbilityMaxAmount", 2);
        }

        /// <summary>
        /// The knock-out's slump (on either side of the arena) takes half a second, as an animation does: the arena
        /// stays while the winner's strike returns to its place.
        /// </summary>
        private static void DefeatAnimations(Fighter p_fighter)
        {
            foreach (string l_field in new[] { "m_defeatLeftSideAnim", "m_defeatRightSideAnim" })
            {
                SceneWiring.Get<Solbevio.ObjectAnimationBehaviour>(p_fighter, l_field).entryUiAnimationsList.Add(new Solbevio.ObjectAnimation
                {
                    useGameTime = true,
                    shouldScale = true,
                    scaleAnimationTime = 0.5f,
                    scaleAnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f),
                });
            }
        }

        /// <summary>
        /// A fighter's design: the card it moves, the arena it opens, the fighters it looks for (on "Combat") and the
        /// pace of its turns and attacks.
        /// </summary>
        private static void Fighter(Fighter p_fighter, GameObject p_card)
        {
            CombatArena l_arena = Get<CombatArena>("PRF_CombatArena");
            SceneWiring.Set(p_fighter, "m_cardT", p_card.transform);
            SceneWiring.Set(p_fighter, "m_combatArenaPrefab", l_arena);
            SceneWiring.Set(p_fighter, "m_stackaArenaPrefab", l_arena);
            SceneWiring.Set(p_fighter, "m_combatLayer", (LayerMask)LayerMask.GetMask("Combat"));
            SceneWiring.Set(p_fighter, "m_combatStartOffset", new Vector2(0.5f, 0.5f));
            SceneWiring.Set(p_fighter, "m_combatSpeedMultiplier", 1f);
            SceneWiring.Set(p_fighter, "m_rivalCriticalChanceModifier", 0.5f);
            SceneWiring.Set(p_fighter, "m_attackAnticipationTime", 0.2f);
            SceneWiring.Set(p_fighter, "m_attackTime", 0.1f);
            SceneWiring.Set(p_fighter, "m_attackReturnTime", 0.2f);
            SceneWiring.Set(p_fighter, "m_timingToFinishAttack", 0.1f);
            SceneWiring.Set(p_fighter, "m_opponentContactOffset", 1f);
        }

        /// <summary>
        /// The capture task's design: the devices of data/ (cards tagged CaptureDevice) with their catch time, and the pace
        /// of its progress circle.
        /// </summary>
        private static void CaptureDevices(CaptureTask p_task)
        {
            Type l_deviceType = typeof(CaptureTask).GetNestedType("CaptureDevice", BindingFlags.NonPublic);
            List<Solbevio.SO.CardDataConfig> l_devices = new List<Solbevio.SO.CardDataConfig>();
            foreach (ScriptableObject l_asset in Assets.Loaded)
            {
                if (l_asset is Solbevio.SO.CardDataConfig l_config && l_config.Tag.HasFlag(Solbevio.SO.CardTag.CaptureDevice))
                {
                    l_devices.Add(l_config);
                }
            }
            Array l_array = Array.CreateInstance(l_deviceType, l_devices.Count);
            for (int i = 0; i < l_devices.Count; i++)
            {
                object l_device = Activator.CreateInstance(l_deviceType);
                SceneWiring.Set(l_device, "name", l_devices[i].name);
                SceneWiring.Set(l_device, "device", l_devices[i]);
                SceneWiring.Set(l_device, "catchTime", CATCH_TIME);
                l_array.SetValue(l_device, i);
            }
            SceneWiring.Set(p_task, "m_captureDevices", l_array);
            SceneWiring.Set(p_task, "m_minMaxFillValue", new Vector2(0f, 1f));
            SceneWiring.Set(p_task, "m_rotationCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
        }

        /// <summary>
        /// Seconds of game time that a capture device takes to capture.
        /// </summary>
        private const float CATCH_TIME = 3f;

        private static GameObject MakePack()
        {
            GameObject l_root = BoardBody("PRF_Pack", out BoxCollider2D l_body, out BoxCollider2D l_dragCollider);

            Pack l_pack = l_root.AddComponent<Pack>();
            Draggable l_draggable = l_root.AddComponent<Draggable>();
            CardCollision l_collision = l_root.AddComponent<CardCollision>();
            SceneWiring.Add(l_root, "CardAudioPlayer");
            SceneWiring.Add(l_root, "CardWobbleEffectBehaviour");
            Child("Graphics", l_root).AddComponent<PackGraphics>();

            SceneWiring.Set(l_draggable, "m_collider2D", l_dragCollider);
            SceneWiring.Set(l_collision, "m_collider", l_body);
            SceneWiring.Set(l_collision, "m_collisionLayer", (LayerMask)LayerMask.GetMask("Card", "Wall"));
            SceneWiring.Set(l_draggable, "m_dragDepth", -1f);
            GameData.Ref(l_pack, "m_missionCard", "CRD_Mission");
            SceneWiring.Set(l_pack, "m_createCardMinOffset", 0.5f);
            SceneWiring.Set(l_pack, "m_createCardMaxOffset", 2f);
            SceneWiring.Set(l_pack, "m_clickTimeLimit", 0.3f);
            SceneWiring.Set(l_pack, "m_clickDisambiguationDistance", 0.2f);
            Finish(l_root);
            return l_root;
        }

        /// <summary>
        /// The tent (where captured Solbevios go when the team is full): a board object that the player drags and
        /// clicks as a pack, with its body and drag colliders.
        /// </summary>
        private static GameObject MakeTent()
        {
            GameObject l_root = BoardBody("PRF_Tent", out BoxCollider2D l_body, out BoxCollider2D l_dragCollider);

            Tent l_tent = l_root.AddComponent<Tent>();
            Draggable l_draggable = l_root.AddComponent<Draggable>();
            CardCollision l_collision = l_root.AddComponent<CardCollision>();
            SceneWiring.Add(l_root, "CardWobbleEffectBehaviour");
            SceneWiring.Set(l_draggable, "m_collider2D", l_dragCollider);
            SceneWiring.Set(l_collision, "m_collider", l_body);
            SceneWiring.Set(l_collision, "m_collisionLayer", (LayerMask)LayerMask.GetMask("Card", "Wall"));
            SceneWiring.Set(l_draggable, "m_dragDepth", -1f);
            // A release within this time of the grab is a click (it opens the Stack PC), as on a pack.
            SceneWiring.Set(l_tent, "m_clickTimeLimit", 0.3f);
            Finish(l_root);
            return l_root;
        }

        private static GameObject MakeArena()
        {
            GameObject l_root = Root("PRF_CombatArena");
            l_root.tag = "CombatArena";
            l_root.layer = LayerMask.NameToLayer("Card");
            // The arena's area (what other arenas keep clear of) and its border art, sized to hold two cards side by side;
            // the ally's place on the left, the enemy's on the right.
            CircleCollider2D l_area = l_root.AddComponent<CircleCollider2D>();
            l_area.radius = 2f;
            CombatArena l_arena = l_root.AddComponent<CombatArena>();
            SpriteRenderer l_borders = Child("Borders", l_root).AddComponent<SpriteRenderer>();
            l_borders.size = new Vector2(4f, 3f);
            GameObject l_ally = Child("AllyPosition", l_root);
            l_ally.transform.localPosition = new Vector3(-1f, 0f, 0f);
            // A second ally place behind the first, for a second creature that joins the battle.
            GameObject l_secondAlly = Child("AllyPosition2", l_root);
            l_secondAlly.transform.localPosition = new Vector3(-2.5f, 0f, 0f);
            GameObject l_enemy = Child("EnemyPosition", l_root);
            l_enemy.transform.localPosition = new Vector3(1f, 0f, 0f);
            SceneWiring.Set(l_arena, "m_circleCollider2D", l_area);
            SceneWiring.Set(l_arena, "m_dragCollider2D", l_area);
            SceneWiring.Set(l_arena, "m_arenaBordersSR", l_borders);
            SceneWiring.Set(l_arena, "m_allyPosition", new List<Transform> { l_ally.transform, l_secondAlly.transform });
            SceneWiring.Set(l_arena, "m_enemyPosition", l_enemy.transform);
            SceneWiring.Set(l_arena, "m_moveToCombatArenaCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Finish(l_root);
            return l_root;
        }

        // A store's page in the stores window: the store (PackStore, read from the page's root) with its drop area (the
        // StoreDroppable on the page, so a card let go over any part of it lands on the store), and its graphics on a
        // child. The store and its graphics share the page's title (with the Localize that the graphics set) and
        // price texts. A prefab holds no scene screen, so the store's ExploreUI stays empty.
        private static GameObject MakeStoreUI()
        {
            GameObject l_root = Root("PRF_StoreUI", true);
            GameObject l_graphics = new GameObject("Graphics", typeof(RectTransform));
            l_graphics.transform.SetParent(l_root.transform, false);
            Component l_storeGraphics = SceneWiring.Add(l_graphics, "PackStoreUIGraphics");
            GameObject l_titleGo = new GameObject("TitleTMP", typeof(RectTransform));
            l_titleGo.transform.SetParent(l_graphics.transform, false);
            TMPro.TextMeshProUGUI l_title = l_titleGo.AddComponent<TMPro.TextMeshProUGUI>();
            GameObject l_costGo = new GameObject("CostTMP", typeof(RectTransform));
            l_costGo.transform.SetParent(l_graphics.transform, false);
            TMPro.TextMeshProUGUI l_cost = l_costGo.AddComponent<TMPro.TextMeshProUGUI>();
            SceneWiring.Set(l_storeGraphics, "m_titleText", l_title);
            SceneWiring.Set(l_storeGraphics, "m_titleLocalize", l_titleGo.AddComponent<I2.Loc.Localize>());
            SceneWiring.Set(l_storeGraphics, "m_priceText", l_cost);
            PackStore l_store = l_root.AddComponent<PackStore>();
            SceneWiring.Set(l_store, "m_storeDroppable", l_root.AddComponent<StoreDroppable>());
            SceneWiring.Set(l_store, "m_titleTMP", l_title);
            SceneWiring.Set(l_store, "m_costTMP", l_cost);
            // One page serves both kinds of store: the drop area takes coins on a buying store and sellable cards on
            // the sell store (its Setup sets which), and the store pays for either.
            SceneWiring.Set(l_store, "m_acceptMoney", true);
            SceneWiring.Set(l_store, "m_acceptSellable", true);
            GameData.Ref(l_store, "m_sellStoreConfig", "STR_Sell");
            Finish(l_root);
            UnityEngine.Object.DestroyImmediate(SceneWiring.Get<Component>(l_store, "m_exploreUI").gameObject);
            SceneWiring.Set(l_store, "m_exploreUI", null);
            return l_root;
        }

        // A house: one link line (house to resident) per slot of the data's houses.
        private static GameObject MakeHouse()
        {
            GameObject l_root = Root("PRF_House");
            TeamMemberHouse l_house = l_root.AddComponent<TeamMemberHouse>();
            SceneWiring.Set(l_house, "m_linkLines", new List<LineRenderer> { Child("LinkLine", l_root).AddComponent<LineRenderer>() });
            Finish(l_root);
            return l_root;
        }

        // A trainer (or a gym): one link line (trainer to team member) under its lines' parent; the code clones more
        // from it as the team grows.
        private static GameObject MakeTrainer(string p_name)
        {
            GameObject l_root = Root(p_name);
            Trainer l_trainer = l_root.AddComponent<Trainer>();
            GameObject l_lines = Child("LinkLines", l_root);
            SceneWiring.Set(l_trainer, "m_linkLinesParent", l_lines.transform);
            SceneWiring.Set(l_trainer, "m_linkLines", new List<LineRenderer> { Child("LinkLine", l_lines).AddComponent<LineRenderer>() });
            Finish(l_root);
            return l_root;
        }

        private static GameObject MakeSimple(string p_name, Type p_type, bool p_ui = false)
        {
            GameObject l_root = Root(p_name, p_ui);
            l_root.AddComponent(p_type);
            Finish(l_root);
            return l_root;
        }

        /// <summary>
        /// What a card, a pack and the tent share: the body (push collider, rigidbody) on the root in "Card", the drag and
        /// stack collider on a "Drag" child in "CardDrag".
        /// </summary>
        private static GameObject BoardBody(string p_name, out BoxCollider2D p_body, out BoxCollider2D p_dragCollider)
        {
            GameObject l_root = Root(p_name);
            l_root.layer = LayerMask.NameToLayer("Card");
            l_root.AddComponent<Rigidbody2D>().linearDamping = 10f;
            p_body = l_root.AddComponent<BoxCollider2D>();
            p_body.size = CARD_SIZE;

            GameObject l_drag = Child("Drag", l_root);
            l_drag.layer = LayerMask.NameToLayer("CardDrag");
            p_dragCollider = l_drag.AddComponent<BoxCollider2D>();
            p_dragCollider.size = CARD_SIZE;
            return l_root;
        }

        private static GameObject Child(string p_name, GameObject p_parent)
        {
            GameObject l_go = new GameObject(p_name);
            l_go.transform.SetParent(p_parent.transform, false);
            return l_go;
        }

        /// <summary>
        /// Points each null reference at the part of this prefab that has its type, then lets the scene wiring make the
        /// rest (art, texts, animations) and fills the data settings.
        /// </summary>
        private static void Finish(GameObject p_root)
        {
            WireLocal(p_root);
            List<Component> l_own = new List<Component>(p_root.GetComponentsInChildren<Component>(true));
            SceneWiring.AutoWire(p_root);
            Rewire(p_root, l_own);
            GameData.FillSettings(p_root);
            GameData.Materials(p_root);
        }

        public static void WireLocal(GameObject p_root)
        {
            Component[] l_parts = p_root.GetComponentsInChildren<Component>(true);
            foreach (Component l_component in l_parts)
            {
                for (Type l_t = l_component.GetType(); l_t != null && l_t.Assembly != typeof(Component).Assembly; l_t = l_t.BaseType)
                {
                    foreach (FieldInfo l_field in l_t.GetFields(DECLARED))
                    {
                        if (l_field.IsInitOnly || (!l_field.IsPublic && !l_field.IsDefined(typeof(SerializeField), true)))
                        {
                            continue;
                        }
                        if (!typeof(Component).IsAssignableFrom(l_field.FieldType) || l_field.GetValue(l_component) is UnityEngine.Object l_set && l_set != null)
                        {
                            continue;
                        }
                        Component l_found = Find(l_parts, l_field.FieldType, l_component.gameObject);
                        if (l_found != null)
                        {
                            l_field.SetValue(l_component, l_found);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The parts that AutoWire made for references to this prefab's own parts (a card's Draggable, Fighter...) are
        /// dropped: those references point at the prefab's own part.
        /// </summary>
        private static void Rewire(GameObject p_root, List<Component> p_own)
        {
            Component[] l_own = p_own.ToArray();
            HashSet<GameObject> l_made = new HashSet<GameObject>();
            foreach (Component l_component in p_root.GetComponentsInChildren<Component>(true))
            {
                for (Type l_t = l_component.GetType(); l_t != null && l_t.Assembly != typeof(Component).Assembly; l_t = l_t.BaseType)
                {
                    foreach (FieldInfo l_field in l_t.GetFields(DECLARED))
                    {
                        if (!typeof(Component).IsAssignableFrom(l_field.FieldType) || typeof(Transform).IsAssignableFrom(l_field.FieldType)
                            || !(l_field.GetValue(l_component) is Component l_value) || p_own.Contains(l_value))
                        {
                            continue;
                        }
                        Component l_found = Find(l_own, l_field.FieldType, l_component.gameObject);
                        if (l_found != null && l_found.GetType() == l_value.GetType())
                        {
                            l_field.SetValue(l_component, l_found);
                            l_made.Add(l_value.gameObject);
                        }
                    }
                }
            }
            foreach (GameObject l_go in l_made)
            {
                UnityEngine.Object.DestroyImmediate(l_go);
            }
        }

        // The part of that type on the same object first, then anywhere in the prefab (the root's first).
        private static Component Find(Component[] p_parts, Type p_type, GameObject p_near)
        {
            Component l_any = null;
            foreach (Component l_part in p_parts)
            {
                if (!p_type.IsInstanceOfType(l_part) || l_part is Transform)
                {
                    continue;
                }
                if (l_part.gameObject == p_near)
                {
                    return l_part;
                }
                l_any ??= l_part;
            }
            return l_any;
        }
    }
}
