/*
 * Runs the full-screen card evolution sequence. Show blocks keyboard and mouse commands and fills
 * in the texts. It also primes the image material with both card textures and a black tint, makes
 * the canvas visible, and starts ShowEvolution. That coroutine runs a timed script: a pause, a
 * shake of the target card, AnimChangingSilhouette blending the material back and forth while
 * scaling the image, a reveal, then a wait for a special left click. After the click it fades out
 * and hands control back to UIManager and navigation. Animation tuning is copied once from an
 * EvolutionUIConfig in Start.
 */
using System.Collections;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class EvolutionUI : FocusEventUI
    {
        [SerializeField] private Color m_solbevioSihouetteBalck = new(0, 0, 0, 1);
        /// <summary>
        /// Fully transparent; the non-shiny reveal fades the material tint from black to this.
        /// </summary>
        private Color m_solbevioSihouetteWhite = new(0, 0, 0, 0);
        /// <summary>
        /// White with zero alpha, assigned to the image colour once the reveal ends.
        /// </summary>
        private Color m_solbevioWhiteInitial = new(1, 1, 1, 0);
        [SerializeField] private TextMeshProUGUI m_envolvingText;
        [SerializeField] private TextMeshProUGUI m_envolvedSolbevioText;
        public Image baseEvolutionImage;
        [SerializeField] protected LocalizedString m_screenText2;
        [FormerlySerializedAs("_config")] [SerializeField, Expandable] private EvolutionUIConfig m_config;
        [SerializeField] private HoverHintManager m_staticHint;
        public HoverHintManager StaticHint => m_staticHint;
        [SerializeField] private UIAnimationBehaviour m_appearBGAndSillhouette;
        [SerializeField] private ObjectAnimationBehaviour m_shakeCardAnim;
        [SerializeField] private GameObject m_initialRaysParticleObject;
        [SerializeField] private GameObject m_finalRaysParticleObject;
        
        /// <summary>
        /// Copied from m_config in Start, so later edits to the asset do not reach a running
        /// instance.
        /// </summary>
        private int _amountOfAnimRepetitions;
        private float _totalEvolutionTime;
        private float _smallSize;
        private float _bigSize;
        private float _speed;
        private AnimationCurve _speedCurve;

        private void Start()
        {
            _amountOfAnimRepetitions = m_config.amountOfAnimRepetitions;
            _totalEvolutionTime = m_config.totalEvolutionTime;
            _smallSize = m_config.smallSize;
            _bigSize = m_config.bigSize;
            _speed = m_config.speed;
            _speedCurve = m_config.speedCurve;
        }

        public void Show(Transform p_target, BattleCardDataConfig p_baseEvolution, BattleCardDataConfig p_evolution, CardRarity p_cardRarity = CardRarity.NORMAL, System.Action p_onEnd = null)
        { 
            IsActive = true;
            InputManager.DisableKeyboardCommands();
            InputManager.DisableMouseCommands();

            m_envolvingText.text = string.Format(m_screenText, p_baseEvolution.NewCardName);
            m_envolvedSolbevioText.text = string.Format(m_screenText2, p_baseEvolution.NewCardName, p_evolution.NewCardName);

            // The material starts with a black _Color and _Lerp at 0. AnimChangingSilhouette later
            // drives _Lerp, and the reveal changes _Color or the image alpha.
            baseEvolutionImage.material.SetColor("_Color", m_solbevioSihouetteBalck);
            baseEvolutionImage.material.SetFloat("_Lerp", 0);
            baseEvolutionImage.material.SetTexture("_TexBase", p_baseEvolution.MainArtTexture);
            baseEvolutionImage.material.SetTexture("_TexToMorphing", p_evolution.MainArtTexture);

            CanvasGroup.alpha = 1;
            CanvasGroup.blocksRaycasts = true;
            CanvasGroup.interactable = true;
            // Show returns at once. p_onEnd runs mid-sequence at the reveal, not when the screen
            // closes.
            StartCoroutine(ShowEvolution(p_onEnd, p_target,  p_baseEvolution, p_evolution, p_cardRarity));
        }

        private IEnumerator ShowEvolution(System.Action p_onEnd, Transform p_target, BattleCardDataConfig p_from, BattleCardDataConfig p_to, CardRarity p_cardRarity = CardRarity.NORMAL)
        {
            // Reset here so a click from an earlier run cannot let this run skip the wait for
            // input.
            l_waitInput = true;
            Singleton<AudioManager>.Instance.PlayEvolutionSequence();
            
            float l_time = 0f;
            while (l_time < 0.7f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }
            Singleton<AudioManager>.Instance.Play(p_from.SolbevioSound, p_target.position);
            // Retargets the first entry animation of the shake behaviour at the given card, so
            // that list needs at least one entry.
            m_shakeCardAnim.entryUiAnimationsList[0].element = p_target.gameObject;
            yield return m_shakeCardAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            
            l_time = 0;

            while (l_time < 0.8f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }
            
            // The reveal waits until every silhouette pass has finished.
            yield return StartCoroutine(AnimChangingSilhouette());

            // SHINY rarity fades the whole image's alpha out. Other rarities fade the material tint
            // from black to a transparent colour, which reveals the art underneath.
            if (p_cardRarity == CardRarity.SHINY)
            {
                Color l_startColor = this.baseEvolutionImage.color;
                
                l_time = 0f;
                while (l_time < 0.3f)
                {
                    this.baseEvolutionImage.color = new Color(l_startColor.r, l_startColor.g, l_startColor.b, Mathf.Lerp(1f, 0, l_time / 0.3f));
                    yield return null;
                    l_time += Time.deltaTime;
                }
            }
            else
            {
                l_time = 0f;
                while (l_time < 0.3f)
                {
                    this.baseEvolutionImage.material.SetColor("_Color", Color.Lerp(m_solbevioSihouetteBalck, m_solbevioSihouetteWhite, l_time / 0.3f));
                    yield return null;
                    l_time += Time.deltaTime;
                }
                this.baseEvolutionImage.material.SetColor("_Color", m_solbevioSihouetteWhite);
            }

            l_time = 0;
            while (l_time < 0.05f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }

            // The particle effects swap at the moment the evolved card is revealed.
            this.m_initialRaysParticleObject.SetActive(false);
            this.m_finalRaysParticleObject.SetActive(true);
            
            
            m_envolvedSolbevioText.gameObject.SetActive(true);
            Singleton<AudioManager>.Instance.Play(p_to.SolbevioSound, p_target.position);
            
            baseEvolutionImage.color = m_solbevioWhiteInitial;

            // p_onEnd fires here, before any click. The inherited onEnd further down fires only
            // after the fade-out.
            p_onEnd?.Invoke();

            Singleton<UIManager>.Instance.SetEvolutionInspectCard();

            l_time = 0;
            while (l_time < 3f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }

            m_continueHintTMP?.gameObject.SetActive(true);
            
            l_time = 0;
            while (l_time < 0.3f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }
            // Clicks are accepted only about 3.3 seconds after the reveal: 3 s, then the continue
            // hint, then 0.3 s. Special inputs and the click listener are enabled together and
            // both are undone after the click.
            InputManager.EnableSpecialInputs();
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.AddListener(ClickedToContinue);
            while (l_waitInput)
            {
                yield return null;
            }
            
            Singleton<AudioManager>.Instance.StopEvolutionSequence();
            StaticHint.HideWindow();
            
            // Removed right after the wait so later clicks no longer change l_waitInput.
            InputManager.ON_MOUSE_LEFT_CLICK_SPECIAL.RemoveListener(ClickedToContinue);
            InputManager.DisableSpecialInputs();
            l_time = 0;
            while (l_time < 0.3f)
            {
                this.CanvasGroup.alpha = Mathf.Lerp(1f, 0f, l_time / 0.3f);
                yield return null;
                l_time += Time.deltaTime;
            }
            
            // IsActive drops only after the fade. UIManager and navigation are refreshed last,
            // once the canvas is hidden and no longer blocks raycasts.
            IsActive = false;
            onEnd?.Invoke();
            Singleton<UIManager>.Instance.SetEndEvolutionInspectCard();
            m_appearBGAndSillhouette.PlayLeaveAnimations();
            
            CanvasGroup.alpha = 0;
            CanvasGroup.blocksRaycasts = false;
            CanvasGroup.interactable = false;

            Singleton<UIManager>.Instance?.CheckIfEveryUIClosed();
            Singleton<GameUINavigationManager>.Instance.RefreshNavigation();
        }

        /// <summary>
        /// Cleared only by ClickedToContinue and set back to true at the start of each
        /// ShowEvolution.
        /// </summary>
        private bool l_waitInput = true;

        void ClickedToContinue()
        {
            l_waitInput = false;
        }
        /// <summary>
        /// Working values for AnimChangingSilhouette, kept as fields rather than locals.
        /// </summary>
        private Vector3 l_smallSize;
        private Vector3 l_bigSize;
        private float l_speedMultiplier;
        private float l_adjustedDuration;
        private float l_elapsedTime;
        private float l_lerp;

        IEnumerator AnimChangingSilhouette()
        {
            l_smallSize = Vector3.one * _smallSize;
            l_bigSize = Vector3.one * _bigSize;
            l_lerp = 0;
            for (int i = 0; i < _amountOfAnimRepetitions; i++)
            {
                l_elapsedTime = 0;
                
                // Calcule a velocidade ajustada com base na progressão no ciclo
                l_speedMultiplier = 1f - _speedCurve.Evaluate((float)i / (_amountOfAnimRepetitions - 1));
                
                // i / (n - 1) runs from 0 on the first pass to 1 on the last, so the curve shapes
                // how pass length changes. With total 20 and speed 1, a curve value of 0.25 gives
                // 20 * 0.75 = 15 seconds for that pass.
                l_adjustedDuration = _totalEvolutionTime / _speed * l_speedMultiplier;
                // Uses <= so a zero-length pass still runs one frame, with ratio forced to 1.
                while (l_elapsedTime <= l_adjustedDuration)
                {
                    float l_ratio = l_adjustedDuration > 0 ? l_elapsedTime / l_adjustedDuration : 1f;
                    // Pass 0 and other even passes sweep 0 to 1, and odd passes sweep 1 to 0, so
                    // _Lerp ping-pongs between its ends. With the default 40 passes, the last
                    // index 39 is odd and ends near 0.
                    if (i == 0)
                    {
                        l_lerp = l_ratio;
                    }
                    else if (i % 2 != 0)
                    {
                        l_lerp = 1 - l_ratio;
                    }
                    else
                    {
                        l_lerp = l_ratio;
                    }
                    
                    baseEvolutionImage.material.SetFloat("_Lerp", l_lerp);
                    // t is 1 - |_Lerp - 0.5| * 2, so scale is bigSize when _Lerp is 0 or 1 and
                    // smallSize at 0.5. At _Lerp 0.25, t is 0.5, giving 2.5 with the defaults 4
                    // and 1.
                    baseEvolutionImage.transform.localScale = Vector3.Lerp(l_bigSize, l_smallSize, 1 - (Mathf.Abs(l_lerp - 0.5f) * 2));
                    // Time is added before yielding, so a pass can end without a frame at ratio
                    // exactly 1.
                    l_elapsedTime += Time.deltaTime;
                    yield return null;
                }
            }
        }

        private float l_temp = 0;
        /// <summary>
        /// The blend factor is elapsed seconds, not seconds over p_time. Color.Lerp clamps it, so
        /// the colour reaches p_color2 at one second, and the final assignment sets it exactly once
        /// p_time has passed.
        /// </summary>
        IEnumerator LerpColor(Image p_image, Color p_color1, Color p_color2, float p_time = 1, System.Action p_onStart = null, System.Action onEnd = null)
        {
            this.l_temp = 0;
            p_onStart?.Invoke();
            while (this.l_temp < p_time)
            {
                l_temp += Time.deltaTime;
                p_image.color = Color.Lerp(p_color1, p_color2, this.l_temp);
                yield return null;
            }

            p_image.color = p_color2;
            onEnd?.Invoke();
        }
    }
}
