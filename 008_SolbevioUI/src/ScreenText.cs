/*
 * Displays a single on-screen text banner: the day number when a day starts, preparation and
 * return messages pinned near the top, and timed messages that fade in and out. Timed displays run
 * a 0-to-1 tween that drives the canvas group alpha and hides the object at the end. m_displayId
 * is bumped by every ShowForSeconds and ShowInScreenPosition, so a newer display silences the
 * callbacks of an older tween. Text, font size and position are set through separate setters
 * before a Show call.
 */
using LZTween;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class ScreenText : Singleton<ScreenText>
    {
        /// <summary>
        /// Set by other code to make the next day banner include the event image and text;
        /// ShowCurrentDay clears it after one use.
        /// </summary>
        public bool DisplayNewEvent { get; set; }

        [FormerlySerializedAs("_defaultFontMaxSize")]
        [SerializeField]
        private float m_defaultFontMaxSize = 120f;

        [Header("Design")]
        [FormerlySerializedAs("_topDisplayPosition")]
        [SerializeField]
        private Vector2 m_topDisplayPosition;

        [FormerlySerializedAs("_mediumFontSize")]
        [SerializeField]
        private float m_mediumFontSize;

        [FormerlySerializedAs("_dayTextDisplayTime")]
        [SerializeField]
        private float m_dayTextDisplayTime;

        [SerializeField]
        private float m_dayWithEventTextDisplayTime;

        [Header("Animation")]
        [FormerlySerializedAs("_fadeInTime")]
        [SerializeField]
        private float m_fadeInTime;

        [FormerlySerializedAs("_fadeOutTime")]
        [SerializeField]
        private float m_fadeOutTime;
        
        [Header("References")]
        [FormerlySerializedAs("_textTMP")]
        [SerializeField]
        private TextMeshProUGUI m_textTMP;

        [Header("Event")]
        [SerializeField]
        private GameObject m_eventText;

        [SerializeField]
        private GameObject m_eventImage;

        [SerializeField]
        private LocalizedString m_newNewDayText;
        [SerializeField]
        private LocalizedString m_newExplorationPrepartionText;
        [SerializeField]
        private LocalizedString m_newRoutePreparationText;
        [SerializeField]
        private LocalizedString m_newWipeoutReturnText;
        [SerializeField]
        private LocalizedString m_newGiveUpExploringText;
        [SerializeField]
        private LocalizedString m_goButtonText;

        [SerializeField]
        private LocalizedString m_newEventText;

        [SerializeField]
        private CanvasGroup m_canvasGroup;
        /// <summary>
        /// Timing of the current timed display, read by UpdateShowAnimation.
        /// </summary>
        private float _displayTotalTime;
        private float _displayEllapsedTime;
        private bool l_starting;
        private bool l_ending;
        /// <summary>
        /// Display counter; tween callbacks act only while it still matches the value they
        /// captured.
        /// </summary>
        private int m_displayId;
        
        protected override void OnAwake()
        {
            base.OnAwake();
            // Subscribed once, so the day banner appears at every day start that does not come
            // from a load.
            GameTime.Instance.onStartDay += ShowCurrentDay;
        }

        private void ShowCurrentDay(bool p_loaded)
        {
            if (p_loaded)
                return;

            SetMaxFontSize(m_defaultFontMaxSize);
            // The day text is used as a format string with the current day as its only argument.
            SetText(string.Format(m_newNewDayText, GameTime.Instance.CurrentDay));
            m_eventImage.SetActive(DisplayNewEvent);
            m_eventText.SetActive(DisplayNewEvent);
            // A day with an event stays on screen for its own, separate duration.
            ShowForSeconds(DisplayNewEvent ? m_dayWithEventTextDisplayTime : m_dayTextDisplayTime);
            DisplayNewEvent = false;
        }

        [Button]
        public void ShowRoutePreparationText()
        {
            SetMaxFontSize(m_mediumFontSize);
            // Each preparation message takes the go button text as its format argument. It stays
            // at the top until Hide or another display replaces it, because no timer is started.
            SetText(string.Format(m_newRoutePreparationText,m_goButtonText));
            ShowInScreenPosition(m_topDisplayPosition);
        }

        [Button]
        public void ShowExplorePreparationText()
        {
            SetMaxFontSize(m_mediumFontSize);
            SetText(string.Format(m_newExplorationPrepartionText, m_goButtonText));
            ShowInScreenPosition(m_topDisplayPosition);
        }

        [Button]
        public void ShowWipeoutReturnText()
        {
            SetMaxFontSize(m_mediumFontSize);
            SetText(string.Format(m_newWipeoutReturnText, m_goButtonText));
            ShowInScreenPosition(m_topDisplayPosition);
        }

        [Button]
        public void ShowGiveUpExploringText()
        {
            SetMaxFontSize(m_mediumFontSize);
            SetText(string.Format(m_newGiveUpExploringText, m_goButtonText));
            ShowInScreenPosition(m_topDisplayPosition);
        }

        /// <summary>
        /// Sets no text; it shows whatever text is already set, for a set time, at the mirror of
        /// the top position.
        /// </summary>
        public void ShowEvolutionText(float p_time)
        {
            SetMaxFontSize(m_mediumFontSize);
            ShowForSeconds(p_time, -m_topDisplayPosition);
        }
        
        public void ShowForSeconds(float p_time, Vector2 p_pos = default)
        {
            // Uses the centre when no position is given.
            m_textTMP.GetComponent<RectTransform>().localPosition = p_pos;
            gameObject.SetActive(true);

            _displayTotalTime = p_time;
            _displayEllapsedTime = 0;

            // Starts invisible so the fade-in begins from zero.
            m_canvasGroup.alpha = 0;
            int l_id = ++m_displayId;
            // The captured id makes a superseded tween do nothing, so an older timer cannot change
            // the alpha of a newer display or hide it.
            TweenManager.TweenPercentage0to1(gameObject, p_time, p => { if (l_id == m_displayId) UpdateShowAnimation(p); })
                .SetOnCompleted(() => { if (l_id == m_displayId) Hide(); });
        }


        private void UpdateShowAnimation(float p_percentage)
        {
            _displayEllapsedTime = p_percentage * _displayTotalTime;

            // Fade-in wins when both ranges overlap on a short display. Example with a total of 3,
            // fade in 0.5 and fade out 1: alpha is 0.6 at 0.3 s, 1 at 1.5 s and 0.3 at 2.7 s. A
            // zero fade time never divides, because its comparison is then always false.
            l_starting = _displayEllapsedTime < m_fadeInTime;
            l_ending = _displayTotalTime - _displayEllapsedTime < m_fadeOutTime;
            m_canvasGroup.alpha = l_starting ? _displayEllapsedTime / m_fadeInTime :
                                    l_ending ? (_displayTotalTime - _displayEllapsedTime) / m_fadeOutTime : 1;
        }

        public void Show()
        {
            ShowInScreenPosition(Vector2.zero);
        }

        public void ShowInScreenPosition(Vector2 p_position)
        {
            // Bumping the id cancels any pending timed fade and hide, so this display stays up at
            // full alpha until Hide.
            m_displayId++;
            m_canvasGroup.alpha = 1;
            m_textTMP.GetComponent<RectTransform>().localPosition = p_position;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            // Leaves the id unchanged, so a running tween keeps setting alpha and calls Hide again
            // when it completes.
            gameObject.SetActive(false);
        }

        public void SetText(string p_text)
        {
            m_textTMP.text = p_text;
        }
        
        public void SetMaxFontSize(float p_maxSize)
        {
            m_textTMP.fontSizeMax = p_maxSize;
        }

        public void SetColor(Color p_color)
        {
            m_textTMP.color = p_color;
        }
    }
}
