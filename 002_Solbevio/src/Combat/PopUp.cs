/*
 * Shows one popup: a moving text or icon, an ability banner, or a heal or damage number handed to
 * a DamageGraphics object. Play resets the object, lets SetupPopUp fill in text, colours and flags
 * from the PopUpData, and then picks a path. Ability popups play their own entry and exit
 * animations at once; all other types go through PlayAnimation. Heal and damage popups finish
 * after one frame; the others wait until SetCanAnimate(true) releases them, then fade and move
 * together. Each path ends by deactivating the GameObject, and that is what lets PopUpBehavior
 * hand the popup out again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using I2.Loc;
using LocalizedString = I2.Loc.LocalizedString;
using TMPro;
using NaughtyAttributes;
using Solbevio.GameMechanics;
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.Combat
{
    public class PopUp : MonoBehaviour
    {
        /// <summary>
        /// Gate checked by PlayAnimation; Play and OnEnable close it, and PopUpBehavior or the
        /// debug button opens it.
        /// </summary>
        [Header("Info")]
        [SerializeField, ReadOnly] private bool m_canAnimate;
        public PopUpData GetCurrentPopUp => m_currentPopUp;

        [Header("Localization")]
        [SerializeField] private LocalizedString m_unlockSkillText;
        [SerializeField] private LocalizedString m_unlockAbilityText;
        [SerializeField] private LocalizedString m_fullHealText;

        [Header("References")]
        [SerializeField] private GeneralGameSettingsConfig m_settings;
        [SerializeField] private ObjectAnimationBehaviour m_animationBehaviour;
        [SerializeField] private ObjectAnimation m_animation;
        [SerializeField] private TextMeshPro m_mainText;
        [SerializeField] private TextMeshPro m_attributeText;
        [SerializeField] private SpriteRenderer m_iconSpriteRenderer;

        [Header("Settings")]
        [SerializeField] private AnimationCurve m_fadeCurve;
        public float m_currentTime { get; private set; }
        /// <summary>
        /// Overwritten from the data by each Play; PopUpBehavior waits this long after releasing
        /// this popup.
        /// </summary>
        public float DelayBeforeNextPopUp { get; private set; } = 1.3f;

        /// <summary>
        /// These flags are filled in by SetupPopUp and applied by PlayAnimation once the gate
        /// opens.
        /// </summary>
        private bool m_shouldActivateHealAndDamageText = false;
        private bool m_shouldActivateMainText = false;
        private bool m_shouldActivateAttributeText = false;
        private bool m_shouldActivateSpriteRenderer = false;

        /// <summary>
        /// Fade targets: ManageFade lerps each element from fully clear up to these colours.
        /// </summary>
        private Color m_mainTextColor = Color.white;
        private Color m_attributeTextColor = Color.white;
        private Color m_attributeSpriteColor = Color.white;

        private PopUpData m_currentPopUp;


        //Abilities
        public PopUpType m_type { get; private set; }

        [Header("Abilities")]
        [SerializeField] private GameObject m_abilityParent;
        [SerializeField] private SpriteRenderer m_abilityBG;
        [SerializeField] private SpriteRenderer m_abilityIcon;
        [SerializeField] private TextMeshPro m_abilityName;
        [SerializeField] private Color m_activeColor;
        [SerializeField] private Color m_passiveColor;
        [SerializeField] private ObjectAnimationBehaviour m_abilityAnim;
        [SerializeField] private ObjectAnimationBehaviour m_useAbilityAnim;

        [SerializeField] private DamageGraphics m_damageGraphicsPrefab;

        [Header("Debug")]
        [SerializeField] private AbilityConfig m_debugAbilityConfig;


        /// <summary>
        /// Hides all three elements and makes them transparent, so nothing shows before the fade
        /// starts.
        /// </summary>
        private void DeactivateContent()
        {
            m_attributeText.gameObject.SetActive(false);
            m_attributeText.color = Color.clear;
            m_mainText.gameObject.SetActive(false);
            m_mainText.color = Color.clear;
            m_iconSpriteRenderer.gameObject.SetActive(false);
            m_iconSpriteRenderer.color = Color.clear;

            m_shouldActivateHealAndDamageText = false;
            m_shouldActivateMainText = false;
            m_shouldActivateSpriteRenderer = false;
            m_shouldActivateAttributeText = false;
        }

        private void OnEnable()
        {
            DeactivateContent();
            SetCanAnimate(false);
        }
        private void OnDisable()
        {
            // With the data cleared, PopUpBehavior treats a later queue entry for this popup as
            // running on game time.
            m_currentPopUp = null;

            StopAllCoroutines();
            SetCanAnimate(false);

            m_abilityParent.SetActive(false);
            m_abilityAnim.StopAllCoroutines();
        }
        public void Play(PopUpData p_data)
        {
            m_currentPopUp = p_data;

            m_animation.shouldMove = true;
            m_animation.useLocalPosition = true;
            if (p_data.RandomDirection)
            {
                // Random.insideUnitCircle gives a point within radius 1, so the popup ends
                // somewhere within Distance of its start. Otherwise it rises straight up; for
                // example, a Distance of 2.5 ends at local (0, 2.5, 0).
                m_animation.finalLocalPosition = Random.insideUnitCircle * p_data.Distance;
            }
            else
            {
                m_animation.finalLocalPosition = Vector3.up * p_data.Distance;
            }
            m_animation.moveAnimationTime = p_data.AnimationTime;

            DelayBeforeNextPopUp = p_data.DelayBeforeNextPopUp;

            // A reused popup may still have a run in progress, so this clears it first. SetupPopUp
            // must come before the branch below, because it sets the heal and damage flag and
            // l_damageGraphics, which PlayAnimation and PopUpBehavior read.
            StopAllCoroutines();
            DeactivateContent();
            SetCanAnimate(false);
            SetupPopUp(p_data);

            if (m_currentPopUp.Type == PopUpType.LEARN_ABILITY)
            {
                // Ability popups need a non-null Ability. The exit animation starts only from the
                // entry callback, and the object turns off only after the exit finishes; this path
                // never waits on m_canAnimate.
                m_abilityBG.color = m_currentPopUp.Ability is ActiveAbilityConfig ? m_activeColor : m_passiveColor;
                m_abilityIcon.sprite = m_currentPopUp.Ability.icon;
                m_abilityName.text = m_currentPopUp.Ability.AbilityName;
                m_abilityAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    m_abilityAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                    {
                        gameObject.SetActive(false);
                    });
                });
            }
            else if (m_currentPopUp.Type == PopUpType.USE_ABILITY)
            {
                m_abilityBG.color = m_currentPopUp.Ability is ActiveAbilityConfig ? m_activeColor : m_passiveColor;
                m_abilityIcon.sprite = m_currentPopUp.Ability.icon;
                m_abilityName.text = m_currentPopUp.Ability.AbilityName;
                m_useAbilityAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    m_useAbilityAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () =>
                    {
                        gameObject.SetActive(false);
                    });
                });
            }
            else
            {
                StartCoroutine(PlayAnimation());
            }
        }

        public void SetCanAnimate(bool p_canAnimate)
        {
            m_canAnimate = p_canAnimate;
        }

        /// <summary>
        /// The DamageGraphics instance last created for this popup; it is kept across plays so a
        /// new heal or damage can add onto one that is still animating.
        /// </summary>
        public DamageGraphics l_damageGraphics { get; private set; }
        private IEnumerator PlayAnimation()
        {
            if (m_shouldActivateHealAndDamageText)
            {
                // The argument is -1 for a player-owned target and 1 otherwise. This path never
                // waits for the gate, so heal and damage numbers appear at once even when queued.
                l_damageGraphics.Animate(m_currentPopUp.OwnedByPlayer ? -1 : 1);

                yield return null; // Esperar un frame

                SetCanAnimate(false);
                // The popup turns itself off after one frame; the DamageGraphics object was
                // created separately through InstantiatorManager.
                gameObject.SetActive(false);
                yield break;
            }
            while (m_canAnimate == false) yield return null;

            // Making the move animation the only entry animation means PlayEnteryAnimations runs
            // just this popup's movement.
            m_animationBehaviour.entryUiAnimationsList.Clear();
            m_animationBehaviour.entryUiAnimationsList.Add(m_animation);

            StartCoroutine(ManageFade());

            m_mainText.gameObject.SetActive(m_shouldActivateMainText);
            m_attributeText.gameObject.SetActive(m_shouldActivateAttributeText);
            m_iconSpriteRenderer.gameObject.SetActive(m_shouldActivateSpriteRenderer);

            m_animationBehaviour.PlayEnteryAnimations();


            // Closing the gate again makes any later reuse of this popup wait for a fresh release.
            SetCanAnimate(false);
            while (m_animationBehaviour.Animating) yield return null;

            gameObject.SetActive(false);
        }

        private IEnumerator ManageFade()
        {
            // The fade lasts as long as the move. Time is added before the curve is evaluated, so
            // the first frame already uses a fraction above zero; for example, with 1.5 seconds,
            // 0.75 elapsed evaluates the curve at 0.5. A length of zero skips the loop and leaves
            // the colours clear.
            float totalTime = m_animation.moveAnimationTime;
            m_currentTime = 0;
            while (m_currentTime < totalTime)
            {

                m_currentTime += (m_currentPopUp.IgnoreGameTimeScale ? Time.deltaTime : GameTime.DeltaTime);

                float t = m_fadeCurve.Evaluate(m_currentTime / totalTime);

                m_mainText.color = Color.Lerp(Color.clear, m_mainTextColor, t);
                m_attributeText.color = Color.Lerp(Color.clear, m_attributeTextColor, t);
                m_iconSpriteRenderer.color = Color.Lerp(Color.clear, m_attributeSpriteColor, t);

                yield return null;
            }
        }

        private void SetupPopUp(PopUpData p_data)
        {
            // NONE data leaves every element hidden, as DeactivateContent left it, but Play still
            // sends it through PlayAnimation.
            if (p_data == null || p_data.Type == PopUpType.NONE) return;

            m_shouldActivateHealAndDamageText = false;
            m_shouldActivateMainText = false;
            m_shouldActivateSpriteRenderer = false;
            m_shouldActivateAttributeText = false;

            m_mainTextColor = Color.white;
            m_attributeSpriteColor = Color.white;
            m_attributeTextColor = Color.white;

            m_type = p_data.Type;
            switch (p_data.Type)
            {
                case PopUpType.LEVEL_UP:
                    m_mainText.text = p_data.Message;
                    m_shouldActivateMainText = true;
                    break;
                case PopUpType.ATTRIBUTE_UP:
                    m_attributeTextColor = m_settings.GetColorByAttribute(p_data.Attribute);
                    m_attributeSpriteColor = m_settings.GetColorByAttribute(p_data.Attribute);
                    m_iconSpriteRenderer.sprite = m_settings.GetIconByAttribute(p_data.Attribute);
                    // Amount is shown with a leading plus sign: 3 gives "+3" and 2.5 gives "+2.5".
                    m_attributeText.text = string.Format("+{0}", p_data.Amount);
                    m_shouldActivateAttributeText = true;
                    m_shouldActivateSpriteRenderer = true;
                    break;
                case PopUpType.STORAGE_FULL:
                    // ManageFade replaces this colour every frame once it runs.
                    m_mainText.color = Color.white;
                    m_mainText.text = p_data.Message;
                    m_shouldActivateMainText = true;
                    break;
                case PopUpType.LEARN_ABILITY:
                case PopUpType.USE_ABILITY:
                    // The localized string's {0} receives a newline plus the ability name; an
                    // ability of neither config type keeps the previous text.
                    if (p_data.Ability is ActiveAbilityConfig)
                    {
                        m_mainText.text = string.Format(m_unlockSkillText, "\n" + p_data.Ability.AbilityName);
                    }
                    else if (p_data.Ability is PassiveAbilityConfig)
                    {
                        m_mainText.text = string.Format(m_unlockAbilityText, "\n" + p_data.Ability.AbilityName);
                    }
                    m_shouldActivateMainText = true;
                    break;
                case PopUpType.HEAL_GENERAL:
                case PopUpType.HEAL_ABILITY:
                case PopUpType.HEAL_EQUIPMENT:
                case PopUpType.HEAL_STATUS_EFFECT:
                    // A new DamageGraphics is created at this popup's position only when none
                    // exists or the last one has finished; otherwise the amount goes to the one
                    // still animating, with the flag set to true. Amount is cast to int, so 7.9
                    // becomes 7.
                    if (l_damageGraphics == null || l_damageGraphics.Animating == false)
                    {
                        l_damageGraphics = InstantiatorManager.Instance.Instantiate<DamageGraphics>(m_damageGraphicsPrefab, transform.position);
                        l_damageGraphics.SetHeal((int)p_data.Amount, false);
                    }
                    else
                    {
                        l_damageGraphics.SetHeal((int)p_data.Amount, true);
                    }

                    m_shouldActivateHealAndDamageText = true;
                    break;
                case PopUpType.TAKE_DAMAGE:
                    if (l_damageGraphics == null || l_damageGraphics.Animating == false)
                    {
                        l_damageGraphics = InstantiatorManager.Instance.Instantiate<DamageGraphics>(m_damageGraphicsPrefab, transform.position);
                        l_damageGraphics.SetDamage((int)p_data.Amount, p_data.Strength, p_data.Critical, false);
                    }
                    else
                    {
                        l_damageGraphics.SetDamage((int)p_data.Amount, p_data.Strength, p_data.Critical, true);
                    }

                    m_shouldActivateHealAndDamageText = true;
                    break;

                // EVOLVE sets no flags, so PlayAnimation waits for the gate and then animates with
                // nothing visible.
                case PopUpType.EVOLVE:
                    break;
            }

        }


        /// <summary>
        /// NaughtyAttributes shows this as an inspector button, which plays a learn-ability popup
        /// built from the debug config.
        /// </summary>
        [Button()]
        private void DebugUnlockAbility()
        {
            Play(new PopUpData(PopUpType.LEARN_ABILITY, m_debugAbilityConfig));
        }
        [Button()]
        private void DebugSetCanAnimate()
        {
            SetCanAnimate(true);
        }
    }
}
