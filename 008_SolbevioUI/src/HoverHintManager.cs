/*
 * Runs one shared hover window that shows a single hint panel chosen from nine panel types, and
 * plays entry and leave animations through a UIAnimationBehaviour. Each public Show method bails
 * out while something is dragged or hints are blocked, then records the current type and panel,
 * hides every panel through HideHints, fills the chosen panel, resizes the background a frame
 * later and opens the window. HideWindow closes it, but first it can switch to the next hint still
 * waiting in a per-object queue. m_isUnderCardHover tracks whether a hover is active; the
 * animation callbacks read it to reverse an entry or leave that the mouse has already overtaken.
 * Update also hides the window when the cursor leaves the screen.
 */
using NaughtyAttributes;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Localization;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    /// <summary>
    /// This class manages which main hover window is used and updates the UIAnimationBehaviour
    /// to enable/disable the window in pretty ways.
    /// </summary>
    public class HoverHintManager : MonoBehaviour
    {
        /// <summary>
        /// Awake copies these two values into every entry of m_hoverHints, so a change made later
        /// at runtime does not reach the hints.
        /// </summary>
        [Header("Design")]
        [SerializeField] private float m_scrollSpeed = 50.0f;
        [SerializeField] private float m_scrollPingPongDelay = 2.0f;
        [SerializeField] private bool m_enableOnHover = true;
        [SerializeField] private List<HoverHint> m_hoverHints = new List<HoverHint>();
        /// <summary>
        /// When true, the cursor leaving the screen does not hide the window; Update still records
        /// that it left.
        /// </summary>
        [SerializeField] private bool m_keepVisibleOnMouseLeave;
        /// <summary>
        /// Both flags let a new show or hide interrupt an animation that is still playing instead
        /// of waiting for it to finish.
        /// </summary>
        [SerializeField] private bool m_ignoreAnimOnShow = true;
        [SerializeField] private bool m_ignoreAnimOnHide = true;

        /// <summary>
        /// Pending hints keyed by the hovered object. Each value is a factory that builds a new
        /// coroutine, because a finished IEnumerator cannot be run a second time. The dictionary
        /// and m_queueHintOrder always gain and lose entries together.
        /// </summary>
        private Dictionary<GameObject, Func<IEnumerator>> m_queueHint = new Dictionary<GameObject, Func<IEnumerator>>();
        /// <summary>
        /// Order of the queued objects. HideWindow shows entry 0 next, so heat hints, which are
        /// inserted at the front, win over battle hints, which are appended.
        /// </summary>
        [SerializeField, ReadOnly]
        private List<GameObject> m_queueHintOrder = new List<GameObject>();

        [Header("Visual")]
        [SerializeField] private Color m_standardColor;
        [SerializeField] private Color m_corruptedColor;

        [Header("State")]
        [SerializeField] private bool m_isUnderCardHover;
        /// <summary>
        /// Number of seconds WaitToHover waits before it reverses an animation that the hover state
        /// has overtaken.
        /// </summary>
        [SerializeField] private float m_leaveHoverTiming;
        [SerializeField] private HoverHintType m_currentHoverHintType;
        [SerializeField] private HoverHint m_currentHoverHint;

        [Header("References")]
        [SerializeField] private Image m_background;
        [SerializeField] private Sprite m_defaultBackground;
        [SerializeField] private Sprite m_enemyBackground;
        [SerializeField] private HoverHintSimple m_simpleHint;
        [SerializeField] private HoverHintStack m_stackHint;
        [SerializeField] private HoverHintStorage m_storageHint;
        [SerializeField] private HoverHintMission m_missionHint;
        [SerializeField] private HoverHintSolbevio m_solbevioHint;
        [SerializeField] private HoverHintRecipe m_recipeHint;
        [SerializeField] private HoverHintPack m_packHint;
        [SerializeField] private HoverHintHouse m_houseHint;
        [SerializeField] private HoverHintRoute m_routeHint;
        [SerializeField] private CanvasGroup m_canvasGroup;
        [SerializeField] private MultiElementSizeMatcher m_bgElementSizeMatcher;
        [SerializeField] private StatusEffectHint m_statusEffectHint;
        [SerializeField] private StatusEffectTextsConfig m_statusEffectTextMatcher;
        [SerializeField] private I2.Loc.LocalizedString m_sootCorruptedText;

        [Header("Icon")]
        [SerializeField] private Image m_icon;
        [SerializeField] private Sprite m_solbevioSprite;
        [SerializeField] private Sprite m_enemySolbevioSprite;
        [SerializeField] private Sprite m_hintSprite;

        [Header("Animation")]
        [SerializeField] public UIAnimationBehaviour m_enableDisableAnimations;


        /// <summary>
        /// Only ever stopped and set back to null here; ClearAllActiveHoverProcesses stops it when
        /// it is not null.
        /// </summary>
        private Coroutine m_activeHoverCoroutine;
        private Coroutine m_activeBgUpdateCoroutine;

        public System.Action<HoverHintType> OnHoverStarted;
        public System.Action<HoverHintType> OnHoverEnded;

        /// <summary>
        /// Set by ShowRadioHint and cleared by every HideWindow call, including one that only moves
        /// to the next queued hint.
        /// </summary>
        private bool m_radioShowing;
        public bool IsCardUnderHover => m_isUnderCardHover;
        public bool RadioShowing => m_radioShowing;
        /// <summary>
        /// Write-only; the text goes directly to the simple hint's radio description, whichever
        /// panel is showing.
        /// </summary>
        public string EventsDescription { set => m_simpleHint.UpdateRadioDescription(value); }

        private void Awake()
        {
            for (int i = 0; i < m_hoverHints.Count; i++)
            {
                m_hoverHints[i].ScrollSpeed = m_scrollSpeed;
                m_hoverHints[i].PingPongDelay = m_scrollPingPongDelay;
            }

            // The status-effect side panel starts hidden. When the window opens on hover, it also
            // starts closed, which plays the leave animation once at startup.
            if (m_statusEffectHint != null) m_statusEffectHint.Hide();
            if (m_enableOnHover) HideWindow();
        }

        #region Mouse Position Managing
        /// <summary>
        /// Remembers the state of the previous frame, so each crossing of the screen edge is
        /// handled only once.
        /// </summary>
        bool l_mouseOutside = false;
        bool l_tempOutside = false;
        private void Update()
        {
            l_tempOutside = IsMouseOutsideViewport();

            // Mouse actually leaves
            if (l_tempOutside && !l_mouseOutside && !HeldDraggableGlobal.HELD_DRAGGABLE)
            {
                l_mouseOutside = true;
                // The flag is set before this return, so the window is not hidden again on later
                // frames while the cursor stays outside.
                if (m_keepVisibleOnMouseLeave) return;
                HideWindow();
            }
            // Mouse actually enters
            else if (!l_tempOutside && l_mouseOutside)
            {
                // Leaving is ignored while an item is dragged, so l_mouseOutside stays false. If
                // the cursor is still outside once the drag ends, the window is hidden on that
                // next frame.
                l_mouseOutside = false;
            }
        }
        /// <summary>
        /// Input.mousePosition is in pixels with the origin at the bottom left. A value exactly
        /// equal to Screen.width or Screen.height still counts as inside.
        /// </summary>
        private bool IsMouseOutsideViewport()
        {
            Vector3 l_mousePos = Input.mousePosition;
            return l_mousePos.x < 0 || l_mousePos.y < 0 ||
                   l_mousePos.x > Screen.width || l_mousePos.y > Screen.height;
        }
        #endregion Mouse Position Managing

        /// <summary>
        /// Called at the start of every show, so at most one panel is visible. It also stops the
        /// soot and cooldown countdowns, because they write into panels that are now hidden.
        /// </summary>
        private void HideHints()
        {
            m_simpleHint.Hide();
            m_stackHint.Hide();
            m_missionHint.Hide();
            m_solbevioHint.Hide();
            m_storageHint.Hide();
            m_recipeHint.Hide();
            m_packHint.Hide();
            m_houseHint.Hide();
            m_routeHint.Hide();

            // The corrupted label is hidden again here. SetTitleIsCorrupted is the only place that
            // turns it back on.
            if (m_simpleHint?.CorruptedText != null) m_simpleHint.CorruptedText.gameObject.SetActive(false);
            if (m_solbevioHint?.CorruptedText != null) m_solbevioHint.CorruptedText.gameObject.SetActive(false);
            if (m_statusEffectHint != null && m_statusEffectHint.IsEnabled) m_statusEffectHint.Hide();

            if (m_manageSootTime != null)
            {
                StopCoroutine(m_manageSootTime);
                m_manageSootTime = null;
            }

            // The cooldown readout is hidden only when a countdown coroutine was running;
            // otherwise the panel's own Hide is trusted to clear it.
            if (m_manageAbilityCooldown != null)
            {
                StopCoroutine(m_manageAbilityCooldown);
                m_manageAbilityCooldown = null;
                m_simpleHint.HideCooldownTime();
            }
        }

        /// <summary>
        /// Unlike the other Show methods, this one goes through the per-object queue, so a heat
        /// hint can be replaced by another queued hint and shown again when that one is hidden.
        /// </summary>
        public void ShowHeatHint(GameObject p_object, float p_progress, I2.Loc.LocalizedString p_title, I2.Loc.LocalizedString p_description, I2.Loc.LocalizedString p_progressText)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            // When the object is already queued, the factory from its first call is kept. A repeat
            // call then shows the progress and texts from the first call, and SetHeatProgress is
            // the way to change the bar afterwards.
            if (!m_queueHint.ContainsKey(p_object))
            {
                m_queueHint.Add(p_object, () => { return ShowHeatHintCoroutine(p_progress, p_title, p_description, p_progressText); });
                m_queueHintOrder.Insert(0, p_object);
            }

            // With two or more queued objects, panels are cleared before the new hint runs. The
            // coroutine also calls HideHints itself.
            if (m_queueHint.Count > 1) HideHints();

            // The factory is started on every call, even for an object that was already queued, so
            // the heat hint is redrawn each time.
            StartCoroutine(m_queueHint[p_object]());
        }

        /// <summary>
        /// The whole body runs at once inside StartCoroutine, before the yield break, so the panel
        /// is filled during the ShowHeatHint call itself.
        /// </summary>
        private IEnumerator ShowHeatHintCoroutine(float p_progress, I2.Loc.LocalizedString p_title, I2.Loc.LocalizedString p_description, I2.Loc.LocalizedString p_progressText)
        {
            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();

            m_simpleHint.Show(p_title, p_description);
            UpdateBgToMatchSize(m_simpleHint);

            SetHeatProgress(p_progress, p_progressText);

            if (m_enableOnHover) ShowWindow(m_hintSprite);
            yield break;
        }

        /// <summary>
        /// Changes only the heat bar and its label on the simple panel. It does not check which
        /// panel is showing.
        /// </summary>
        public void SetHeatProgress(float p_progress, I2.Loc.LocalizedString p_progressText)
        {
            m_simpleHint.ShowHeat(p_progress, p_progressText);
        }

        public void ShowAbilityHint(AbilityConfig p_abilityConfig, string p_title = "", string p_description = "")
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();

            m_simpleHint.Show(p_abilityConfig, p_title, p_description);
            UpdateBgToMatchSize(m_simpleHint);

            // The side panel is filled only when the ability has a config and the localized
            // description text maps to a known status-effect config; otherwise the side panel
            // stays hidden from HideHints.
            if (p_abilityConfig != null && m_statusEffectHint != null && Singleton<TextSystemBootstrapper>.Instance.TryGetConfigFromText(Singleton<ItemConfigsLocalizationManager>.Instance.GetDescription(p_abilityConfig), out StatusEffectTextsConfig.StatusEffectTextConfig l_Config))
            {
                m_statusEffectHint.Setup(l_Config);
            }

            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        private Coroutine m_manageAbilityCooldown;
        /// <summary>
        /// The shorter overload runs HideHints first, which stops any earlier cooldown coroutine. A
        /// new countdown starts only if the getter returns more than zero at this moment, and the
        /// getter may then be called a second time here.
        /// </summary>
        public void ShowAbilityHint(AbilityConfig p_abilityConfig, Func<float> p_getCooldown)
        {
            ShowAbilityHint(p_abilityConfig);
            if (p_getCooldown != null && p_getCooldown() > 0.0f)
            {
                if (m_manageAbilityCooldown != null) StopCoroutine(m_manageAbilityCooldown);
                m_manageAbilityCooldown = StartCoroutine(ManageAbilityCooldown(p_getCooldown));
            }
        }

        /// <summary>
        /// Shared scratch field that holds the text config most recently looked up by the
        /// status-effect overloads.
        /// </summary>
        private StatusEffectTextsConfig.StatusEffectTextConfig l_statusEffectTextConfig;
        public void ShowStatusEffectHint(StatusEffectConfig p_statusEffectConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();

            // The text config is looked up by the effect's type, and the localization manager
            // builds the description from the effect together with that text config.
            l_statusEffectTextConfig = m_statusEffectTextMatcher.GetStatusEffectTextConfig(p_statusEffectConfig.statusEffectType);
            string l_statusEffectdescription = Singleton<ItemConfigsLocalizationManager>.Instance.GetDescription(p_statusEffectConfig, l_statusEffectTextConfig);

            m_simpleHint.Show(l_statusEffectTextConfig.Name, l_statusEffectdescription);
            UpdateBgToMatchSize(m_simpleHint);

            if (m_statusEffectHint != null) m_statusEffectHint.Setup(l_statusEffectTextConfig);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowStatusEffectHint(StatusEffectTextsConfig.StatusEffectTextConfig p_statusEffectConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();

            m_simpleHint.Show(p_statusEffectConfig.Name, p_statusEffectConfig.Description);
            UpdateBgToMatchSize(m_simpleHint);

            if (m_statusEffectHint != null) m_statusEffectHint.Setup(p_statusEffectConfig);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        /// <summary>
        /// Fills the {Amount} and {Interval} placeholders of the description template itself. The
        /// panel then shows a live remaining time that starts from p_remainingTime.
        /// </summary>
        public void ShowStatusEffectHint(StatusEffectConfig p_statusEffect, float p_baseValue, float p_remainingTime)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();

            l_statusEffectTextConfig = m_statusEffectTextMatcher.GetStatusEffectTextConfig(p_statusEffect.statusEffectType);
            string l_statusEffectdescription = (string)l_statusEffectTextConfig.Description;
            // Negative effects show the absolute base value rounded up, for example -2.3 becomes
            // "3". Other effects use GetAmount, and the placeholder is left in the text when
            // GetAmount is empty.
            if (p_statusEffect.buffType == StatusEffectConfig.StatusEffectBuffType.NEGATIVE)
            {
                l_statusEffectdescription = l_statusEffectdescription.Replace("{Amount}", Mathf.CeilToInt(Mathf.Abs(p_baseValue)).ToString());
            }
            else if (p_statusEffect.GetAmount() != string.Empty)
            {
                l_statusEffectdescription = l_statusEffectdescription.Replace("{Amount}", p_statusEffect.GetAmount());
            }
            // {Interval} is replaced only when the effect reports an interval; otherwise the
            // placeholder text stays in the description.
            if(p_statusEffect.GetInterval() != string.Empty)
            {
                l_statusEffectdescription = l_statusEffectdescription.Replace("{Interval}", p_statusEffect.GetInterval());
            }

            m_simpleHint.ShowWithLiveStatusTime(l_statusEffectTextConfig.Name, l_statusEffectdescription, p_remainingTime);

            if (m_statusEffectHint != null) m_statusEffectHint.Setup(l_statusEffectTextConfig);
            UpdateBgToMatchSize(m_simpleHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void SetTitleIsCorrupted(bool p_isCorrupted, bool p_willBeDestroyed, FloatReference p_remainingSootTime)
        {
            // Only Simple and Solbevio hints have a title tint and a corrupted label. Other hint
            // types ignore the title part but still start the countdown.
            switch (m_currentHoverHintType)
            {
                case HoverHintType.Simple:
                    {
                        m_simpleHint.Title.color = p_isCorrupted ? m_corruptedColor : m_standardColor;
                        m_simpleHint.CorruptedText.gameObject.SetActive(p_willBeDestroyed);
                    }
                    break;
                case HoverHintType.Solbevio:
                    {
                        m_solbevioHint.Title.color = p_isCorrupted ? m_corruptedColor : m_standardColor;
                        m_solbevioHint.CorruptedText.gameObject.SetActive(p_willBeDestroyed);
                    }
                    break;
            }
            // When the card is not going to be destroyed, any countdown already running is left
            // alone. When it is, the old countdown is always stopped, and a new one starts only if
            // a time reference is given.
            if (p_willBeDestroyed)
            {
                if (m_manageSootTime != null)
                {
                    StopCoroutine(m_manageSootTime);
                    m_manageSootTime = null;
                }

                if (p_remainingSootTime != null)
                {
                    m_manageSootTime = StartCoroutine(ManageSootTime(p_remainingSootTime));
                }
            }
        }

        private Coroutine m_manageSootTime;
        /// <summary>
        /// Reads the shared reference every frame, so changes made elsewhere appear without another
        /// call. The loop ends once the value is zero or less, and the last text written stays on
        /// the label.
        /// </summary>
        private IEnumerator ManageSootTime(FloatReference p_remainingSootTime)
        {
            while (p_remainingSootTime.value > 0.0f)
            {
                // The localized text is the format string with the time as its {0} argument. Both
                // panels get the same text because only one of them is visible at a time.
                m_simpleHint.CorruptedText.text = string.Format(m_sootCorruptedText, p_remainingSootTime.value.ToString("F"));
                m_solbevioHint.CorruptedText.text = string.Format(m_sootCorruptedText, p_remainingSootTime.value.ToString("F"));
                yield return null;
            }
        }

        /// <summary>
        /// Asks the getter again every frame and stops on the first value of zero or less. It is
        /// also stopped from outside by HideHints and by a new ShowAbilityHint with a cooldown.
        /// </summary>
        private IEnumerator ManageAbilityCooldown(Func<float> p_getCooldown)
        {
            float l_cooldown;
            while ((l_cooldown = p_getCooldown()) > 0.0f)
            {
                m_simpleHint.ShowCooldownTime(l_cooldown);
                yield return null;
            }
            m_simpleHint.HideCooldownTime();
        }

        /// <summary>
        /// Builds a simple-panel hint for a normal card. All optional values are forwarded, and the
        /// panel decides what to display from them.
        /// </summary>
        public void ShowRegularCardHint(CardDataConfig p_cardDataConfig, string p_title = "", string p_description = "", int p_apValue = 0, IntReference p_taskSpeed = null, int p_uses = 0, int p_maxUses = 0, int p_amountOfGymTrainers = 0, string p_traderDescription = "", int p_amountOfMissionSolbevios = 0)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;
            HideHints();

            // The flavour text is turned on only when the card has NewFlavourText, and an empty
            // string is passed otherwise.
            m_simpleHint.SetFlavourTextState(p_cardDataConfig.NewFlavourText != null, p_cardDataConfig.NewFlavourText != null ? p_cardDataConfig.NewFlavourText : string.Empty, p_cardDataConfig);
            // The last argument is true when the card's Tag flags include CardTag.Radio.
            m_simpleHint.Show(p_cardDataConfig, p_title, p_description, p_taskSpeed, p_uses, p_maxUses, p_apValue, p_amountOfGymTrainers, p_traderDescription, p_amountOfMissionSolbevios, p_cardDataConfig.Tag.HasFlag(CardTag.Radio));

            UpdateBgToMatchSize(m_simpleHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowRecipeHint(RecipeConfig p_recipeConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Recipe;
            m_currentHoverHint = m_recipeHint;
            HideHints();

            m_recipeHint.Show(p_recipeConfig);

            UpdateBgToMatchSize(m_recipeHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowStoreHint(StoreDataConfig p_storeDataConfig, bool p_unlocked)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_packHint;

            HideHints();
            m_packHint.Show(p_storeDataConfig, p_unlocked);

            UpdateBgToMatchSize(m_packHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowTentHint(TentDataConfig p_tentDataConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;

            HideHints();
            m_simpleHint.Show(p_tentDataConfig.hoverHintTitle, p_tentDataConfig.hoverHintDescription);

            UpdateBgToMatchSize(m_simpleHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowPackHint(PackDataConfig p_packDataConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Pack;
            m_currentHoverHint = m_packHint;

            HideHints();
            m_packHint.Show(p_packDataConfig);

            UpdateBgToMatchSize(m_packHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowBlueprintHint(BlueprintCardDataConfig p_blueprintCardDataConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_recipeHint;

            HideHints();
            m_recipeHint.Show(p_blueprintCardDataConfig.recipeRevealed, p_blueprintCardDataConfig.NewFlavourText.ToString(), p_blueprintCardDataConfig);
            // The blueprint prefix is added after Show, so it goes onto the title that Show has
            // just written.
            m_recipeHint.AddBlueprintTitlePrefix();

            UpdateBgToMatchSize(m_recipeHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        /// <summary>
        /// Sets m_radioShowing before showing, and shows the card's NewCardName and NewDescription
        /// as title and description.
        /// </summary>
        public void ShowRadioHint(CardDataConfig p_cardDataConfig)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_radioShowing = true;
            ShowRegularCardHint(p_cardDataConfig, p_cardDataConfig.NewCardName, p_cardDataConfig.NewDescription);
        }

        /// <summary>
        /// Besides stopping both tracked coroutines, this empties the whole hint queue, so no
        /// queued hint comes back when the current one is hidden.
        /// </summary>
        private void ClearAllActiveHoverProcesses()
        {
            if (m_activeHoverCoroutine != null)
            {
                StopCoroutine(m_activeHoverCoroutine);
                m_activeHoverCoroutine = null;
            }

            if (m_activeBgUpdateCoroutine != null)
            {
                StopCoroutine(m_activeBgUpdateCoroutine);
                m_activeBgUpdateCoroutine = null;
            }
            m_queueHint.Clear();
            m_queueHintOrder.Clear();
        }

        /// <summary>
        /// With a hovered object, the hint is queued under that object. Without one, it is shown at
        /// once and nothing is queued.
        /// </summary>
        public void ShowBattleCardHint(FighterData p_fighterData, bool p_ownedByPlayer, Element p_element, GameObject p_object = null)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            if (p_object != null)
            {
                // Add to queue to display it later
                if (!m_queueHintOrder.Contains(p_object))
                {
                    // Membership is checked on the order list before adding to the dictionary.
                    // Because both collections change together, the key is not already in the
                    // dictionary.
                    m_queueHint.Add(p_object, () => { return ShowBattleCardHintCoroutine(p_fighterData, p_ownedByPlayer, p_element); });
                    m_queueHintOrder.Add(p_object);
                }

                // The hint starts at once only when it is the single queued entry. With other
                // entries ahead of it, it waits until HideWindow removes them.
                if (m_queueHintOrder.Count == 1)
                {
                    StartCoroutine(m_queueHint[p_object]());
                }
            }
            else
            {
                StartCoroutine(ShowBattleCardHintCoroutine(p_fighterData, p_ownedByPlayer, p_element));
            }
        }

        /// <summary>
        /// StartCoroutine runs this body up to its first yield at once. The queue is therefore
        /// cleared during the same call that queued the object, and a later HideWindow for that
        /// object does a full hide.
        /// </summary>
        private IEnumerator ShowBattleCardHintCoroutine(FighterData p_fighterData, bool p_ownedByPlayer, Element p_element)
        {
            // needed for the stat calculations in the hover hint
            p_fighterData.Update();
            
            m_currentHoverHintType = HoverHintType.Solbevio;
            m_currentHoverHint = m_solbevioHint;

            ClearAllActiveHoverProcesses();

            HideHints();
            m_solbevioHint.Show(p_fighterData, p_element);

            UpdateBgToMatchSize(m_solbevioHint);

            // The icon sprite picks the artwork for player or enemy ownership, and ShowWindow
            // compares it with the enemy sprite to choose the background.
            if (m_enableOnHover) ShowWindow(p_ownedByPlayer ? m_solbevioSprite : m_enemySolbevioSprite);

            yield return null;
        }

        public void ShowStorageHint(CardDataConfig p_storageData, List<CardDataConfig> p_cards)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Storage;
            m_currentHoverHint = m_storageHint;
            HideHints();
            m_storageHint.Show(p_storageData, p_cards);

            UpdateBgToMatchSize(m_storageHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowStackHint(List<CardDataConfig> p_cards,
                                  FloatReference p_taskProgressReference,
                                  FloatReference p_speedMultiplierReference,
                                  float p_taskTotalTime,
                                  RouteCatalogueConfig p_routes)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Stack;
            m_currentHoverHint = m_stackHint;
            HideHints();

            // The progress and speed references are handed to the panel, which can read them again
            // while it is visible.
            m_stackHint.Show(p_cards, p_taskProgressReference, p_speedMultiplierReference, p_taskTotalTime, p_routes);

            UpdateBgToMatchSize(m_stackHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowHouseHint(CardDataConfig p_houseDataConfig, CardDataConfig p_ownerDataConfig = null)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.House;
            m_currentHoverHint = m_houseHint;
            HideHints();
            m_houseHint.Show(p_houseDataConfig, p_ownerDataConfig);

            UpdateBgToMatchSize(m_houseHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowMissionHint(MissionDataConfig p_missionDataConfig, FloatReference p_missionRemainingTimeReference, FloatReference p_missionProgressReference)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Mission;
            m_currentHoverHint = m_missionHint;

            HideHints();

            // Flavour text is turned on only when the mission has newFlavourText, with an empty
            // string otherwise.
            m_missionHint.SetFlavourTextState(p_missionDataConfig.newFlavourText != null, p_missionDataConfig.newFlavourText != null ? p_missionDataConfig.newFlavourText : string.Empty);
            m_missionHint.Show(p_missionDataConfig, p_missionRemainingTimeReference, p_missionProgressReference);
            
            UpdateBgToMatchSize(m_missionHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        public void ShowRouteCardHint(CardDataConfig p_card, RouteCatalogueConfig p_routes, int p_apValue)
        {
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;
            if (CanShowHoverHint.BLOCKED) return;

            m_currentHoverHintType = HoverHintType.Simple;
            m_currentHoverHint = m_simpleHint;
            HideHints();

            m_simpleHint.Show(p_card, p_routes, p_apValue);
            UpdateBgToMatchSize(m_simpleHint);
            if (m_enableOnHover) ShowWindow(m_hintSprite);
        }

        /// <summary>
        /// Shows the window with the given icon by playing the entry animations.
        /// </summary>
        private void ShowWindow(Sprite p_icon)
        {
            // Set before the animation starts; the entry animation callback reads it to find out
            // whether the hover ended during the animation.
            m_isUnderCardHover = true;
            m_icon.sprite = p_icon;
            // The enemy background is used only when the icon is exactly the enemy Solbevio
            // sprite; every other icon gets the default background.
            m_background.sprite = p_icon == m_enemySolbevioSprite ? m_enemyBackground : m_defaultBackground;

            // Listeners hear about the new hover before any animation runs, and they get the type
            // recorded by the calling Show method.
            OnHoverStarted?.Invoke(m_currentHoverHintType);

            if (m_ignoreAnimOnShow && m_enableDisableAnimations.Animating)
                m_enableDisableAnimations.StopAllAnimations();

            if (m_enableDisableAnimations != null)
            {
                if (m_ignoreAnimOnShow && m_enableDisableAnimations.Animating)
                    m_enableDisableAnimations.StopAllAnimations();

                // Entry plays when interrupting is allowed, or when nothing is animating and the
                // last animation was LEAVE. A window that is already in the ENTRY state is not
                // animated again.
                if (m_ignoreAnimOnShow || (!m_enableDisableAnimations.Animating && m_enableDisableAnimations.m_currentState == UIAnimationType.LEAVE))
                {
                    m_enableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                    {
                        // If the hover ended while the entry animation was playing, the window
                        // waits m_leaveHoverTiming, plays LEAVE and then shrinks the background to
                        // zero.
                        if (!m_isUnderCardHover)
                        {
                            // mouse left during the length of the entry animation
                            StartCoroutine(WaitToHover(UIAnimationType.LEAVE, () =>
                            {
                                UpdateBgToMatchSize(null);
                            }));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Hides the window by playing the exit animations and then hiding the hint
        /// and clearing any data.
        /// </summary>
        public void HideWindow(GameObject p_object = null)
        {
            // Does nothing while something is dragged, so the window stays open during a drag. The
            // object argument is used only to take that object's hint out of the queue.
            if (HeldDraggableGlobal.HELD_DRAGGABLE) return;

            m_radioShowing = false;
            if (p_object != null)
            {
                // Only hide hint
                if (m_queueHintOrder.Contains(p_object))
                {
                    m_queueHintOrder.Remove(p_object);
                    m_queueHint.Remove(p_object);
                    // When other hints are still queued, the first one in the order list is shown
                    // and the window stays open. Otherwise this falls through to a full hide.
                    if (m_queueHintOrder.Count > 0)
                    {
                        StartCoroutine(m_queueHint[m_queueHintOrder[0]]());
                        return;
                    }
                }
            }

            // Cleared before the leave animation, so a ShowWindow call during that animation sets
            // it back to true and the leave callback can bring the window back.
            m_isUnderCardHover = false;
            OnHoverEnded?.Invoke(m_currentHoverHintType);

            // A resize that is still waiting is cancelled, so it cannot grow the background after
            // the hide.
            if (m_activeBgUpdateCoroutine != null)
            {
                StopCoroutine(m_activeBgUpdateCoroutine);
                m_activeBgUpdateCoroutine = null;
            }

            if (m_statusEffectHint != null && m_statusEffectHint.IsEnabled) m_statusEffectHint.Hide();

            if (m_enableDisableAnimations != null)
            {
                if (m_ignoreAnimOnHide && m_enableDisableAnimations.Animating)
                    m_enableDisableAnimations.StopAllAnimations();

                // Leave plays when interrupting is allowed, or when nothing is animating and the
                // last animation was ENTRY.
                if (m_ignoreAnimOnShow || (!m_enableDisableAnimations.Animating && m_enableDisableAnimations.m_currentState == UIAnimationType.ENTRY))
                {
                    m_enableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                    {
                        // A new hover started during the leave animation. After the wait, the
                        // window plays ENTRY again and sizes the background to the current hint.
                        if (m_isUnderCardHover)
                        {
                            StartCoroutine(WaitToHover(UIAnimationType.ENTRY, () =>
                            {
                                UpdateBgToMatchSize(m_currentHoverHint);
                            }));
                        }
                        else
                        {
                            // With no hover, the background targets go to zero, so the next show
                            // grows them from empty.
                            m_bgElementSizeMatcher.UpdateAllTargetSizes(Vector2.zero);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Cancels hover hint actions by playing $p_hoverAnimType (usually the opposite of the one playing now) until the timing is right.
        /// </summary>
        private IEnumerator WaitToHover(UIAnimationType p_hoverAnimType, Action p_afterAction = null)
        {
            // Waits m_leaveHoverTiming seconds before reversing. A re-entry is abandoned if the
            // hover ended during the wait; a leave is abandoned if a new hover started.
            yield return new WaitForSeconds(m_leaveHoverTiming);

            // For example, a pending re-entry with m_isUnderCardHover false compares false with
            // true, so the coroutine exits and plays nothing.
            if (m_isUnderCardHover != (p_hoverAnimType == UIAnimationType.ENTRY)) yield break;

            m_enableDisableAnimations.PlayAnimations(p_hoverAnimType, () =>
            {
                p_afterAction?.Invoke();
            });
            m_activeHoverCoroutine = null;
        }

        /// <summary>
        /// Corrects the visuals of the current or given Hover Hint by either updating the bag
        /// to us the exact same size it is or setting it to (0, 0).
        /// </summary>
        private void UpdateBgToMatchSize(HoverHint p_targetHoverHint = null)
        {
            // Only the latest request takes effect, because an earlier resize that has not yet run
            // is cancelled.
            if (m_activeBgUpdateCoroutine != null) StopCoroutine(m_activeBgUpdateCoroutine);
            m_activeBgUpdateCoroutine = StartCoroutine(WaitToUpdateBgSize(p_targetHoverHint));
        }

        private IEnumerator WaitToUpdateBgSize(HoverHint p_targetHoverHint)
        {
            // Waits one frame, so the content that was just filled has been laid out before it is
            // forced to rebuild and measured.
            yield return null;
            if (p_targetHoverHint != null)
            {
                // Single frame move
                // Mathf.Min here to prevent the background from being gigantic when the hint has large containers
                // that don't even matter for BG sizing reasons.

                LayoutRebuilder.ForceRebuildLayoutImmediate(p_targetHoverHint.ContentRect);

                // This is the full size of the content. Only its height is limited below; its
                // width is used as it is.
                Vector2 l_scrollContentSize = p_targetHoverHint.ContentRect.rect.size;

                RectTransform l_viewPort = p_targetHoverHint.ScrollViewport;
                if (l_viewPort != null)
                {
                    // For example, 400 units of content in a 250-unit viewport give a background
                    // height of 250; without a viewport the full 400 is used.
                    l_scrollContentSize.y = Mathf.Min(l_scrollContentSize.y, l_viewPort.rect.height);
                }

                m_bgElementSizeMatcher.UpdateAllTargetSizes(l_scrollContentSize);
            }
            else
            {
                m_bgElementSizeMatcher.UpdateAllTargetSizes(Vector2.zero);
            }

            // The handle is kept for one more frame after the sizes are set, so a hide during that
            // frame still stops this coroutine.
            yield return null;
            m_activeBgUpdateCoroutine = null;
        }

        /// <summary>
        /// Switches the background object between active and inactive on each call. It does not
        /// change m_isUnderCardHover or any animation state.
        /// </summary>
        public void EnableDisableHints()
        {
            if (m_background.gameObject.activeInHierarchy)
            {
                m_background.gameObject.SetActive(false);
                return;
            }

            m_background.gameObject.SetActive(true);
        }
    }
}
