// The host's part: builds SCN_Menu, the objects that the menu scene holds: the event system, the camera, the menu
// (MenuUI), the save slots (SaveSlotsUI, 3 UISaveSlot), the options, the prompt, the screen fade, the navigation
// manager, the audio and input managers, and once the persistent SaveHandlerManager that carries the chosen slot.
// The menu's window types are added by name, since the build may still leave them out.
using System.Linq;
using System.Reflection;
using I2.Loc;
using Solbevio.Audio;
using Solbevio.Example.Host;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.Example.Scenes
{
    /// <summary>
    /// Builds the menu scene entirely from code. Components from referenced assemblies are added by
    /// type. The window components (MenuUI, SaveSlotsUI, OptionsUI, Prompt, MenuNavigationManager)
    /// are added through SceneWiring by type name, and their serialized fields are filled by name
    /// with SceneWiring.Set. Buttons whose handlers live on those by-name types reach them through
    /// Call, which uses reflection.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// The order matters. The persistent save handler and the basics come first, with "Menu"
        /// passed so the input manager starts in menu mode. The canvas is filled and wired, and is
        /// activated only at the end.
        /// </summary>
        public static void Build()
        {
            BuildPersistent();
            BuildBasics("Menu");

            // Each window below is a child of this canvas. Later siblings draw over earlier ones,
            // so the creation order below is also the drawing order.
            GameObject l_canvas = SceneWiring.NewObject("Canvas", null, true);
            l_canvas.AddComponent<Canvas>();

            // In drawing order: the menu, the windows over it, the prompt, the fade over all.
            Component l_menu = BuildMenu(l_canvas.transform);
            // Runs after BuildMenu has added all five buttons, including credits. They land at y =
            // 0, -60, -120, -180 and -240 in that order.
            ButtonColumn(l_menu.transform);
            Component l_saveSlots = BuildSaveSlots(l_canvas.transform);
            Component l_options = BuildOptions(l_canvas.transform);
            // These two references can only be set once both windows exist, which is why they come
            // after BuildOptions rather than inside BuildMenu.
            SceneWiring.Set(l_menu, "m_saveSlotsUI", l_saveSlots);
            SceneWiring.Set(l_menu, "m_optionsUI", l_options);
            Component l_prompt = BuildPrompt(l_canvas.transform);
            // Built shown (black, alpha 1) and last, so it covers the whole canvas when the scene
            // opens.
            BuildScreenFade(l_canvas.transform, true);

            // The navigation manager gets references to the same four window components the menu
            // uses, so it and the menu point at identical objects.
            GameObject l_navigation = SceneWiring.Child("MenuNavigationManager", l_canvas.transform, false);
            Component l_navigationManager = SceneWiring.Add(l_navigation, "Solbevio.UI.MenuNavigationManager");
            SceneWiring.Set(l_navigationManager, "m_menuUI", l_menu);
            SceneWiring.Set(l_navigationManager, "m_saveSlotsUI", l_saveSlots);
            SceneWiring.Set(l_navigationManager, "m_optionsUI", l_options);
            SceneWiring.Set(l_navigationManager, "m_promptUI", l_prompt);

            // Runs after every explicit Set, over the whole canvas tree. The options window
            // depends on it for its controls.
            SceneWiring.AutoWire(l_canvas);
            SceneSettings.Menu(l_canvas, l_menu, l_options);
            // Activation comes after all wiring. If the canvas was inactive until now, its
            // components' Awake and OnEnable run only here, with their fields already in place.
            l_canvas.SetActive(true);

            // The scene's intro animation ends by giving the menu its input.
            Call(l_menu, "TriggerMenuAnimations");
        }

        /// <summary>
        /// The save handler lives on an object kept across scenes (PersistentObject), made by the first menu only: the
        /// slot chosen here is the one that the Game scene saves and loads.
        /// </summary>
        public static void BuildPersistent()
        {
            // Returning to the menu from another scene finds the existing handler, so only one
            // PersistentObject carrying the chosen slot ever exists.
            if (SaveHandlerManager.Instance != null)
            {
                return;
            }
            GameObject l_go = SceneWiring.NewObject("PersistentManagers");
            l_go.AddComponent<PersistentObject>();
            l_go.AddComponent<SaveHandlerManager>();
            // Activated only after both components are added.
            l_go.SetActive(true);
        }

        /// <summary>
        /// What every scene holds: the UI event system, the main camera, the audio and the input managers.
        /// </summary>
        public static void BuildBasics(string p_sceneName)
        {
            // The input module is added before the object is activated, so the event system starts
            // with its UI actions already bound.
            GameObject l_events = SceneWiring.NewObject("EventSystem");
            l_events.AddComponent<EventSystem>();
            UIInputModule(l_events);
            l_events.SetActive(true);

            GameObject l_camera = SceneWiring.NewObject("Main Camera");
            // The MainCamera tag is what Camera.main looks up.
            l_camera.tag = "MainCamera";
            Camera l_cam = l_camera.AddComponent<Camera>();
            l_cam.orthographic = true;
            // An orthographic size of 5 shows 10 world units vertically. Placed at z -10, the
            // camera sees content at z 0.
            l_cam.orthographicSize = 5f;
            l_camera.transform.position = new Vector3(0f, 0f, -10f);
            l_camera.SetActive(true);

            GameObject l_audio = SceneWiring.NewObject("AudioManager");
            AudioManager l_audioManager = l_audio.AddComponent<AudioManager>();
            // FirstOrDefault takes whichever config Assets lists first. If none exists, the field
            // is set to null.
            SceneWiring.Set(l_audioManager, "m_audioConfig", Assets.All<GeneralAudioConfig>().FirstOrDefault());
            l_audioManager.CanPlayAnyAudio = true;
            l_audioManager.CanPlayMusic = true;
            SceneSettings.Basics(l_audioManager);
            SceneWiring.AutoWire(l_audio);
            l_audio.SetActive(true);

            GameObject l_input = SceneWiring.NewObject("InputManager");
            InputManager l_inputManager = l_input.AddComponent<InputManager>();
            // Exact, case-sensitive comparison. Only the scene name "Menu" puts the input manager
            // in menu mode; any other name, "menu" included, does not.
            SceneWiring.Set(l_inputManager, "m_inMenu", p_sceneName == "Menu");
            SceneWiring.Set(l_inputManager, "m_enableGamepad", true);
            l_input.SetActive(true);
        }

        /// <summary>
        /// A menu's buttons (the selectables among its children) in a column, top to bottom in their order, as the
        /// scene's vertical layout places them; navigation goes from one to the next.
        /// </summary>
        public static void ButtonColumn(Transform p_menu)
        {
            // Only direct children are visited, in sibling order. Each selectable takes the next
            // slot 60 units lower. Other children keep their positions and take no slot, so
            // selectables at sibling indices 0, 2 and 3 get y 0, -60 and -120.
            float l_y = 0f;
            foreach (Transform l_child in p_menu)
            {
                if (l_child.GetComponent<Selectable>() != null)
                {
                    l_child.localPosition = new Vector3(0f, l_y, 0f);
                    l_y -= 60f;
                }
            }
        }

        /// <summary>
        /// The event system's input module, with the game's actions asset: its UI navigate and submit actions move the
        /// selection and press the selected button.
        /// </summary>
        private static void UIInputModule(GameObject p_events)
        {
            // Each event system gets its own GameplayInputs instance. The module is given that
            // instance's asset, and the move and submit references point into it.
            GameplayInputs l_inputs = new GameplayInputs();
            UnityEngine.InputSystem.UI.InputSystemUIInputModule l_module = p_events.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
            l_module.actionsAsset = l_inputs.asset;
            l_module.move = UnityEngine.InputSystem.InputActionReference.Create(l_inputs.UINavigation.Navigate);
            l_module.submit = UnityEngine.InputSystem.InputActionReference.Create(l_inputs.UINavigation.Submit);
        }

        private static Component BuildMenu(Transform p_canvas)
        {
            GameObject l_go = SceneWiring.Child("MenuUI", p_canvas);
            // The CanvasGroup is handed to MenuUI as m_canvasGroup. Unlike the other windows, its
            // alpha is left at the default, so the menu starts visible.
            CanvasGroup l_group = l_go.AddComponent<CanvasGroup>();
            Component l_menu = SceneWiring.Add(l_go, "Solbevio.UI.MenuUI");
            SceneWiring.Set(l_menu, "m_canvasGroup", l_group);
            SceneWiring.Set(l_menu, "m_isMenu", true);
            // Opaque mid grey (0.5, 0.5, 0.5).
            SceneWiring.Set(l_menu, "m_blockedButtonColor", new Color(0.5f, 0.5f, 0.5f, 1f));
            SceneWiring.Set(l_menu, "m_steamUrl", "https://store.example/solbevio");
            SceneWiring.Set(l_menu, "m_discordUrl", "https://support.example/invite");

            // All four buttons are children of MenuUI, so ButtonColumn stacks them in this order:
            // new game, load, options, quit.
            Button l_new = NewButton(l_go.transform, "NewGameButton", out TextMeshProUGUI l_newText);
            Button l_load = NewButton(l_go.transform, "LoadGameButton", out TextMeshProUGUI l_loadText);
            Button l_opts = NewButton(l_go.transform, "OptionsButton", out TextMeshProUGUI l_optsText);
            Button l_quit = NewButton(l_go.transform, "QuitButton", out TextMeshProUGUI l_quitText);
            SceneWiring.Set(l_menu, "m_newGameButton", l_new);
            SceneWiring.Set(l_menu, "m_loadGameButton", l_load);
            SceneWiring.Set(l_menu, "m_optionsButton", l_opts);
            SceneWiring.Set(l_menu, "m_quitButton", l_quit);
            // The new game button is the menu's main selectable, the first of the column.
            SceneWiring.Set(l_menu, "m_mainSelectable", l_new);
            SceneWiring.Set(l_menu, "m_newGameButtonText", l_newText);
            SceneWiring.Set(l_menu, "m_loadGameButtonText", l_loadText);
            SceneWiring.Set(l_menu, "m_optionsButtonText", l_optsText);
            SceneWiring.Set(l_menu, "m_quitButtonText", l_quitText);

            // The scene wires a credits button to GoToCredits.
            NewButton(l_go.transform, "CreditsButton", out TextMeshProUGUI l_creditsText).onClick.AddListener(() => Call(l_menu, "GoToCredits"));
            // The credits button has no MenuUI field. It is labelled here and reaches GoToCredits
            // only through its click listener.
            SceneSettings.Label(l_creditsText, "Menu/Credits");

            // These are key-based localized strings of the I2 type, stored for MenuUI to resolve.
            // The button texts themselves are created empty.
            SceneWiring.Set(l_menu, "m_newGameButtonLocalizedText", new LocalizedString("Menu/NewGame"));
            SceneWiring.Set(l_menu, "m_loadGameButtonLocalizedText", new LocalizedString("Menu/LoadGame"));
            SceneWiring.Set(l_menu, "m_optionsButtonLocalizedText", new LocalizedString("Menu/Options"));
            SceneWiring.Set(l_menu, "m_quitButtonLocalizedText", new LocalizedString("Menu/Quit"));
            SceneWiring.Set(l_menu, "m_versionLocalizedText", new LocalizedString("Menu/Version"));
            SceneWiring.Set(l_menu, "m_signText1LocalizedText", new LocalizedString("Menu/Sign1"));
            SceneWiring.Set(l_menu, "m_signText2LocalizedText", new LocalizedString("Menu/Sign2"));
            SceneWiring.Set(l_menu, "m_overrideSaveLocalizedText", new LocalizedString("Menu/OverrideSave"));
            return l_menu;
        }

        private static Component BuildSaveSlots(Transform p_canvas)
        {
            GameObject l_go = SceneWiring.Child("SaveSlotsUI", p_canvas);
            CanvasGroup l_group = l_go.AddComponent<CanvasGroup>();
            // Alpha 0 hides the window at start. This matches FadeAnimation, which starts in the
            // LEAVE state.
            l_group.alpha = 0f;
            Component l_window = SceneWiring.Add(l_go, "Solbevio.UI.SaveSlotsUI");
            SceneWiring.Set(l_window, "m_canvasGroup", l_group);
            SceneWiring.Set(l_window, "m_isMenu", true);
            SceneWiring.Set(l_window, "m_enableDisableAnimations", FadeAnimation(l_go, "EnableDisableAnimations"));
            SceneWiring.Set(l_window, "m_newGameTitleLocalized", new LocalizedString("SaveSlots/NewGameTitle"));
            SceneWiring.Set(l_window, "m_loadGameTitleLocalized", new LocalizedString("SaveSlots/LoadGameTitle"));
            SceneWiring.Set(l_window, "m_overrideSaveLocalizedText", new LocalizedString("Menu/OverrideSave"));
            // The title text starts empty. The two localized titles above are kept on the window
            // for the new game and load game cases.
            SceneWiring.Set(l_window, "m_titleText", NewText(l_go.transform, "TitleText", ""));

            Button l_back = NewButton(l_go.transform, "BackToMenuButton", out TextMeshProUGUI l_backText);
            SceneSettings.Label(l_backText, "Menu/Back");
            SceneWiring.Set(l_window, "m_backToMenuButton", l_back);

            // With no catalogue in the data, a blank one is created and registered, so the slots
            // still get a non-null catalogue and a warning is logged.
            StackpediaCatalogueConfig l_catalogue = Assets.All<StackpediaCatalogueConfig>().FirstOrDefault();
            if (l_catalogue == null)
            {
                Debug.LogWarning("MenuScene: no StackpediaCatalogueConfig in the data; the slots use an empty one.");
                l_catalogue = ScriptableObject.CreateInstance<StackpediaCatalogueConfig>();
                l_catalogue.name = "StackpediaCatalogue";
                Assets.Add(l_catalogue);
            }
            // Three slots. Index i fills the field "m_saveSlot" + (i + 1) + "Button", so i = 0
            // gives m_saveSlot1Button and i = 2 gives m_saveSlot3Button.
            for (int i = 0; i < 3; i++)
            {
                UISaveSlot l_slot = BuildSaveSlot(l_go.transform, i, l_catalogue);
                SceneWiring.Set(l_window, "m_saveSlot" + (i + 1) + "Button", l_slot);
                if (i == 0)
                {
                    // Reads back the slot button that BuildSaveSlot stored in m_slotButton, so the
                    // first slot's button becomes the window's main selectable.
                    SceneWiring.Set(l_window, "m_mainSelectable", SceneWiring.Get<Button>(l_slot, "m_slotButton"));
                }
            }
            return l_window;
        }

        private static UISaveSlot BuildSaveSlot(Transform p_parent, int p_index, StackpediaCatalogueConfig p_catalogue)
        {
            // Objects are named from 1: index 0 becomes SaveSlot1.
            GameObject l_go = SceneWiring.Child("SaveSlot" + (p_index + 1), p_parent);
            UISaveSlot l_slot = l_go.AddComponent<UISaveSlot>();
            // The slot button's text is discarded; the slot number goes in SlotIndexText instead.
            Button l_slotButton = NewButton(l_go.transform, "SlotButton", out _);
            SceneWiring.Set(l_slot, "m_slotButton", l_slotButton);
            // The audio player sits on the slot button's object, not on the slot itself.
            SceneWiring.Set(l_slot, "m_uiAudioPlayer", l_slotButton.gameObject.AddComponent<UIAudioPlayer>());
            SceneWiring.Set(l_slot, "m_slotIndexText", NewText(l_go.transform, "SlotIndexText", ""));
            SceneWiring.Set(l_slot, "m_stackpediaCatalogue", p_catalogue);

            // Both layouts are built and passed to the slot; only the code that uses them decides
            // which one shows.
            GameObject l_filled = SceneWiring.Child("FilledLayout", l_go.transform);
            SceneWiring.Set(l_slot, "m_filledLayout", l_filled);
            // GetTranslation runs once, at build time. These labels hold the text of the language
            // current when the scene is built, unlike the localized string fields elsewhere.
            SceneWiring.Set(l_slot, "m_currentDayTMP", NewText(l_filled.transform, "CurrentDay", LocalizationManager.GetTranslation("SaveSlots/Day")));
            SceneWiring.Set(l_slot, "m_seenSolbeviosTMP", NewText(l_filled.transform, "Seen", LocalizationManager.GetTranslation("SaveSlots/Seen")));
            SceneWiring.Set(l_slot, "m_capturedSolbeviosTMP", NewText(l_filled.transform, "Captured", LocalizationManager.GetTranslation("SaveSlots/Captured")));
            SceneWiring.Set(l_slot, "m_playerBadgesTMP", NewText(l_filled.transform, "PlayerBadges", ""));
            SceneWiring.Set(l_slot, "m_totalBadgesTMP", NewText(l_filled.transform, "TotalBadges", ""));

            GameObject l_free = SceneWiring.Child("FreeLayout", l_go.transform);
            // The empty-slot label is set through SceneSettings.Label by key, like the other
            // labels.
            SceneSettings.Label(NewText(l_free.transform, "EmptyText", ""), "SaveSlots/Empty");
            SceneWiring.Set(l_slot, "m_freeLayout", l_free);

            Button l_load = NewButton(l_go.transform, "LoadSaveButton", out TextMeshProUGUI l_loadText);
            SceneSettings.Label(l_loadText, "Menu/LoadGame");
            SceneWiring.Set(l_slot, "m_loadSaveButton", l_load);
            return l_slot;
        }

        /// <summary>
        /// The options window: its many controls come from AutoWire; its fonts are blank font assets; it starts hidden.
        /// </summary>
        public static Component BuildOptions(Transform p_canvas)
        {
            // Same hidden start and fade setup as the save slots window.
            GameObject l_go = SceneWiring.Child("OptionsUI", p_canvas);
            CanvasGroup l_group = l_go.AddComponent<CanvasGroup>();
            l_group.alpha = 0f;
            Component l_options = SceneWiring.Add(l_go, "Solbevio.UI.OptionsUI");
            SceneWiring.Set(l_options, "m_canvasGroup", l_group);
            SceneWiring.Set(l_options, "m_isMenu", true);
            SceneWiring.Set(l_options, "m_enableDisableAnimations", FadeAnimation(l_go, "EnableDisableAnimations"));
            // Two font families. For "comico" this asks for FNT_comico_Master, FNT_comico_1 and
            // FNT_comico_2, and fills m_comicoMasterFont and m_comicoFontTypeArray.
            foreach (string l_family in new[] { "comico", "patrick" })
            {
                TMP_FontAsset l_master = Font("FNT_" + l_family + "_Master");
                TMP_FontAsset[] l_variants = { Font("FNT_" + l_family + "_1"), Font("FNT_" + l_family + "_2") };
                // The fallback is added only to an empty table. When Font returns the same
                // registered master on a later build, the first variant is not appended again.
                if (l_master.fallbackFontAssetTable.Count == 0)
                {
                    l_master.fallbackFontAssetTable.Add(l_variants[0]);
                }
                SceneWiring.Set(l_options, "m_" + l_family + "MasterFont", l_master);
                SceneWiring.Set(l_options, "m_" + l_family + "FontTypeArray", l_variants);
            }
            return l_options;
        }

        // A font asset from the data, or a blank one made once under that name.
        private static TMP_FontAsset Font(string p_name)
        {
            // Looked up by name first; a blank asset is created and registered only on a miss.
            TMP_FontAsset l_font = Assets.Get<TMP_FontAsset>(p_name);
            if (l_font == null)
            {
                l_font = ScriptableObject.CreateInstance<TMP_FontAsset>();
                l_font.name = p_name;
                Assets.Add(l_font);
            }
            return l_font;
        }

        /// <summary>
        /// The shared yes/no prompt (hidden; its answer buttons call Confirm and Cancel, as the scene wires them).
        /// </summary>
        public static Component BuildPrompt(Transform p_canvas)
        {
            GameObject l_go = SceneWiring.Child("Prompt", p_canvas);
            CanvasGroup l_group = l_go.AddComponent<CanvasGroup>();
            // Hidden at start. Its fade is driven by m_appearAnim rather than
            // m_enableDisableAnimations.
            l_group.alpha = 0f;
            Component l_prompt = SceneWiring.Add(l_go, "Solbevio.UI.Prompt");
            SceneWiring.Set(l_prompt, "m_canvasGroup", l_group);
            SceneWiring.Set(l_prompt, "m_appearAnim", FadeAnimation(l_go, "AppearAnim"));
            SceneWiring.Set(l_prompt, "m_textTMP", NewText(l_go.transform, "Text", ""));

            Button l_confirm = NewButton(l_go.transform, "ConfirmButton", out TextMeshProUGUI l_confirmText);
            Button l_cancel = NewButton(l_go.transform, "CancelButton", out TextMeshProUGUI l_cancelText);
            // Prompt is added by name, so these listeners reach Confirm and Cancel through Call's
            // reflection lookup.
            l_confirm.onClick.AddListener(() => Call(l_prompt, "Confirm"));
            l_cancel.onClick.AddListener(() => Call(l_prompt, "Cancel"));
            SceneWiring.Set(l_prompt, "m_confirmButton", l_confirm);
            SceneWiring.Set(l_prompt, "m_cancelButton", l_cancel);
            SceneWiring.Set(l_prompt, "m_confirmButtonTMP", l_confirmText);
            SceneWiring.Set(l_prompt, "m_cancelButtonTMP", l_cancelText);
            // Each answer button gets its own CanvasGroup for the prompt to fade or block
            // separately.
            SceneWiring.Set(l_prompt, "m_confirmBTNCanvasGroup", l_confirm.gameObject.AddComponent<CanvasGroup>());
            SceneWiring.Set(l_prompt, "m_cancelBTNCanvasGroup", l_cancel.gameObject.AddComponent<CanvasGroup>());
            // The cost group is a child of the confirm button and starts inactive. Icon and text
            // are created inside it.
            GameObject l_cost = SceneWiring.Child("ConfirmCostGroup", l_confirm.transform);
            l_cost.SetActive(false);
            SceneWiring.Set(l_prompt, "m_confirmCostGroup", l_cost);
            SceneWiring.Set(l_prompt, "m_confirmCostIcon", SceneWiring.Child("ConfirmCostIcon", l_cost.transform).AddComponent<Image>());
            SceneWiring.Set(l_prompt, "m_confirmCostTMP", NewText(l_cost.transform, "ConfirmCostText", ""));

            // These labels use the Adaptors LocalizedString type, not the I2 one stored on the
            // menu and save slot windows.
            SceneWiring.Set(l_prompt, "m_yes", new Adaptors.LocalizedString("Prompt/Yes"));
            SceneWiring.Set(l_prompt, "m_no", new Adaptors.LocalizedString("Prompt/No"));
            SceneWiring.Set(l_prompt, "m_confirm", new Adaptors.LocalizedString("Prompt/Confirm"));
            SceneWiring.Set(l_prompt, "m_cancel", new Adaptors.LocalizedString("Prompt/Cancel"));
            return l_prompt;
        }

        /// <summary>
        /// The full-screen fade: black (shown) at the start of a scene that fades in, with its loading text.
        /// </summary>
        public static UIScreenFade BuildScreenFade(Transform p_canvas, bool p_startShown)
        {
            GameObject l_go = SceneWiring.Child("UIScreenFade", p_canvas);
            UIScreenFade l_fade = l_go.AddComponent<UIScreenFade>();
            GameObject l_image = SceneWiring.Child("FadeImage", l_go.transform);
            CanvasGroup l_group = l_image.AddComponent<CanvasGroup>();
            l_image.AddComponent<Image>().color = Color.black;
            // Alpha and active state follow the same flag. A fade built hidden starts inactive at
            // alpha 0, with empty text instead of the loading translation.
            l_group.alpha = p_startShown ? 1f : 0f;
            l_image.SetActive(p_startShown);
            SceneWiring.Set(l_fade, "m_fadeImage", l_group);
            SceneWiring.Set(l_fade, "m_text", NewText(l_image.transform, "Text", p_startShown ? LocalizationManager.GetTranslation("UI/Loading") : ""));
            SceneWiring.Set(l_fade, "m_loadingImage", SceneWiring.Child("LoadingImage", l_image.transform).AddComponent<Image>());
            GameObject l_autoSave = SceneWiring.Child("AutoSaveText", l_image.transform);
            // The autosave label is built but kept inactive.
            SceneSettings.Label(NewText(l_autoSave.transform, "Text", ""), "UI/AutoSave");
            l_autoSave.SetActive(false);
            SceneWiring.Set(l_fade, "m_autoSaveText", l_autoSave);
            // Stored as localized strings so the fade can set its own text later, separate from
            // the fixed initial text above.
            SceneWiring.Set(l_fade, "m_loadingText", new Adaptors.LocalizedString("UI/Loading"));
            SceneWiring.Set(l_fade, "m_clickToContinueText", new Adaptors.LocalizedString("UI/PressAnyButton"));
            return l_fade;
        }

        /// <summary>
        /// A window's show/hide animation: fades the object's CanvasGroup in (entry) and out (leave).
        /// </summary>
        public static UIAnimationBehaviour FadeAnimation(GameObject p_target, string p_name)
        {
            // The animation component sits on a child named p_name, while its fades act on
            // p_target itself.
            UIAnimationBehaviour l_anim = SceneWiring.Child(p_name, p_target.transform).AddComponent<UIAnimationBehaviour>();
            // Starting in LEAVE matches windows built at alpha 0, so the first transition is an
            // entry.
            l_anim.m_currentState = UIAnimationType.LEAVE;
            l_anim.entryUiAnimationsList.Add(Fade(p_target, 0f, 1f));
            l_anim.leaveUiAnimationsList.Add(Fade(p_target, 1f, 0f));
            return l_anim;
        }

        /// <summary>
        /// Alpha runs from p_from to p_to over 0.2 seconds of unscaled time, so it still plays when
        /// Time.timeScale is 0.
        /// </summary>
        public static ObjectAnimation Fade(GameObject p_target, float p_from, float p_to)
        {
            return new ObjectAnimation
            {
                element = p_target,
                useUnscaledTime = true,
                shouldFade = true,
                startAlpha = p_from,
                finalAlpha = p_to,
                fadeAnimationTime = 0.2f,
                fadeAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)),
            };
        }

        public static Button NewButton(Transform p_parent, string p_name, out TextMeshProUGUI p_text)
        {
            GameObject l_go = SceneWiring.Child(p_name, p_parent);
            // The Image gives the button a graphic to draw and receive raycasts.
            l_go.AddComponent<Image>();
            Button l_button = l_go.AddComponent<Button>();
            // Every button's label is a child named "Text", created empty; callers set it or pass
            // it on through the out parameter.
            p_text = NewText(l_go.transform, "Text", "");
            return l_button;
        }

        public static TextMeshProUGUI NewText(Transform p_parent, string p_name, string p_text)
        {
            // The text object is a new child named p_name under p_parent.
            TextMeshProUGUI l_text = SceneWiring.Child(p_name, p_parent).AddComponent<TextMeshProUGUI>();
            l_text.text = p_text;
            return l_text;
        }

        // A method that the scene wires to a button or an animation event, on a component added by name.
        public static void Call(Component p_component, string p_method)
        {
            // Only parameterless instance methods are matched, public or non-public. A null
            // component, a missing name or an overload that takes arguments all end in the error
            // log below. Private methods declared only on a base type are not found by this
            // lookup.
            MethodInfo l_method = p_component == null ? null : p_component.GetType().GetMethod(p_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (l_method == null)
            {
                Debug.LogError("MenuScene: no " + p_method + "() on " + (p_component == null ? "null" : p_component.GetType().Name) + ".");
                return;
            }
            // Any return value is discarded. An exception thrown by the called method reaches the
            // caller wrapped in a TargetInvocationException.
            l_method.Invoke(p_component, null);
        }
    }
}
