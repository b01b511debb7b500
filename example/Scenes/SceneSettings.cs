// The host's part: what the scenes hold for saving, options, time, camera and audio: the autosave indicator, the day
// banner's and the clock's settings, the camera's speeds and the board backgrounds it is dragged by, the options'
// labels and the UI scale, the music and ambience emitters, the click sounds, the reset-save button, the wishlist
// window's texts, the wind and the letterboxing.
using System.Collections.Generic;
using FMODUnity;
using Solbevio.Audio;
using Solbevio.Example.Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Example.Scenes
{
    public static class SceneSettings
    {
        private const string CLICK_SOUND = "event:/UI/Click";

        /// <summary>
        /// What the menu scene holds besides its windows: the game's localization manager (the options' language
        /// buttons use it), the options' labels, the UI scale, the click sounds and the title music.
        /// </summary>
        public static void Menu(GameObject p_canvas, Component p_menu, Component p_options)
        {
            SceneWiring.Add(SceneWiring.Child("LocalizationManager", p_canvas.transform, false), "Solbevio.Localization.LocalizationManager");
            Options(p_options);
            UIScale(p_canvas);
            SceneWiring.Set(p_menu, "m_clickAudio", Sound(CLICK_SOUND));
            ClickSounds(p_canvas);
            foreach (UIAudioPlayer l_player in p_canvas.GetComponentsInChildren<UIAudioPlayer>(true))
            {
                SceneWiring.Set(l_player, "m_isMenu", true);
            }
            StudioEventEmitter l_title = SceneWiring.Child("TitleMusic", p_canvas.transform, false).AddComponent<StudioEventEmitter>();
            l_title.EventReference = Sound("event:/Music/TITLE");
            l_title.PlayEvent = EmitterGameEvent.ObjectStart;
        }

        /// <summary>
        /// What the Game scene holds for these jobs, set before the scene wakes.
        /// </summary>
        public static void Game(GameObject p_root)
        {
            AutoSaveIndicator();
            DayBanner();
            IntroTimeKeys();
            Camera();
            SceneWiring.Set(GameScene.Part("BoardManager"), "m_timeInputsSound", Sound("event:/UI/TimeInputs"));
            Options(GameScene.Find(p_root, "OptionsUI"));
            UIScale(GameScene.Part("UIManager").gameObject);
            UISounds(p_root);
            ClickSounds(p_root);
            ResetSaveButton();
            Wishlist();
            Wind(p_root);
        }

        /// <summary>
        /// What every scene holds: the audio manager's music and ambience emitters, one per id, on its own object,
        /// and the camera's letterboxing to the game's aspect ratio.
        /// </summary>
        public static void Basics(AudioManager p_audio)
        {
            UnityEngine.Camera.main.gameObject.AddComponent<AspectRatioEnforcer>();
            List<MusicReference> l_music = new List<MusicReference>();
            foreach (MusicID l_id in System.Enum.GetValues(typeof(MusicID)))
            {
                if (l_id != MusicID.NONE)
                {
                    l_music.Add(new MusicReference { id = l_id, emitter = Emitter(p_audio, "event:/Music/" + l_id) });
                }
            }
            List<AmbienceReference> l_ambience = new List<AmbienceReference>();
            foreach (AmbienceID l_id in System.Enum.GetValues(typeof(AmbienceID)))
            {
                if (l_id != AmbienceID.NONE)
                {
                    l_ambience.Add(new AmbienceReference { id = l_id, emitter = Emitter(p_audio, "event:/Ambience/" + l_id) });
                }
            }
            SceneWiring.Set(p_audio, "m_musicReferences", l_music);
            SceneWiring.Set(p_audio, "m_ambienceReferences", l_ambience);
        }

        private static StudioEventEmitter Emitter(Component p_owner, string p_path)
        {
            StudioEventEmitter l_emitter = SceneWiring.Child(p_path.Substring(7).Replace('/', '_'), p_owner.transform, false).AddComponent<StudioEventEmitter>();
            l_emitter.EventReference = Sound(p_path);
            return l_emitter;
        }

        private static EventReference Sound(string p_path) => new EventReference { Path = p_path };

        // Each of the scene's buttons has its audio player (the compass's is its button's); the dialog windows sound as
        // they open, go on and close.
        private static void UISounds(GameObject p_root)
        {
            foreach (Button l_button in p_root.GetComponentsInChildren<Button>(true))
            {
                if (l_button.GetComponent<UIAudioPlayer>() == null)
                {
                    l_button.gameObject.AddComponent<UIAudioPlayer>();
                }
            }
            foreach (Solbevio.UI.ExploreButtonUI l_compass in p_root.GetComponentsInChildren<Solbevio.UI.ExploreButtonUI>(true))
            {
                SceneWiring.Set(l_compass, "m_audioPlayer", SceneWiring.Get<Button>(l_compass, "m_exploreButton").GetComponent<UIAudioPlayer>());
            }
            foreach (Solbevio.UI.DialogUI l_dialog in p_root.GetComponentsInChildren<Solbevio.UI.DialogUI>(true))
            {
                SceneWiring.Set(l_dialog, "m_appearSound", Sound("event:/UI/DialogAppear"));
                SceneWiring.Set(l_dialog, "m_disappearSound", Sound("event:/UI/DialogDisappear"));
                SceneWiring.Set(l_dialog, "m_nextSound", Sound("event:/UI/DialogNext"));
            }
        }

        // Every UI button's audio player clicks.
        private static void ClickSounds(GameObject p_root)
        {
            foreach (UIAudioPlayer l_player in p_root.GetComponentsInChildren<UIAudioPlayer>(true))
            {
                SceneWiring.Set(l_player, "m_clickSound", Sound(CLICK_SOUND));
            }
        }

        /// <summary>
        /// The options window's yes/no, language and window-mode labels.
        /// </summary>
        private static void Options(Component p_options)
        {
            if (p_options == null)
            {
                return;
            }
            GameData.Text(p_options, "m_yesLocalizedText", "UI/Yes");
            GameData.Text(p_options, "m_noLocalizedText", "UI/No");
            GameData.Text(p_options, "m_currentLanguageLocalizedText", "Options/CurrentLanguage");
            List<Solbevio.UI.FullscreenModeLocalization> l_modes = new List<Solbevio.UI.FullscreenModeLocalization>();
            foreach (FullScreenMode l_mode in new[] { FullScreenMode.FullScreenWindow, FullScreenMode.ExclusiveFullScreen, FullScreenMode.Windowed })
            {
                Solbevio.UI.FullscreenModeLocalization l_entry = new Solbevio.UI.FullscreenModeLocalization { Mode = l_mode };
                l_entry.LocalizedName = new I2.Loc.LocalizedString("Options/" + l_mode);
                l_modes.Add(l_entry);
            }
            SceneWiring.Set(p_options, "m_fullscreenModeLocalizations", l_modes);
        }

        // The screens' root scales with the player's UI scale setting.
        private static void UIScale(GameObject p_screens)
        {
            Component l_scale = p_screens.AddComponent<Solbevio.Utilities.UserSetUIScale>();
            SceneWiring.Set(l_scale, "m_uiToScale", p_screens.transform);
            SceneWiring.Set(l_scale, "m_minMaxScale", new Vector2(1f, 1.5f));
        }

        // The autosave indicator: its text, hidden until an autosave.
        private static void AutoSaveIndicator()
        {
            GameObject l_indicator = SceneWiring.Get<GameObject>(GameScene.Part("UIManager"), "m_autoSaveUI");
            Label(MenuScene.NewText(l_indicator.transform, "Text", ""), "UI/AutoSave");
            l_indicator.SetActive(false);
        }

        /// <summary>
        /// The day banner's text and timing. It sits first in the canvas, so it wakes (and hears the day's start)
        /// before the explore panel's wake hides it.
        /// </summary>
        private static void DayBanner()
        {
            Component l_banner = GameScene.Part("ScreenText");
            l_banner.transform.SetSiblingIndex(0);
            GameData.Text(l_banner, "m_newNewDayText", "UI/NewDay");
            GameData.Text(l_banner, "m_newEventText", "UI/NewEvent");
            SceneWiring.Set(l_banner, "m_dayTextDisplayTime", 3f);
            SceneWiring.Set(l_banner, "m_dayWithEventTextDisplayTime", 4f);
            SceneWiring.Set(l_banner, "m_fadeInTime", 0.5f);
            SceneWiring.Set(l_banner, "m_fadeOutTime", 0.5f);
            SceneWiring.Set(l_banner, "m_mediumFontSize", 60f);
            GameObject l_event = SceneWiring.Get<GameObject>(l_banner, "m_eventText");
            Label(MenuScene.NewText(l_event.transform, "Text", ""), "UI/NewEvent");
            l_event.SetActive(false);
            SceneWiring.Get<GameObject>(l_banner, "m_eventImage").SetActive(false);
        }

        // Through the intro the time keys (pause, fast forward) are locked; the intro's last step unlocks them.
        private static void IntroTimeKeys()
        {
            Solbevio.SO.BlockElements l_intro = SceneWiring.Get<Solbevio.SO.BlockElements>(GameScene.Part("TutorialManager"), "currentBlocks");
            l_intro.TimePauseKeyState = false;
            l_intro.FastForwardKeyState = false;
        }

        /// <summary>
        /// The camera's pan and zoom speeds, and each board's background on the Drag layer, behind the cards, by
        /// which the player drags the view.
        /// </summary>
        private static void Camera()
        {
            Component l_camera = GameScene.Part("CameraBehaviour");
            SceneWiring.Set(l_camera, "m_moveKeyboardSpeed", 8f);
            SceneWiring.Set(l_camera, "m_zoomIntensity", 1f);
            SceneWiring.Set(l_camera, "m_zoomIntensityMidifierGamepad", 1f);
            foreach (string l_board in new[] { "m_hubBoard", "m_routeBoardA", "m_routeBoardB" })
            {
                Transform l_parent = SceneWiring.Get<Component>(GameScene.Part("BoardManager"), l_board).transform;
                GameObject l_background = SceneWiring.Child("Background", l_parent, false);
                l_background.layer = LayerMask.NameToLayer("Drag");
                l_background.transform.localPosition = new Vector3(0f, 0f, 10f);
                l_background.AddComponent<SpriteRenderer>();
                l_background.AddComponent<BoxCollider2D>().size = new Vector2(60f, 40f);
            }
        }

        // The pause menu's reset-save button (scene-wired to UIManager.GameMenuResetSave).
        private static void ResetSaveButton()
        {
            Component l_pause = SceneWiring.Get<Component>(GameScene.Part("UIManager"), "m_pauseUI");
            Button l_button = MenuScene.NewButton(l_pause.transform, "ResetSaveButton", out TextMeshProUGUI l_text);
            Label(l_text, "Pause/ResetSave");
            l_button.onClick.AddListener(() => Solbevio.UI.UIManager.Instance.GameMenuResetSave());
        }

        // The wishlist window's links, its buttons' labels and its title.
        private static void Wishlist()
        {
            Component l_wishlist = SceneWiring.Get<Component>(GameScene.Part("UIManager"), "m_wishlistUI");
            SceneWiring.Set(l_wishlist, "m_steamUrl", "https://store.example/solbevio");
            SceneWiring.Set(l_wishlist, "m_discordUrl", "https://support.example/invite");
            GameData.Text(l_wishlist, "m_confirmBackToMenuLocalizedText", "Pause/ConfirmBackToMenu");
            Label(MenuScene.NewText(l_wishlist.transform, "TitleText", ""), "Wishlist/Title");
            foreach (string l_button in new[] { "KeepPlaying", "MainMenu", "Discord", "Steam" })
            {
                Button l_control = SceneWiring.Get<Button>(l_wishlist, "m_" + char.ToLowerInvariant(l_button[0]) + l_button.Substring(1) + "Button");
                Label(l_control.GetComponentInChildren<TextMeshProUGUI>(true), "Wishlist/" + l_button);
            }
        }

        // A label that follows the language, as the scene's Localize components do.
        public static void Label(TextMeshProUGUI p_text, string p_term)
        {
            p_text.text = I2.Loc.LocalizationManager.GetTranslation(p_term);
            p_text.gameObject.AddComponent<I2.Loc.Localize>().mTerm = p_term;
        }

        // The wind over the boards: its material and its line particles.
        private static void Wind(GameObject p_root)
        {
            GameObject l_go = SceneWiring.Child("Wind", p_root.transform, false);
            Component l_wind = SceneWiring.Add(l_go, "Solbevio.VFX.WindController");
            SceneWiring.Set(l_wind, "m_windMaterial", new Material((Shader)null) { name = "Wind" });
            SceneWiring.Set(l_wind, "m_windLines", SceneWiring.Child("WindLines", l_go.transform, false).AddComponent<ParticleSystem>());
            SceneWiring.Set(l_wind, "m_windCurveLines", SceneWiring.Child("WindCurveLines", l_go.transform, false).AddComponent<ParticleSystem>());
        }
    }
}
