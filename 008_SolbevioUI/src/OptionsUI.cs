/*
 * Drives an options window whose arrow buttons step settings forward or back. Each step saves the
 * value to PlayerPrefs and applies it to the engine: FMOD VCAs for audio, Screen and URP render
 * scale for display, QualitySettings for vsync, TMP fallback fonts for text. The matching text
 * label or fill bar is then refreshed by re-reading that saved or live value. Awake loads and
 * applies saved settings and wires the button listeners. Start then fills every label and bar from
 * the loaded state. Other systems are notified through static fields and events, such as
 * OnChangeCameraSpeed, CardHover.CLICK_TO_DRAG, UserSetUIScale.OnSetUiScale and
 * DayNightVisualManager.
 */
using Solbevio.Audio;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Solbevio.Localization;
using LocalizationManager = Solbevio.Localization.LocalizationManager;
using Solbevio.Utilities;
using TMPro;
using I2.Loc;
using FMOD.Studio;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Steamworks;
using FMODUnity;

namespace Solbevio.UI
{
	public class OptionsUI : UIWindow
	{
		#region PUBLIC

		/// <summary>
		/// Raised after the new speed has been saved under CAMERA_SPEED, so a subscriber that reads
		/// that key gets the updated value.
		/// </summary>
		public static Action OnChangeCameraSpeed;

		#endregion
		#region SERIALIZED

		[Header("Buttons")]
		[SerializeField] private Button m_backButton;
		[SerializeField] private Button m_previousLanguageButton;
		[SerializeField] private Button m_nextLanguageButton;
		[SerializeField] private Button m_previousFullScreenButton;
		[SerializeField] private Button m_nextFullScreenButton;
		[SerializeField] private Button m_previousResolutionButton;
		[SerializeField] private Button m_nextResolutionButton;
		[SerializeField] private Button m_previousMusicVolumeButton;
		[SerializeField] private Button m_nextMusicVolumeButton;
		[SerializeField] private Button m_previousSFXVolumeButton;
		[SerializeField] private Button m_nextSFXVolumeButton;
		[SerializeField] private Button m_previousSkipTutorialButton;
		[SerializeField] private Button m_nextSkipTutorialButton;
		[SerializeField] private Button m_previousVSyncButton;
		[SerializeField] private Button m_nextVSyncButton;

		[Header("Accessibility")]
		[SerializeField] private Button m_previousUIScaleButton;
		[SerializeField] private Button m_nextUIScaleButton;
		[SerializeField] private Button m_previousCameraSpeedButton;
		[SerializeField] private Button m_nextCameraSpeedButton;
		[SerializeField] private Button m_previousNightVisibilityButton;
		[SerializeField] private Button m_nextNightVisibilityButton;
		[SerializeField] private Button m_previousFontTypeButton;
		[SerializeField] private Button m_nextFontTypeButton;
		[SerializeField] private Button m_previousClickToDragButton;
		[SerializeField] private Button m_nextClickToDragButton;

		[Header("Localized texts")]
		[SerializeField] private LocalizedString m_yesLocalizedText;
		[SerializeField] private LocalizedString m_noLocalizedText;
		[SerializeField] private LocalizedString m_currentLanguageLocalizedText;
		[SerializeField] private List<FullscreenModeLocalization> m_fullscreenModeLocalizations;

		[Header("Components")]
		[SerializeField] private MenuUI m_menuUI;

		[SerializeField] private TextMeshProUGUI m_currentLanguageText;
		[SerializeField] private TextMeshProUGUI m_currentFullscreenLocalize;
		[SerializeField] private TextMeshProUGUI m_currentResolutionText;
		[SerializeField] private TextMeshProUGUI m_currentSkipTutorialLocalize;
		[SerializeField] private TextMeshProUGUI m_currentVSyncLocalize;
		[SerializeField] private TextMeshProUGUI m_backButtonLocalize;
		[SerializeField] private TextMeshProUGUI m_currentClickToDragLocalize;

		[SerializeField] private Image m_musicVolumeFillImage;
		[SerializeField] private Image m_sfxVolumeFillImage;
		[SerializeField] private Image m_uiScaleFillImage;
		[SerializeField] private Image m_cameraSpeedFillImage;
		[SerializeField] private Image m_nightVisibilityFillImage;
		[SerializeField] private TextMeshProUGUI m_currentFontTypeText;

		[Header("Font Type - Comico")]
		[SerializeField] private TMP_FontAsset m_comicoMasterFont;
		[SerializeField] private TMP_FontAsset[] m_comicoFontTypeArray;

		[Header("Font Type - Patrick")]
		[SerializeField] private TMP_FontAsset m_patrickMasterFont;
		[SerializeField] private TMP_FontAsset[] m_patrickFontTypeArray;

		[Header("Audio")]
		[SerializeField] private EventReference m_clickAudio;

		[Header("Animations")]
		[SerializeField] private UIAnimationBehaviour m_optionsAnimations;

		#endregion
		#region PRIVATE

		/// <summary>
		/// Fixed cycle order of display modes; the index into this list is what gets saved under
		/// FULLSCREE_MODE, so reordering it changes the meaning of saved preferences.
		/// </summary>
		private List<FullScreenMode> m_fullscreenModes;
		/// <summary>
		/// Unique width/height pairs sorted largest first; m_currentResolutionIndex points into
		/// this list.
		/// </summary>
		private List<Resolution> m_filteredResolutions;
		private int m_currentResolutionIndex = 0;
		private FullScreenMode m_currentMode;
		private VCA m_musicVCA;
		/// <summary>
		/// Ambience, Effects and UI buses, which always share one volume; the first entry is read
		/// as the current value.
		/// </summary>
		private List<VCA> m_sfxVCAs;

		/// <summary>
		/// Holds the found text components only while UpdateFontTypeText forces a redraw, and is
		/// nulled right after.
		/// </summary>
		private TMP_Text[] l_tempTexts;

		#endregion

		/// <summary>
		/// Return if user is playing on steamDeck or not
		/// </summary>
		public bool IsRunningOnSteamDeck()
		{
			// Steam calls are made only once the Steam API has initialized.
			if (SteamManager.Initialized)
			{
				return SteamUtils.IsSteamRunningOnSteamDeck();
			}

			return false; // Default to false on non-steamworks platforms
        }


		/// <summary>
		/// Runs after Awake, so the saved settings are already loaded and applied; this pass only
		/// brings each label and fill bar in line with them.
		/// </summary>
		private void Start()
		{
			if(IsRunningOnSteamDeck())
			{
				// Init default UI size for steamdeck
				if(!PlayerPrefs.HasKey("UI_SCALE_KEY"))
				{
					// Written only when no UI scale was ever saved, and before UpdateUIScaleFill,
					// so the bar shows the Steam Deck default of 2 on first launch without
					// overriding a player's choice.
					PlayerPrefs.SetFloat("UI_SCALE_KEY", 2);
				}
				
			}

			// The language label needs the localization singleton, which may not exist yet on the
			// first frame, so a coroutine waits for it.
			StartCoroutine(UpdateCurrentLanguageTextCoroutine());
			UpdateCurrentFullscreenText(Screen.fullScreenMode);
			UpdateCurrentResolutionText();
			UpdateMusicVolumeUI();
			UpdateSFXVolumeUI();
			UpdateVSyncUIText();
			UpdateSkipTutorialUIText();
			UpdateUIScaleFill();
			UpdateCameraSpeedFill();
			UpdateNightVisibilityFill();
			UpdateFontTypeText();
			UpdateClickToDragText();
		}

		/// <summary>
		/// Order matters here: the mode list must exist before InitializeFullscreenMode indexes it,
		/// and resolutions are loaded first because SetResolution reads
		/// CurrentResolution.CURRENT_RESOLUTION.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			m_fullscreenModes = new() { FullScreenMode.FullScreenWindow, FullScreenMode.ExclusiveFullScreen, FullScreenMode.Windowed };

			InitializeAudioVCAs();
			InitializeResolutions();
			InitializeFullscreenMode();
			InitializeVsync();

			// Add listeners for buttons
			m_backButton.onClick.AddListener(BackBTN);
			m_previousLanguageButton.onClick.AddListener(() => ChangeLanguage(false));
			m_nextLanguageButton.onClick.AddListener(() => ChangeLanguage(true));
			m_previousFullScreenButton.onClick.AddListener(() => ChangeFullscreenMode(false));
			m_nextFullScreenButton.onClick.AddListener(() => ChangeFullscreenMode(true));
			m_previousResolutionButton.onClick.AddListener(() => ChangeResolution(false));
			m_nextResolutionButton.onClick.AddListener(() => ChangeResolution(true));
			m_previousMusicVolumeButton.onClick.AddListener(() => ChangeMusicVolume(false));
			m_nextMusicVolumeButton.onClick.AddListener(() => ChangeMusicVolume(true));
			m_previousSFXVolumeButton.onClick.AddListener(() => ChangeSFXVolume(false));
			m_nextSFXVolumeButton.onClick.AddListener(() => ChangeSFXVolume(true));
			// Both arrows of a yes/no option call the same toggle, since only two states exist.
			m_previousSkipTutorialButton.onClick.AddListener(() => ToggleSkipTutorial());
			m_nextSkipTutorialButton.onClick.AddListener(() => ToggleSkipTutorial());
			m_previousVSyncButton.onClick.AddListener(() => ToggleVSync());
			m_nextVSyncButton.onClick.AddListener(() => ToggleVSync());

			m_nextUIScaleButton.onClick.AddListener(() => ChangeUIScale(true));
			m_previousUIScaleButton.onClick.AddListener(() => ChangeUIScale(false));
			m_nextCameraSpeedButton.onClick.AddListener(() => ChangeCameraSpeed(true));
			m_previousCameraSpeedButton.onClick.AddListener(() => ChangeCameraSpeed(false));
			m_nextNightVisibilityButton.onClick.AddListener(() => ChangeNightVisibility(true));
			m_previousNightVisibilityButton.onClick.AddListener(() => ChangeNightVisibility(false));
			m_nextFontTypeButton.onClick.AddListener(() => ChangeFontType(true));
			m_previousFontTypeButton.onClick.AddListener(() => ChangeFontType(false));
			m_nextClickToDragButton.onClick.AddListener(() => ChangeClickToDrag());
			m_previousClickToDragButton.onClick.AddListener(() => ChangeClickToDrag());
		}

		private void OnDestroy()
		{
		}

		/// <summary>
		/// Plays the closing sound, then runs the leave animation. Only once it finishes does it
		/// either hand control back to the main menu (when m_menuUI is set) or hide itself and
		/// re-enable the pause menu buttons.
		/// </summary>
		public void BackBTN()
		{
			Singleton<AudioManager>.Instance.Play(m_disappearSound, SoundPos, m_isMenu);
			m_optionsAnimations.PlayAnimations(UIAnimationType.LEAVE,
				() =>
				{
					if (m_menuUI != null)
					{
						m_isActive = false;
						m_menuUI.TriggerMenuAnimations();
					}
					else
					{
						Hide(false);
						Singleton<UIManager>.Instance.PauseUI.SetAllButtonsState(true);
					}
					
				}
			);
		}

		/// <summary>
		/// Music and the three effect buses are looked up by FMOD path. Saved volumes are applied
		/// only when present, otherwise the buses keep whatever volume FMOD already has.
		/// </summary>
		private void InitializeAudioVCAs()
		{
			m_sfxVCAs = new List<VCA>();

			m_musicVCA = RuntimeManager.GetVCA("vca:/Music");
			m_sfxVCAs.Add(RuntimeManager.GetVCA("vca:/Ambience"));
			m_sfxVCAs.Add(RuntimeManager.GetVCA("vca:/Effects"));
			m_sfxVCAs.Add(RuntimeManager.GetVCA("vca:/UI"));

			if (PlayerPrefs.HasKey("SFX_VOLUME_KEY"))
			{
				float sfxVolume = PlayerPrefs.GetFloat("SFX_VOLUME_KEY");
				foreach (var vca in m_sfxVCAs)
				{
					vca.setVolume(sfxVolume);
				}
			}
			if (PlayerPrefs.HasKey("MUSIC_VOLUME_KEY"))
			{
				m_musicVCA.setVolume(PlayerPrefs.GetFloat("MUSIC_VOLUME_KEY"));
			}
		}

		/// <summary>
		/// Copying only width and height drops the refresh rate, so entries differing only in
		/// refresh rate become equal and Distinct keeps one. Example: 1920x1080 at 60 and at 144 Hz
		/// yield a single 1920x1080 entry, listed before 1600x900.
		/// </summary>
		private void InitializeResolutions()
		{
			// Get the list of resolutions and only keep width and height
			m_filteredResolutions = (from res in Screen.resolutions
										select new Resolution { width = res.width, height = res.height })
				.Distinct() // Ensure unique resolutions
				.OrderByDescending(res => res.width)
				.ThenByDescending(res => res.height)
				.ToList();
			m_currentResolutionIndex = m_filteredResolutions.FindIndex(res => res.width == Screen.width && res.height == Screen.height);

			// When the live screen size is not in the list, index 0 is used, which is the largest
			// resolution.
			if (m_currentResolutionIndex == -1)
			{
				m_currentResolutionIndex = 0;
			}

			if (PlayerPrefs.HasKey("RESOLUTION"))
			{
				// Saved as "WIDTHxHEIGHT", so splitting on 'x' gives width then height.
				string[] resolutionTest = PlayerPrefs.GetString("RESOLUTION").Split('x');
				int width = int.Parse(resolutionTest[0]);
				int height = int.Parse(resolutionTest[1]);

				m_currentResolutionIndex = m_filteredResolutions.FindIndex(res => res.width == width && res.height == height);

				// A saved size the monitor no longer offers falls back to the largest resolution.
				if (m_currentResolutionIndex == -1)
				{
					m_currentResolutionIndex = 0;
				}

				CurrentResolution.CURRENT_RESOLUTION = m_filteredResolutions[m_currentResolutionIndex];

				// InitializeFullscreenMode runs next in Awake and applies the resolution again
				// once m_currentMode holds the loaded mode.
				SetResolution();
			}
			else
			{
				CurrentResolution.CURRENT_RESOLUTION = m_filteredResolutions[m_currentResolutionIndex];

				SetResolution();
			}
		}

		private void InitializeFullscreenMode()
		{
			if (PlayerPrefs.HasKey("FULLSCREE_MODE"))
			{
				// The saved value is an index into m_fullscreenModes, not a FullScreenMode enum
				// value.
				m_currentMode = m_fullscreenModes[PlayerPrefs.GetInt("FULLSCREE_MODE")];
				Screen.fullScreenMode = m_currentMode;
			}
			else
			{
				m_currentMode = Screen.fullScreenMode;
			}
			
			UpdateCurrentFullscreenText(m_currentMode);
			SetResolution();

			// Exclusive fullscreen confines the cursor to the window; every other mode frees it.
			if (m_currentMode == FullScreenMode.ExclusiveFullScreen)
			{
				Cursor.lockState = CursorLockMode.Confined;
			}
			else
			{
				Cursor.lockState = CursorLockMode.None;
			}
		}

		/// <summary>
		/// The saved flag is 0 or 1, and the frame cap is always 60. When enabled, vSyncCount is
		/// the number of whole refresh cycles per 60 fps frame, clamped to 1..4. Example: 144 Hz
		/// gives floor(2.4) = 2, or 72 fps; 240 Hz gives 4; 50 Hz gives 1.
		/// </summary>
		private void InitializeVsync()
		{
			int vsync = PlayerPrefs.GetInt("VSYNC_KEY", 0);
			RefreshRate refreshRates = Screen.currentResolution.refreshRateRatio;
			float refreshRate = (float)refreshRates.value;
			Application.targetFrameRate = 60;

			if (vsync == 1)
			{
				// Determine how many monitor cycles fit into target FPS
				if (refreshRate < 60)
					vsync = 1; // Use every refresh for rates below the target FPS
				else
					vsync = Mathf.Clamp(Mathf.FloorToInt(refreshRate / 60), 1, 4); // Skip cycles for higher refresh rates
			}
			else
				vsync = 0;

			QualitySettings.vSyncCount = vsync;
		}

		private void ChangeLanguage(bool p_next)
		{
			List<string> languages = Singleton<LocalizationManager>.Instance.GetLanguages();
			string currentLanguage = Singleton<LocalizationManager>.Instance.GetCurrentLanguage();

			int currentIndex = languages.IndexOf(currentLanguage);
			// Adding Count before the modulo keeps the index non-negative when stepping back.
			// Example: 3 languages, index 0, previous gives (0 - 1 + 3) % 3 = 2.
			currentIndex = (currentIndex + (p_next ? 1 : -1) + languages.Count) % languages.Count;
			Singleton<LocalizationManager>.Instance.SetCurrentLanguage(languages[currentIndex]);

			// These labels are set from localized strings in code, so they are reassigned to pick
			// up the new language.
			UpdateCurrentLanguageText();
			UpdateCurrentFullscreenText(Screen.fullScreenMode);
			UpdateVSyncUIText();
			UpdateSkipTutorialUIText();
		}

		private void ChangeFullscreenMode(bool p_next)
		{
			FullScreenMode currentMode = Screen.fullScreenMode;
			// A live mode outside the list, such as MaximizedWindow, is treated as index 0 before
			// stepping.
			int currentIndex = m_fullscreenModes.IndexOf(currentMode);
			if (currentIndex < 0)
			{
				currentIndex = 0;
			}

			currentIndex = (currentIndex + (p_next ? 1 : -1) + m_fullscreenModes.Count) % m_fullscreenModes.Count;
			m_currentMode = m_fullscreenModes[currentIndex];
			Screen.fullScreenMode = m_currentMode;
			PlayerPrefs.SetInt("FULLSCREE_MODE", currentIndex);
			PlayerPrefs.Save();

			UpdateCurrentFullscreenText(m_currentMode);
			SetResolution();

			if (m_currentMode == FullScreenMode.ExclusiveFullScreen)
			{
				Cursor.lockState = CursorLockMode.Confined;
			}
			else
			{
				Cursor.lockState = CursorLockMode.None;
			}
		}

		private void ChangeResolution(bool p_next)
		{
			// The list runs largest first, so "next" moves to a lower index, meaning a larger
			// resolution. Example: 4 entries at index 0, next gives (0 - 1 + 4) % 4 = 3, wrapping
			// to the smallest.
			m_currentResolutionIndex = (m_currentResolutionIndex + (p_next ? -1 : 1) + m_filteredResolutions.Count) % m_filteredResolutions.Count;
			CurrentResolution.CURRENT_RESOLUTION = m_filteredResolutions[m_currentResolutionIndex];
			// Stored in the same "WIDTHxHEIGHT" form that InitializeResolutions parses.
			PlayerPrefs.SetString("RESOLUTION", $"{CurrentResolution.CURRENT_RESOLUTION.width}x{CurrentResolution.CURRENT_RESOLUTION.height}");
			PlayerPrefs.Save();

			UpdateCurrentResolutionText();
			SetResolution();
		}

		private void SetResolution()
		{
			// This reads m_currentMode, not the live Screen mode. The two differ for a moment
			// after Screen.fullScreenMode is assigned, so the branch follows the chosen mode
			// rather than whatever mode Unity reports at the time of the call.
			if(m_currentMode == FullScreenMode.Windowed)
			{
				// Windowed mode resizes the window itself to the chosen size and renders at full
				// scale.
				Screen.SetResolution(CurrentResolution.CURRENT_RESOLUTION.width,
					CurrentResolution.CURRENT_RESOLUTION.height, m_currentMode);
				// Get the current render pipeline
				if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urpAsset)
				{
					// Set the render scale to 1
					urpAsset.renderScale = 1.0f;
				}
            }
			else
			{
                // Non-windowed modes keep the display's native size and emulate the chosen
                // resolution through URP render scale. Example: 1280x720 on a 1920x1080 display
                // gives min(0.667, 0.667) = 0.667; 1920x1200 there gives min(1.0, 1.11) = 1.0. The
                // clamp keeps the scale within 0.1..2.0.
                Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, m_currentMode);

                // Calculate the ratio between the target and native screen resolution, and get the lowest
                float widthRatio = (float)CurrentResolution.CURRENT_RESOLUTION.width / Display.main.systemWidth;
                float heightRatio = (float)CurrentResolution.CURRENT_RESOLUTION.height / Display.main.systemHeight;
                float minRatio = Mathf.Clamp(Mathf.Min(widthRatio, heightRatio), 0.1f, 2.0f);

                // Get the current Universal Rendering pipeline.
                var currRenderPipeline = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;

                // Without a URP asset only the screen size changes and no render scale is applied.
                if (currRenderPipeline != null)
                {
                    // Change the render scale dynamically.
                    currRenderPipeline.renderScale = minRatio;
                }
            }
		}

		private void ChangeMusicVolume(bool p_increase)
		{
			m_musicVCA.getVolume(out float currentVolume, out _);

            // Convert to discrete steps
            int volumeStep = Mathf.RoundToInt(currentVolume * 10f);
            // Volume moves in tenths. Example: 0.7 becomes step 7, then 8 after an increase,
            // stored as 0.8; rounding snaps a non-step value such as 0.73 to 7 first.
            volumeStep += p_increase ? 1 : -1;
            volumeStep = Mathf.Clamp(volumeStep, 0, 10);

            // Convert back to fractional value
            float newVolume = volumeStep / 10f;

            // Apply new volume
            m_musicVCA.setVolume(newVolume);
            PlayerPrefs.SetFloat("MUSIC_VOLUME_KEY", newVolume);
            PlayerPrefs.Save();
            UpdateMusicVolumeUI();
		}

		/// <summary>
		/// Fill amount equals the VCA volume directly, as both range 0..1; an invalid VCA leaves
		/// the bar untouched.
		/// </summary>
		private void UpdateMusicVolumeUI()
		{
			if (!m_musicVCA.isValid())
				return;

			m_musicVCA.getVolume(out float currentVolume, out _);

			if (m_musicVolumeFillImage != null)
			{
				m_musicVolumeFillImage.fillAmount = currentVolume;
			}
		}

		private void ChangeSFXVolume(bool p_increase)
		{
			if (m_sfxVCAs == null || m_sfxVCAs.Count == 0)
				return;

			// Only the first bus is read, since all three are always set to the same value.
			m_sfxVCAs[0].getVolume(out float currentVolume, out _);
			// Same tenth-step rule as music, in one expression: 0.3 decreased gives round(3) - 1 =
			// 2, then 0.2.
			float newVolume = Mathf.Clamp(Mathf.RoundToInt(currentVolume * 10f) + (p_increase ? 1 : -1), 0, 10) / 10f;

			PlayerPrefs.SetFloat("SFX_VOLUME_KEY", newVolume);
			PlayerPrefs.Save();

			foreach (var vca in m_sfxVCAs)
			{
				vca.setVolume(newVolume);
			}

			UpdateSFXVolumeUI();
		}

		private void UpdateSFXVolumeUI()
		{
			if (m_sfxVCAs == null || m_sfxVCAs.Count == 0)
				return;

			m_sfxVCAs[0].getVolume(out float currentVolume, out _);

			if (m_sfxVolumeFillImage != null)
			{
				m_sfxVolumeFillImage.fillAmount = currentVolume;
			}
		}

		private void ToggleVSync()
		{
			// Flips the saved flag between 0 and 1; an absent key counts as off, so the first
			// toggle turns vsync on.
			int vsync = PlayerPrefs.GetInt("VSYNC_KEY", 0) == 0 ? 1 : 0;
			PlayerPrefs.SetInt("VSYNC_KEY", vsync);
			PlayerPrefs.Save();

			// Convert monitor refresh rate to float
			RefreshRate refreshRates = Screen.currentResolution.refreshRateRatio;
			// Same refresh-rate-to-vSyncCount rule as InitializeVsync, applied immediately after
			// toggling.
			float refreshRate = (float)refreshRates.value;
			Application.targetFrameRate = 60;

			if (vsync == 1)
			{
				// Determine how many monitor cycles fit into target FPS
				if (refreshRate < 60)
					vsync = 1; // Use every refresh for rates below the target FPS
				else
					vsync = Mathf.Clamp(Mathf.FloorToInt(refreshRate / 60), 1, 4); // Skip cycles for higher refresh rates
			}
			else
				vsync = 0;

			QualitySettings.vSyncCount = vsync;
			UpdateVSyncUIText();
		}

		private void UpdateVSyncUIText()
		{
			int vsync = PlayerPrefs.GetInt("VSYNC_KEY", 0);
			// The label follows the saved flag, not QualitySettings, so it reads "yes" even when
			// the computed vSyncCount differs from 1.
			m_currentVSyncLocalize.text = vsync == 1 ? m_yesLocalizedText : m_noLocalizedText;
		}

		private void ChangeUIScale(bool p_next)
		{
			// Default 1.0, stepped by 0.1 within 0..2; UserSetUIScale.OnSetUiScale then lets
			// listeners apply the new value.
			float currentUIScale = PlayerPrefs.GetFloat("UI_SCALE_KEY", 1.0f);
            currentUIScale += p_next ? 0.1f : -0.1f;
			currentUIScale = Mathf.Clamp(currentUIScale, 0f, 2.0f);
			PlayerPrefs.SetFloat("UI_SCALE_KEY", currentUIScale);
			PlayerPrefs.Save();

			UpdateUIScaleFill();
            
			UserSetUIScale.OnSetUiScale?.Invoke();

		}

		private void UpdateUIScaleFill()
		{
			float currentUIScale = PlayerPrefs.GetFloat("UI_SCALE_KEY", 1.0f);

			if (m_uiScaleFillImage != null)
			{
				// Halved so the 0..2 scale fills the bar 0..1; the default 1.0 shows half full.
				m_uiScaleFillImage.fillAmount = currentUIScale / 2f;
			}
		}

		private void ChangeCameraSpeed(bool p_next)
		{
			float currentCameraSpeed = PlayerPrefs.GetFloat("CAMERA_SPEED", 1.0f);
			currentCameraSpeed += p_next ? 0.05f : -0.05f;
			// Speed stays within 0.5..1.5 in 0.05 steps around the default of 1.0.
			currentCameraSpeed = Mathf.Clamp(currentCameraSpeed, 0.5f, 1.5f);
			PlayerPrefs.SetFloat("CAMERA_SPEED", currentCameraSpeed);
			PlayerPrefs.Save();

			UpdateCameraSpeedFill();

			OnChangeCameraSpeed?.Invoke();
		}

		private void UpdateCameraSpeedFill()
		{
			float currentCameraSpeed = PlayerPrefs.GetFloat("CAMERA_SPEED", 1.0f);

			if (m_cameraSpeedFillImage != null)
			{
				// Shifting by 0.5 maps 0.5..1.5 onto the bar's 0..1 range, so the default 1.0
				// shows half full.
				m_cameraSpeedFillImage.fillAmount = currentCameraSpeed - 0.5f;
			}
		}

		private void ChangeNightVisibility(bool p_next)
		{
			float currentNightVisibility = PlayerPrefs.GetFloat("NIGHT_VISIBILITY", 0f);
			currentNightVisibility += p_next ? 0.05f : -0.05f;
			// Range 0..0.95 in 0.05 steps, default 0; the day/night manager is refreshed only when
			// it exists in the current scene.
			currentNightVisibility = Mathf.Clamp(currentNightVisibility, 0f, 0.95f);
			PlayerPrefs.SetFloat("NIGHT_VISIBILITY", currentNightVisibility);
			PlayerPrefs.Save();

			UpdateNightVisibilityFill();

			if (Singleton<DayNightVisualManager>.Instance != null)
			{
				Singleton<DayNightVisualManager>.Instance.UpdateNightStrength();
			}
		}

		private void UpdateNightVisibilityFill()
		{
			float currentNightVisibility = PlayerPrefs.GetFloat("NIGHT_VISIBILITY", 0f);

			if (m_nightVisibilityFillImage != null)
			{
				// Scaled so the maximum 0.95 fills the bar: 0.95 * 1.055 is about 1.0.
				m_nightVisibilityFillImage.fillAmount = currentNightVisibility * 1.055f;
			}
		}

		private void ChangeFontType(bool p_next)
		{
			// Index wraps within the Comico array length. The Patrick array is indexed with the
			// same value, so it must be at least as long.
			int currentFontType = PlayerPrefs.GetInt("FONT_TYPE", 0);
			currentFontType += p_next ? 1 : -1;

			// Wrap around if necessary
			if (p_next && currentFontType >= m_comicoFontTypeArray.Length)
			{
				currentFontType = 0;
			}
			else if (!p_next && currentFontType < 0)
			{
				currentFontType = m_comicoFontTypeArray.Length - 1;
			}

			// Set font type
			PlayerPrefs.SetInt("FONT_TYPE", currentFontType);
			PlayerPrefs.Save();

			UpdateFontTypeText();
		}

		/// <summary>
		/// Swaps the first fallback slot of both master fonts to the chosen variant. It then clears
		/// their cached font data and marks every TMP text dirty, inactive ones included, so
		/// existing text redraws with the new glyphs. The label is 1-based.
		/// </summary>
		private void UpdateFontTypeText()
		{
			int currentFontType = PlayerPrefs.GetInt("FONT_TYPE", 0);

			if (m_comicoFontTypeArray.Length > currentFontType)
			{
				m_currentFontTypeText.text = (currentFontType + 1).ToString();
				m_comicoMasterFont.fallbackFontAssetTable[0] = m_comicoFontTypeArray[currentFontType];
                m_patrickMasterFont.fallbackFontAssetTable[0] = m_patrickFontTypeArray[currentFontType];
            }
			else
			{
				// A saved index beyond the array falls back to the first variant without rewriting
				// the saved value.
				m_currentFontTypeText.text = 1.ToString();
				m_comicoMasterFont.fallbackFontAssetTable[0] = m_comicoFontTypeArray[0];
                m_patrickMasterFont.fallbackFontAssetTable[0] = m_patrickFontTypeArray[0];
            }

            // Clearing the cached glyph data makes the master font rebuild from the new fallback
            // instead of reusing glyphs taken from the previous variant.
            m_comicoMasterFont.ClearFontAssetData(true);
            m_patrickMasterFont.ClearFontAssetData(true);

            // Find all TMP_Text components, including inactive ones, without sorting for performance
            l_tempTexts = FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            // Loop through all TMP_Text components and force mesh regeneration
            for (int i = 0; i < l_tempTexts.Length; i++)
            {
                l_tempTexts[i].SetAllDirty(); // Force text redraw with updated font
            }

			l_tempTexts = null;
        }

		private void ChangeClickToDrag()
		{
			int clickToDrag = PlayerPrefs.GetInt("CLICK_TO_DRAG", 0);
			clickToDrag = clickToDrag == 1 ? 0 : 1;
			PlayerPrefs.SetInt("CLICK_TO_DRAG", clickToDrag);
			PlayerPrefs.Save();

			// Update click to drag text
			UpdateClickToDragText();
		}

		private void UpdateClickToDragText()
		{
            // Besides the label, this pushes the saved value into CardHover.CLICK_TO_DRAG, so the
            // call from Start also applies the saved setting at launch.
            int clickToDrag = PlayerPrefs.GetInt("CLICK_TO_DRAG", 0);
			m_currentClickToDragLocalize.text = clickToDrag == 1 ? m_yesLocalizedText : m_noLocalizedText;
			CardHover.CLICK_TO_DRAG = clickToDrag == 1;
        }

		private void ToggleSkipTutorial()
		{
			// Only the static flag changes; nothing is written to PlayerPrefs here.
			Tutorial.SKIPPED = !Tutorial.SKIPPED;

			UpdateSkipTutorialUIText();
		}

        private IEnumerator UpdateCurrentLanguageTextCoroutine()
		{
			// Polls once per frame until the localization singleton exists.
			while(Singleton<LocalizationManager>.Instance == null)
			{
				yield return null;
			}

			UpdateCurrentLanguageText();

            yield return null;
		}

		private void UpdateCurrentLanguageText()
		{
			// The assigned string is the localized text for the current language.
			m_currentLanguageText.text = m_currentLanguageLocalizedText;
		}

		private void UpdateCurrentFullscreenText(FullScreenMode p_modeToDisplay)
		{
			FullscreenModeLocalization fullScreenLocalization =
				m_fullscreenModeLocalizations.FirstOrDefault(item => item.Mode == p_modeToDisplay);

			// With no localization entry for the mode, the previous label text is kept.
			if(fullScreenLocalization != null)
			{
				m_currentFullscreenLocalize.text = fullScreenLocalization.LocalizedName;
			}
		}

		private void UpdateCurrentResolutionText()
		{
			Resolution resolution = m_filteredResolutions[m_currentResolutionIndex];
			// Displayed with spaces, unlike the "WIDTHxHEIGHT" form saved to PlayerPrefs.
			m_currentResolutionText.text = $"{resolution.width} x {resolution.height}";
		}

		public void UpdateSkipTutorialUIText()
		{
			m_currentSkipTutorialLocalize.text = Tutorial.SKIPPED ? m_yesLocalizedText : m_noLocalizedText;
		}

		/// <summary>
		/// Locks or unlocks both skip-tutorial arrows together; the label itself is not changed.
		/// </summary>
		public void SetCanToggleTutorial(bool p_state)
		{
			m_previousSkipTutorialButton.interactable = p_state;
			m_nextSkipTutorialButton.interactable = p_state;
		}
	}
}
