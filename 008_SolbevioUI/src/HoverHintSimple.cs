/*
 * Fills a simple hover hint panel with a title, a description and optional stats for several kinds
 * of subject: plain text, a card, an ability, a route card, heat progress, cooldowns and
 * status-effect buffs. Each Show overload writes the texts, switches its panels on or off and sets
 * the canvas group alpha to 1. Hide clears the trader, radio and task-speed flags. The per-frame
 * update loop reads those flags and the stored task-speed reference, so values set by Show keep
 * refreshing until Hide. A separate coroutine counts down a status-effect time and rewrites the
 * description from its template as it goes.
 */
using LZTween;
using Solbevio.Adaptors;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class HoverHintSimple : HoverHint
    {
        #region Public Variables
        public TextMeshProUGUI Title => m_simpleCardTitleTMP;
        #endregion

        #region Private Variables

        [Header("References")]
        [SerializeField, FormerlySerializedAs("_simpleCardTitleTMP")] private TextMeshProUGUI m_simpleCardTitleTMP;
        [SerializeField] private GameObject m_statsParentObject;
        [SerializeField, FormerlySerializedAs("_simpleCardDescriptionTMP")] private TextMeshProUGUI m_simpleCardDescriptionTMP;
        [SerializeField] private GameObject m_simpleTaskSpeedPanel;
        [SerializeField] private TextMeshProUGUI m_simpleTaskSpeedText;
        [SerializeField] private GameObject m_simpleUsesPanel;
        [SerializeField] private TextMeshProUGUI m_simpleUsesText;
        /// <summary>
        /// Used as a format pattern for the uses line, which receives the current uses and the
        /// maximum as its first two arguments.
        /// </summary>
        [SerializeField] private LocalizedString m_usesLocalization;
        /// <summary>
        /// Its term is looked up through I2 each frame while a trader card is shown, then formatted
        /// with the current task speed value.
        /// </summary>
        [SerializeField] private I2.Loc.LocalizedString m_traderUpdateTime;
        /// <summary>
        /// Optional; SetFlavourTextState does nothing when this is unassigned.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_flavourText;

        [Header("Heat")]
        [SerializeField] private GameObject m_simpleHeatPanel;
        [SerializeField] private TextMeshProUGUI m_simpleHeatText;
        [Header("Cooldown")]
        [SerializeField] private GameObject m_cooldownPanel;
        [SerializeField] private TextMeshProUGUI m_cooldownTimeTMP;

        [Header("Status Effect")]
        [SerializeField] private HoverHintSolbevioBuff m_buffEntry;

        //Reference
        private IntReference m_currentTaskSpeed;

        // Variables
        private bool m_showTaskSpeed;
        /// <summary>
        /// Set by the card Show for trader cards and cleared by Hide; while it is set, the update
        /// loop rewrites the flavour text every frame.
        /// </summary>
        private bool m_trader;
        /// <summary>
        /// While set, the update loop copies m_radioDescription into the flavour text every frame,
        /// so a call to UpdateRadioDescription appears on the next frame.
        /// </summary>
        private bool m_radio;
        private string m_radioDescription;
        /// <summary>
        /// Seconds left on the live status effect, counted down in game time by
        /// UpdateStatusEffectTimeCoroutine.
        /// </summary>
        private float m_statusEffectRemainingTime;
        /// <summary>
        /// Description holding a {StatusTime} placeholder, filled again from the remaining time on
        /// each tick.
        /// </summary>
        private string m_statusEffectDescriptionTemplate;
        /// <summary>
        /// Handle of the running countdown; the plain Show stops it so an old template does not
        /// keep ticking over a new description.
        /// </summary>
        private Coroutine m_statusEffectTimeCoroutine;
        #endregion

        #region Local Variables
        /// <summary>
        /// Scratch fields that the Show overloads use in place of locals; no value in them is read
        /// across calls.
        /// </summary>
        private int l_amount;
        private string l_tempDescription;
        private string l_tempCardName;
        private string l_tempTraderDescriptionParam;
        private string l_attributeName;
        #endregion
        #region Protected and Internal Methods
        /// <summary>
        /// Runs the base loop alongside its own. The task-speed text refreshes only while the hint
        /// is visible and the card Show has turned it on, but the trader and radio flavour texts
        /// are rewritten every frame whatever the alpha.
        /// </summary>
        protected override IEnumerator UpdateCoroutine()
        {
            StartCoroutine(base.UpdateCoroutine());
            while (true)
            {
                if (m_canvasGroup.alpha > 0)
                {
                    if (m_currentTaskSpeed != null)
                    {
                        if (m_showTaskSpeed)
                        {
                            m_simpleTaskSpeedText.text = $"{m_currentTaskSpeed.value}";
                        }
                    }
                }
                if (m_trader)
                {
                    if (m_currentTaskSpeed != null)
                    {
                        // The trader term is a format pattern whose {0} takes the current task
                        // speed, so a speed of 5 is written in as 5.
                        SetFlavourTextState(true, string.Format(I2.Loc.LocalizationManager.GetTranslation(m_traderUpdateTime.mTerm), m_currentTaskSpeed.value), null);
                    }
                }
                if (m_radio)
                {
                    SetFlavourTextState(true, m_radioDescription, null);
                }


                yield return null;
            }
        }
        /// <summary>
        /// Clears the flags that the update loop reads, so nothing rewrites the hint after it is
        /// hidden, then hides the flavour text and stops any status countdown.
        /// </summary>
        public override void Hide()
        {
            base.Hide();
            m_radio = false;
            m_trader = false;
            m_showTaskSpeed = false;
            SetFlavourTextState(false, "", null);
            if (m_statusEffectTimeCoroutine != null)
            {
                StopCoroutine(m_statusEffectTimeCoroutine);
            }
        }

        /// <summary>
        /// Plain text variant: shows only the title and the description, and switches off the uses,
        /// task speed, stats, heat and buff panels.
        /// </summary>
        public void Show(string p_title, string p_description)
        {
            // Stopping the countdown first keeps an earlier live status time from overwriting this
            // description.
            if (m_statusEffectTimeCoroutine != null)
            {
                StopCoroutine(m_statusEffectTimeCoroutine);
                m_statusEffectTimeCoroutine = null;
            }

            m_simpleCardTitleTMP.text = p_title;
            m_simpleCardDescriptionTMP.text = p_description;
            m_simpleUsesPanel.SetActive(false);
            m_simpleTaskSpeedPanel.SetActive(false);
            m_statsParentObject.SetActive(false);
            if (m_simpleHeatPanel != null)
            {
                m_simpleHeatPanel.SetActive(false);
            }
            if (m_buffEntry != null)
            {
                m_buffEntry.gameObject.SetActive(false);
            }

            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Shows a description whose {StatusTime} placeholder holds the remaining seconds rounded
        /// up, then keeps it ticking; for example 2.3 seconds first shows 3, then shows 2 once the
        /// time drops to 2.0 or less.
        /// </summary>
        public void ShowWithLiveStatusTime(string p_title, string p_descriptionTemplate, float p_remainingTime)
        {
            // Show runs before the countdown starts because Show stops any running countdown; in
            // the reverse order it would stop the new one.
            Show(p_title, p_descriptionTemplate.Replace("{StatusTime}", Mathf.CeilToInt(p_remainingTime).ToString()));

            m_statusEffectDescriptionTemplate = p_descriptionTemplate;
            m_statusEffectRemainingTime = p_remainingTime;
            m_statusEffectTimeCoroutine = StartCoroutine(UpdateStatusEffectTimeCoroutine());
        }
        private IEnumerator UpdateStatusEffectTimeCoroutine()
        {
            // Ends when the time reaches zero; the clamp at zero makes the last text read 0.
            while (m_statusEffectRemainingTime > 0f)
            {
                // Game time counts as paused when its scale is near zero, so the countdown freezes
                // and the text is not rewritten.
                if (!Mathf.Approximately(GameTime.TimeScale, 0f))
                {
                    m_statusEffectRemainingTime = Mathf.Max(0f, m_statusEffectRemainingTime - GameTime.DeltaTime);

                    m_simpleCardDescriptionTMP.text = m_statusEffectDescriptionTemplate.Replace("{StatusTime}", Mathf.CeilToInt(m_statusEffectRemainingTime).ToString());
                }
                yield return null;
            }
            m_statusEffectTimeCoroutine = null;
        }
        /// <summary>
        /// Card variant. It picks the title and the base description, then builds the description
        /// in steps: a trader card takes p_traderDescription, an info card takes a localized info
        /// text chosen by gamepad mode, and several lookups each fill the current {0} placeholder
        /// when they return something. Finally it formats a number in, sets the task speed and uses
        /// panels, and stores the radio flag.
        /// </summary>
        public void Show(CardDataConfig p_cardDataConfig, string p_title = "", string p_description = "", IntReference p_trainerTaskSpeed = null, int p_cardUses = 0, int p_maxUses = 0, int p_apValue = 0, int p_amountOfGymTrainers = 0, string p_traderDescription = "", int p_amountOfMissionSolbevios = 0, bool p_radio = false)
        {
            // Stored for the update loop, which reads it every frame.
            m_currentTaskSpeed = p_trainerTaskSpeed;
            m_showTaskSpeed = false;
            // An empty argument means the card's own name or description is used.
            m_simpleCardTitleTMP.text = p_title == "" ? p_cardDataConfig.NewCardName : p_title;
            l_tempDescription = p_description == "" ? p_cardDataConfig.NewDescription : p_description;
            // The stats area starts visible for cards that show uses or are trainers; a gym
            // trainer count further down can also turn it on.
            m_statsParentObject.SetActive(p_cardDataConfig.ShowUsesOnHint || p_cardDataConfig.Tag.HasFlag(CardTag.Trainer));
            if (m_simpleHeatPanel != null)
            {
                m_simpleHeatPanel.SetActive(false);
            }
            if (m_buffEntry != null)
            {
                m_buffEntry.gameObject.SetActive(false);
            }

            m_trader = false;
            if (p_cardDataConfig.Tag.HasFlag(CardTag.Trader))
            {
                m_trader = true;
                l_tempDescription = p_traderDescription;
            }
            else if (p_cardDataConfig.IsInfoCard)
            {
                l_tempDescription = ItemConfigsLocalizationManager.Instance.GetDescriptionByInfoCardData
                    (p_cardDataConfig, InputManager.InGamepadMode);
            }
            // Each lookup below returns an empty string when it does not apply; a non-empty result
            // is formatted into the {0} of the text built so far.
            l_tempTraderDescriptionParam = ItemConfigsLocalizationManager.Instance.GetTraderDescription(p_cardDataConfig);

            if (l_tempTraderDescriptionParam != string.Empty)
            {
                l_tempDescription = string.Format(l_tempDescription, l_tempTraderDescriptionParam);
            }
            // Number to format into the description: the heal amount first, then the AP value when
            // heal is zero and AP is positive, then the use amount. For example, heal 0 and AP 3
            // give 3.
            l_amount = ItemConfigsLocalizationManager.Instance.GetHealAmountByCardData(p_cardDataConfig);

            // Check if Ap exists from warp/use card for uses card
            if (l_amount == 0 && p_apValue > 0)
            {
                l_amount = p_apValue;
            }

            if (l_amount == 0)
            {
                l_amount = ItemConfigsLocalizationManager.Instance.GetUseAmountByCardData(p_cardDataConfig);
            }
            // A status description replaces the whole text instead of being formatted into it.
            l_tempCardName = ItemConfigsLocalizationManager.Instance.GetDescriptionByCardDataWithStatus
                (p_cardDataConfig);
            if (l_tempCardName != string.Empty)
            {
                l_tempDescription = l_tempCardName;
                l_tempCardName = string.Empty;
            }
            l_tempCardName = ItemConfigsLocalizationManager.Instance.GetBuilderStructureByCardData
                (p_cardDataConfig);
            if (l_tempCardName != string.Empty)
            {
                l_tempDescription = string.Format(l_tempDescription, l_tempCardName);
                l_tempCardName = string.Empty;
            }
            l_tempCardName = ItemConfigsLocalizationManager.Instance.GetTaskCardAndQuantityByCardData
                (p_cardDataConfig);
            if (l_tempCardName != string.Empty)
            {
                l_tempDescription = string.Format(l_tempDescription, l_tempCardName);
                l_tempCardName = string.Empty;
            }
            l_tempCardName = ItemConfigsLocalizationManager.Instance.GetDesertScoutCardByCardData
                (p_cardDataConfig);
            if (l_tempCardName != string.Empty)
            {
                l_tempDescription = string.Format(l_tempDescription, l_tempCardName);
                l_tempCardName = string.Empty;
            }

            // Passes the text by ref so the input sprite matcher can rewrite it for cards flagged
            // with a specific button.
            InputSpriteMatcher.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs
                (p_cardDataConfig.GetHasSpecificButtonOnDescription, ref l_tempDescription);

            // A non-zero mission count overrides whatever amount was found above; for example, 2
            // replaces an amount of 3.
            if (p_amountOfMissionSolbevios != 0)
            {
                l_amount = p_amountOfMissionSolbevios;
            }

            // With an amount, the amount fills {0}; without one, a scout order fills {0} when
            // there is one, and otherwise the text is used as it is.
            if (l_amount != 0)
            {
                m_simpleCardDescriptionTMP.text = string.Format(l_tempDescription, l_amount);
            }
            else
            {
                if (ItemConfigsLocalizationManager.Instance.GetScoutOrderByCardData
                (p_cardDataConfig) != string.Empty)
                {
                    m_simpleCardDescriptionTMP.text = string.Format(l_tempDescription,
                        ItemConfigsLocalizationManager.Instance.GetScoutOrderByCardData(p_cardDataConfig));
                }
                else
                {
                    m_simpleCardDescriptionTMP.text = l_tempDescription;
                }
            }

            // The panel is shown only for trainer cards that have a speed reference; the update loop
            // then keeps this text current.
            if (p_cardDataConfig.Tag.HasFlag(CardTag.Trainer) && p_trainerTaskSpeed != null)
            {
                m_showTaskSpeed = true;
                m_simpleTaskSpeedText.text = m_currentTaskSpeed.value.ToString();
                m_simpleTaskSpeedPanel.SetActive(true);
            }
            else
            {
                m_simpleTaskSpeedPanel.SetActive(false);
            }

            // A gym trainer count takes priority over normal uses, showing for example 1/4, and
            // forces the stats area on even if it was hidden above.
            if (p_amountOfGymTrainers != 0)
            {
                m_simpleUsesText.text = $"{p_cardUses}/{p_amountOfGymTrainers}";
                m_statsParentObject.SetActive(true);
                m_simpleUsesPanel.SetActive(true);
            }
            else if (p_cardDataConfig.ShowUsesOnHint)
            {
                m_simpleUsesText.text = string.Format(m_usesLocalization, p_cardUses, p_maxUses);
                m_simpleUsesPanel.SetActive(true);
            }
            else
            {
                m_simpleUsesPanel.SetActive(false);
            }

            // Stored last; while set, the update loop keeps the flavour text equal to the radio
            // description.
            m_radio = p_radio;

            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Writes the text even when hiding. With a card config, book attributes in the text are
        /// first replaced through the localization manager.
        /// </summary>
        public void SetFlavourTextState(bool p_state, string p_flavourText, CardDataConfig p_cardDataConfig)
        {
            if (m_flavourText == null)
            {
                return;
            }
            m_flavourText.text = (p_cardDataConfig != null) ? ItemConfigsLocalizationManager.Instance.ReplaceBookAttribute(p_cardDataConfig, p_flavourText) : p_flavourText;
            m_flavourText.gameObject.SetActive(p_state);
        }

        /// <summary>
        /// Ability variant: an empty title or description falls back to the ability's name or its
        /// localized description, and the uses, task speed, heat, cooldown and buff panels start
        /// hidden.
        /// </summary>
        public void Show(AbilityConfig p_abilityConfig, string p_title = "", string p_description = "")
        {
            string title = p_title == "" ? p_abilityConfig.AbilityName : p_title;
            m_simpleCardTitleTMP.text = title;
            m_simpleCardDescriptionTMP.text = p_description == "" ? ItemConfigsLocalizationManager.Instance.GetDescription(p_abilityConfig) : p_description;

            m_simpleUsesPanel.SetActive(false);
            m_simpleTaskSpeedPanel.SetActive(false);
            if (m_simpleHeatPanel != null)
            {
                m_simpleHeatPanel.SetActive(false);
            }
            if (m_cooldownPanel != null)
            {
                m_cooldownPanel.SetActive(false);
            }
            if (m_buffEntry != null)
            {
                m_buffEntry.gameObject.SetActive(false);
            }

            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Shows the remaining cooldown with one decimal in the current culture, so 2.34 gives
        /// 2.3s; does nothing when there is no cooldown panel.
        /// </summary>
        public void ShowCooldownTime(float p_remainingTime)
        {
            if (m_cooldownPanel == null)
            {
                return;
            }
            m_cooldownPanel.SetActive(true);
            m_cooldownTimeTMP.text = p_remainingTime.ToString("0.0") + "s";
        }

        public void HideCooldownTime()
        {
            if (m_cooldownPanel != null)
            {
                m_cooldownPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the buff row with the effect's name, attribute, value and operation, plus the
        /// given base value and remaining time; skipped when no buff entry is assigned.
        /// </summary>
        public void SetupBuffEntry(StatusEffectConfig p_statusEffect, float p_baseValue, float p_remainingTime)
        {
            if (m_buffEntry == null)
            {
                return;
            }
            m_buffEntry.gameObject.SetActive(true);
            m_buffEntry.SetEffect(p_statusEffect.EffectName, p_remainingTime,
                p_statusEffect.attribute, p_baseValue, p_statusEffect.value, p_statusEffect.operation);
        }

        /// <summary>
        /// Route card variant: the title is the route's formatted name for this card, and the
        /// description's {0} takes the heal amount, or the AP value when heal is zero and AP is
        /// positive.
        /// </summary>
        public void Show(CardDataConfig p_cardDataConfig, RouteCatalogueConfig p_routes, int p_apValue)
        {
            m_simpleCardTitleTMP.text = p_routes.GetRouteByCard(p_cardDataConfig).FormatedRouteName;
            m_simpleUsesPanel.SetActive(false);
            m_simpleTaskSpeedPanel.SetActive(false);
            if (m_simpleHeatPanel != null)
            {
                m_simpleHeatPanel.SetActive(false);
            }
            if (m_buffEntry != null)
            {
                m_buffEntry.gameObject.SetActive(false);
            }

            l_amount = ItemConfigsLocalizationManager.Instance.GetHealAmountByCardData(p_cardDataConfig);

            // Check if Ap exists from warp/use card for new routesCard
            if (l_amount == 0 && p_apValue > 0)
            {
                l_amount = p_apValue;
            }
            if (l_amount != 0)
            {
                l_tempDescription = string.Format(p_cardDataConfig.NewDescription, l_amount);
            }
            else
            {
                l_tempDescription = p_cardDataConfig.NewDescription;
            }

            InputSpriteMatcher.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs
                (p_cardDataConfig.GetHasSpecificButtonOnDescription, ref l_tempDescription);
            m_simpleCardDescriptionTMP.text = l_tempDescription;

            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// P1 writes the progress fraction as a percent with one decimal after the label, so 0.456
        /// shows as 45.6 percent.
        /// </summary>
        public void ShowHeat(float p_progress, I2.Loc.LocalizedString p_progressText)
        {
            m_statsParentObject.SetActive(true);
            if (m_simpleHeatPanel != null)
            {
                m_simpleHeatPanel.SetActive(true);
            }

            m_simpleHeatText.text = $"{p_progressText}: {p_progress:P1}";
        }

        /// <summary>
        /// Only stores the text; the update loop shows it on the next frame while the radio flag is
        /// set.
        /// </summary>
        public void UpdateRadioDescription(string p_description)
        {
            m_radioDescription = p_description;
        }
        #endregion
    }
}
