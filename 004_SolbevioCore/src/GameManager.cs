/*
 * Drives the game session's lifecycle as a scene singleton. On wake it sets cursor confinement,
 * passes the no-save flag to the save manager, and either loads the save and waits for a key press
 * or, in event mode, marks the game loaded at once. After base startup it subscribes to
 * save-error, quit, reset and save events. It hooks the GameTime end-of-day event to throttled
 * autosaves and clears shared static flags when disabled.
 */
using System.Collections;
using System.Diagnostics;

using TMPro;

using Solbevio.Adaptors;
using LocalizedString = Solbevio.Adaptors.LocalizedString;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;

using UnityEngine;
using UnityEngine.SceneManagement;

using I2.Loc;

using System;

namespace Solbevio.Core
{
    public class GameManager : Singleton<GameManager>
    {
        [SerializeField] private bool m_debugMode = default;
        [SerializeField] private bool m_shortcuts = default;
        [SerializeField] private bool m_demoMode = default;
        /// <summary>
        /// When true, OnAwake skips loading the save and the key-press wait, and sets
        /// IS_GAME_LOADED straight away.
        /// </summary>
        [SerializeField] private bool m_eventMode = default;
        /// <summary>
        /// Copied into SaveHandlerManager in OnAwake, before LoadCoroutine is started.
        /// </summary>
        [SerializeField] private bool m_noSaveMode = default;

        [Header("AutoSave")]
        [SerializeField] private bool m_autoSaveEnabled = true;
        /// <summary>
        /// Number of end-of-day events per autosave; with 2, day one is skipped and day two saves.
        /// </summary>
        [SerializeField] private int m_autoSaveInterval = 2;

        public bool IsDebugMode => m_debugMode;
        public bool IsShortcutsEnabled => m_shortcuts;
        public bool IsDemoMode => m_demoMode;
        public bool IsEventMode => m_eventMode;

        [Header("References")]
        [SerializeField] private BoardManager m_boardManager = default;

        [Header("Localization")]
        [SerializeField] private LocalizedString m_yesText = default;
        [SerializeField] private LocalizedString m_notText = default;
        [SerializeField] private LocalizedString m_saveErrorText = default;

        /// <summary>
        /// Handle of the running autosave; while it is non-null, further end-of-day events are
        /// ignored so autosaves never overlap.
        /// </summary>
        private Coroutine l_autoSaveCoroutine = default;
        /// <summary>
        /// End-of-day events counted since the last autosave; reset to zero when an autosave runs.
        /// </summary>
        private int m_saveCounter = 0;

        /// <summary>
        /// Set by the any-key listener and polled each frame by LoadCoroutine.
        /// </summary>
        private bool l_pressedAnyKeyLoad = false;

        protected override void OnAwake()
        {
            base.OnAwake();

            // The cursor is confined only in exclusive fullscreen; every other mode leaves it
            // free.
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
            }

            Singleton<SaveHandlerManager>.Instance.noSaveMode = m_noSaveMode;

            if (m_eventMode == false)
            {
                StartCoroutine(LoadCoroutine());
            }
            else
            {
                Singleton<UIScreenFade>.Instance.FadeOut(float.MinValue);
                IsSaveLoading.IS_GAME_LOADED = true;
            }
        }

        protected override IEnumerator Start()
        {
            // Subscriptions run only after the base Start has finished.
            yield return base.Start();

            SaveErrorLogger.OnSaveError += SaveError;
            Singleton<UIManager>.Instance.OnQuitGame += QuitGame;
            Singleton<UIManager>.Instance.OnResetSave += ResetSave;
            Singleton<UIManager>.Instance.OnSave += Save;
        }

        private void SaveError()
        {
            // The localized error text is used as a format string, and the last save time fills
            // its placeholder.
            string l_text = string.Format(m_saveErrorText.ToString(), Singleton<SaveHandlerManager>.Instance.GetLastSaveTime());

            Singleton<Prompt>.Instance.SetTexts(l_text, m_yesText, m_notText);

            // Yes opens the report flow and reloads the scene; No only hides the prompt.
            Singleton<Prompt>.Instance.SetCallbacks(RestartGameAndSendReport, () =>
            {
                Singleton<Prompt>.Instance.Hide(true);
            });

            Singleton<Prompt>.Instance.Show();
        }

        private void RestartGameAndSendReport()
        {
            string l_folderPath = SaveErrorLogger.FOLDER;

            // Slashes are converted to backslashes for Explorer before the log folder is opened,
            // then a support page opens and the active scene reloads.
            Process.Start("explorer.exe", l_folderPath.Replace("/", "\\"));
            Application.OpenURL("https://support.example/invite");
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            return;
        }

        /// <summary>
        /// Static flags outlive scene reloads, so they are reset here; assigning null also drops
        /// every OnSaveError subscriber, not just this one.
        /// </summary>
        private void OnDisable()
        {
            IsExploring.EXPLORING = false;
            IsExploring.CORRUPTED = false;
            IsExploring.PURIFICATION_STARTED = false;
            IsExploring.SOOT_RIFT = false;
            IsExploring.SOOT_RIFT_DEFAULT = false;
            IsExploring.ENTERING_RIFT = false;
            IsExploring.LEAVING_RIFT = false;
            IsAnimating.IS_ANIMATING = false;
            IsReceivingXpOrEvolving.ResetAll();
            IsMenuOpen.MENU_OPEN = false;
            IsInDialog.IN_DIALOG = false;
            IsMapOpen.MAP_OPEN = false;
            IsPauseEnabled.PAUSE_ENABLED = false;
            IsPauseEnabled.FORCE_RETURN_TO_HUB = false;
            IsPauseEnabled.PROMPT_ENABLED = false;
            IsPauseEnabled.IS_ANIMATING_PREPARATION_UI = false;
            Tutorial.DISPLAYING = false;
            Tutorial.IN_INTRO = false;
            Tutorial.SKIPPED = false;
            Tutorial.ANIMATING_HIGHLIGHT = false;
            Singleton<GameTime>.Instance?.ResetTimeScale();
            CardHover.BLOCKED = false;
            SaveErrorLogger.OnSaveError = null;
            CameraFocus.INSPECTING = false;
            CameraFocus.LOCKED = false;
        }

        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            // Only GameTime gets extra wiring: each of its end-of-day events calls AutoSave.
            if (p_managerType == typeof(GameTime))
            {
                ((GameTime)p_class).onEndDay += AutoSave;
            }
        }

        private void AutoSave()
        {
            if (l_autoSaveCoroutine != null) return;
            l_autoSaveCoroutine = StartCoroutine(AutoSaveCoroutine());
        }

        private IEnumerator AutoSaveCoroutine()
        {
            // When autosave is disabled the counter is left unchanged and the handle is cleared so
            // later calls can start again.
            if (!m_autoSaveEnabled)
            {
                l_autoSaveCoroutine = null;
                yield break;
            }

            m_saveCounter++;

            // With interval 2, counts 1 and 3 exit here while 2 and 4 continue to save.
            if (m_saveCounter % m_autoSaveInterval != 0)
            {
                l_autoSaveCoroutine = null;
                yield break;
            }

            // The save waits, checking once per frame, until the global queue stops running.
            while (QueueGlobal.IsQueueRunning)
            {
                yield return null;
            }

            Singleton<UIManager>.Instance.ShowAutoSaveUI();
            m_saveCounter = 0;
            // The autosave UI and counter reset happen even when Save returns early because no
            // Solbevio is selected.
            Save();

            // Save only starts its coroutine, so the handle is cleared before the save itself has
            // finished.
            l_autoSaveCoroutine = null;
        }

        private void QuitGame()
        {
            StartCoroutine(QuitGameCoroutine());
        }

        private void ResetSave()
        {
            Singleton<UIManager>.Instance.HideOnGameMenu();
            Singleton<Prompt>.Instance.SetText("Are you sure? This action is irreversible!");
            Singleton<Prompt>.Instance.SetAnswerTextsToYesNo();
            // Confirming runs the reset; declining reopens the in-game menu hidden above.
            Singleton<Prompt>.Instance.SetCallbacks(ResetSaveActions, Singleton<UIManager>.Instance.ShowOnGameMenu);
            Singleton<Prompt>.Instance.Show();
        }

        private void ResetSaveActions()
        {
            // The selection and GameTime flags are cleared before the save reset and the scene
            // reload, so the reloaded scene starts unselected.
            IsSolbevioSelected.SELECTED = false;
            GameTime.Initialized = false;
            Singleton<Audio.AudioManager>.Instance.PlayMusic(Audio.MusicID.COMBAT_PICK_BATTLE);
            Singleton<SaveHandlerManager>.Instance.ResetSave();
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            return;
        }

        private IEnumerator LoadCoroutine()
        {
            // The listener is added before LoadGame, so a key pressed during loading already sets
            // the flag and the wait below passes at once.
            InputManager.ON_ANY_KEY_INPUT.AddListener(PressedAnyKey);
            yield return Singleton<SaveHandlerManager>.Instance.LoadGame();

            Singleton<UIScreenFade>.Instance.ChangeTextToPressAnyButton();

            while (l_pressedAnyKeyLoad == false)
            {
                yield return null;
            }

            InputManager.ON_ANY_KEY_INPUT.RemoveListener(PressedAnyKey);

            // Cleared so that a later load waits for a fresh key press.
            l_pressedAnyKeyLoad = false;

            Singleton<UIScreenFade>.Instance.SetActiveAutoSaveText(false);
            Singleton<UIScreenFade>.Instance.FadeOut(float.MinValue);

            IsSaveLoading.IS_GAME_LOADED = true;
        }

        private void PressedAnyKey()
        {
            l_pressedAnyKeyLoad = true;
        }
        private void Save()
        {
            // Nothing is saved until a Solbevio has been selected, which also covers autosaves and
            // menu saves.
            if (IsSolbevioSelected.SELECTED == false)
            {
                return;
            }

            StartCoroutine(SaveCoroutine());
        }

        /// <summary>
        /// Wraps SaveGame so it can be either started by Save or yielded on by QuitGameCoroutine.
        /// </summary>
        private IEnumerator SaveCoroutine()
        {
            yield return Singleton<SaveHandlerManager>.Instance.SaveGame();
        }

        private IEnumerator QuitGameCoroutine()
        {
            // Waits one frame before deciding whether to save.
            yield return null;

            // Quitting saves only when a Solbevio is selected and the save flag allows it;
            // otherwise the game quits without saving.
            if (IsSolbevioSelected.SELECTED == true && CanSaveGame.CAN_SAVE == true)
            {
                // Quitting waits until this save finishes.
                yield return SaveCoroutine();
            }

            Application.Quit();
        }
    }
}
