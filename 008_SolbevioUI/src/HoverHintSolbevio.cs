/*
 * Fills a fighter hover hint with the card's name, description, element, level and experience bar,
 * its combat stats and the bonuses on them. Show stores the fighter data and the health reference,
 * writes every text once, and reveals the hint three frames later by setting alpha to 1; Hide
 * stops that pending reveal. The update loop then rewrites health when it changes, and rewrites
 * the stats and bonuses every frame from the same stored fighter data. The cooldown rows are
 * filled through ShowAbilitiesCooldown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using Solbevio.Localization;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LocalizationManager = Solbevio.Localization.LocalizationManager;

namespace Solbevio.UI
{
    public partial class HoverHintSolbevio : HoverHint
    {
        #region Public Variables
        public TextMeshProUGUI Title => m_cardTitleTMP;

        #endregion

        #region Private Variables

        [Header("References")]
        [SerializeField] private IconMatcherConfig m_iconMatcherConfig;
        [SerializeField] private TextMeshProUGUI m_cardTitleTMP;
        [SerializeField] private TextMeshProUGUI m_cardDescriptionTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioHealthTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioAttackTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioCombatSpeedTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioTaskSpeedTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioCriticalChance;
        [SerializeField] private TextMeshProUGUI m_solbevioLevelTMP;
        [SerializeField] private TextMeshProUGUI m_solbevioElementTMP;
        [SerializeField] private Image m_elementIcon;
        [SerializeField] private RectTransform m_xpFillRT;
        [SerializeField] private LocalizedString m_levelLoc;

        [Header("Bonuses")]
        [SerializeField] private TextMeshProUGUI m_lifeBonus;
        [SerializeField] private TextMeshProUGUI m_attackBonus;
        [SerializeField] private TextMeshProUGUI m_attackSpeedBonus;
        [SerializeField] private TextMeshProUGUI m_taskSpeedBonus;
        [SerializeField] private TextMeshProUGUI m_criticalBonus;
        /// <summary>
        /// Colors for positive and negative bonuses in the bonus texts.
        /// </summary>
        [SerializeField] private Color m_buffColor;
        [SerializeField] private Color m_debuffColor;

        // Variables
        private float m_xpFullFill;
        /// <summary>
        /// Maximum health from the fighter's attributes, fixed when Show runs.
        /// </summary>
        private int m_maxHealth;
        /// <summary>
        /// Last health value written, so the loop rewrites the text only when health changes.
        /// </summary>
        private int m_previousHealth;

        // References
        private IntReference m_currentHealth;
        private FighterData m_fighterData;
        private Coroutine m_waitToSetVisibile;
        #endregion

        #region Unity Methods

        /// <summary>
        /// The full bar width is the parent width less the fill's left offset on both sides; for
        /// example, a parent 200 wide with an offset of 4 gives 192.
        /// </summary>
        private void Awake()
        {
            m_xpFullFill = m_xpFillRT.parent.GetComponent<RectTransform>().sizeDelta.x - 2 * m_xpFillRT.anchoredPosition.x;
        }

        #endregion
        #region Methods
        /// <summary>
        /// Runs beside the base loop. Health text is rewritten only while the hint is visible and
        /// the value has changed; attack, speeds, critical chance and bonuses are rewritten every
        /// frame whenever fighter data is set.
        /// </summary>
        protected override IEnumerator UpdateCoroutine()
        {
            StartCoroutine(base.UpdateCoroutine());
            while (true)
            {
                if (m_canvasGroup.alpha > 0)
                {
                    if (m_currentHealth != null)
                    {
                        if (m_previousHealth != m_currentHealth.value)
                        {
                            m_solbevioHealthTMP.text = m_currentHealth.value.ToString() + " / " +
                            m_maxHealth.ToString();
                            m_previousHealth = m_currentHealth.value;
                        }
                    }
                }

                if (m_fighterData != null)
                {
                    m_solbevioAttackTMP.text = m_fighterData.attributes.attack.ToString(CultureInfo.InvariantCulture);
                    m_solbevioCombatSpeedTMP.text = m_fighterData.attributes.combatSpeed.ToString(CultureInfo.InvariantCulture);
                    m_solbevioTaskSpeedTMP.text = m_fighterData.attributes.taskSpeed.ToString(CultureInfo.InvariantCulture);
                    // Critical chance is a fraction, so 0.15 shows as 15%.
                    m_solbevioCriticalChance.text = Mathf.RoundToInt(m_fighterData.attributes.criticalChance * 100).ToString(CultureInfo.InvariantCulture) + "%";

                    UpdateBonusDisplays();
                }

                yield return null;
            }
        }
        /// <summary>
        /// Writes every field at once, then defers visibility; a repeat call stops the earlier
        /// wait, so only one reveal is ever pending.
        /// </summary>
        public void Show(FighterData p_fighterData, Solbevio.SO.Element p_element)
        {
            // Falls back to this object's canvas group when none is assigned.
            if (m_canvasGroup == null)
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }
            m_fighterData = p_fighterData;
            m_currentHealth = p_fighterData.health;
            m_previousHealth = m_currentHealth.value;
            m_maxHealth = (int)p_fighterData.attributes.health;
            m_cardTitleTMP.text = p_fighterData.cardBehavior.Name;
            m_cardDescriptionTMP.text = p_fighterData.cardBehavior.Description;
            m_elementIcon.sprite = m_iconMatcherConfig.GetIcon(p_element);
            m_solbevioHealthTMP.text = m_currentHealth.value.ToString() + "/" + m_maxHealth.ToString();
            m_solbevioAttackTMP.text = p_fighterData.attributes.attack.ToString(CultureInfo.InvariantCulture);
            m_solbevioCombatSpeedTMP.text = p_fighterData.attributes.combatSpeed.ToString(CultureInfo.InvariantCulture);
            m_solbevioTaskSpeedTMP.text = p_fighterData.attributes.taskSpeed.ToString(CultureInfo.InvariantCulture);
            m_solbevioCriticalChance.text = (m_fighterData.attributes.criticalChance * 100).ToString("0.#", CultureInfo.InvariantCulture);
            m_solbevioElementTMP.text = LocalizationManager.Instance.GetSolbevioElement(p_element);

            ShowAbilitiesCooldown(p_fighterData.abilitiesInCooldownInfo);
            DefineFighterXp(p_fighterData.cardBehavior, p_fighterData.level, p_fighterData.xp);

            UpdateBonusDisplays();

            if (m_waitToSetVisibile != null)
            {
                StopCoroutine(m_waitToSetVisibile);
            }
            // The hint keeps its current alpha for three frames before it is shown.
            m_waitToSetVisibile = StartCoroutine(WaitToSetVisibile());
        }

        /// <summary>
        /// Stopping the wait keeps a pending reveal from showing the hint after it has been hidden.
        /// </summary>
        public override void Hide()
        {
            if (m_waitToSetVisibile != null)
            {
                StopCoroutine(m_waitToSetVisibile);
            }
            base.Hide();
        }

        /// <summary>
        /// Does nothing until there is fighter data with level-scaled attributes.
        /// </summary>
        private void UpdateBonusDisplays()
        {
            if (m_fighterData?.levelScaledAttributes == null) return;
            UpdateBonus(m_lifeBonus, m_fighterData.levelScaledAttributes.health, m_fighterData.attributes.health);
            UpdateBonus(m_attackBonus, m_fighterData.levelScaledAttributes.attack, m_fighterData.attributes.attack);
            UpdateBonus(m_attackSpeedBonus, m_fighterData.levelScaledAttributes.combatSpeed, m_fighterData.attributes.combatSpeed);
            UpdateBonus(m_taskSpeedBonus, m_fighterData.levelScaledAttributes.taskSpeed, m_fighterData.attributes.taskSpeed);
            UpdateBonus(m_criticalBonus, m_fighterData.levelScaledAttributes.criticalChance, m_fighterData.attributes.criticalChance, true);
        }

        /// <summary>
        /// Shows the base value and the signed difference to the final value, both rounded, with
        /// the difference in the buff or debuff color. For example, base 10 and final 13 give
        /// (10+3) with +3 in the buff color; as a percentage, 0.05 and 0.10 give (5+5). A
        /// difference of zero hides the text.
        /// </summary>
        private void UpdateBonus(TextMeshProUGUI p_tmp, float p_base, float p_final, bool p_isPercentage = false)
        {
            int baseValue = Mathf.RoundToInt(p_isPercentage ? p_base * 100 : p_base);
            int bonusValue = Mathf.RoundToInt(p_isPercentage ? p_final * 100 : p_final) - baseValue;

            if (bonusValue == 0)
            {
                p_tmp.gameObject.SetActive(false);
                return;
            }

            p_tmp.gameObject.SetActive(true);

            string colorValue = ColorUtility.ToHtmlStringRGB(bonusValue > 0 ? m_buffColor : m_debuffColor);
            string coloredBonus = bonusValue > 0 ? $"+{bonusValue}" : $"{bonusValue}";
            p_tmp.text = $"({baseValue}<color=#{colorValue}>{coloredBonus}</color>)";
        }

        private IEnumerator WaitToSetVisibile()
        {
            yield return null;
            yield return null;
            yield return null;
            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Works out levels earned from experience not yet applied: it takes the cost of each next
        /// level from the curve until the experience runs short, and the rest becomes the bar
        /// fraction. A curve value that floors below one counts as a cost of one.
        /// </summary>
        private void DefineFighterXp(BattleCardBehavior p_battleCardBehavior, int level, int currentXp)
        {
            // Example: at level 2 with 250 experience and curve costs of 100, 120 and 150 for
            // levels 3, 4 and 5, two levels are earned, 30 remains, the bar fills 30/150 = 0.2 and
            // the level reads 4.
            int xpToNewLevel = Mathf.Max(1, Mathf.FloorToInt(p_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(level + 1)));

            int l_newLevels = 0;
            while (currentXp >= xpToNewLevel)
            {
                l_newLevels++;
                currentXp -= xpToNewLevel;
                xpToNewLevel = Mathf.Max(1, Mathf.FloorToInt(p_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(level + l_newLevels + 1)));
            }

            // After the loop the experience is below the cost, so the fraction is at least 0 and
            // below 1.
            float fill = (float)currentXp / xpToNewLevel;
            p_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(currentXp);
            m_solbevioLevelTMP.text = $"{m_levelLoc} {level + l_newLevels}";
            m_xpFillRT.sizeDelta = new Vector2(m_xpFullFill * (fill % 1), m_xpFillRT.sizeDelta.y);
        }
        #endregion
    }
}
