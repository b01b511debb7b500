/*
 * Base class for hover hint panels that are shown and hidden through a CanvasGroup's alpha. While
 * the panel is visible, a per-frame coroutine checks whether the scroll content is taller than its
 * parent. Once it is, the coroutine scrolls the ScrollRect back and forth and pauses at each end.
 * Subclasses fill the panel with helpers that group cards or tags by count, either as 'Nx name'
 * text lines or as reused HoverHintCardEntry rows. Those helpers share scratch collections held in
 * fields, so each call clears and overwrites the previous result.
 */
using Solbevio.Localization;
using Solbevio.SO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public abstract class HoverHint : MonoBehaviour
    {
        [Header("Base References")]
        [FormerlySerializedAs("_scrollView")]
        [SerializeField]
        private ScrollRect m_scrollView;
        [FormerlySerializedAs("_scrollViewContent")]
        [SerializeField]
        private RectTransform m_scrollViewContent;
        [FormerlySerializedAs("_canvasGroup")]
        [SerializeField]
        protected CanvasGroup m_canvasGroup;
        [SerializeField]
        private RectTransform m_contentRect;
        [SerializeField]
        private TextMeshProUGUI m_corruptedText;

        /// <summary>
        /// Speed in content units per second; UpdatePingPongScroll converts it to a normalized step
        /// using the scrollable length.
        /// </summary>
        private float m_scrollSpeed;
        /// <summary>
        /// Seconds to pause at each end before reversing.
        /// </summary>
        private float m_pingPongDelay;
        private float m_pingPongDelayEllapsedTime;
        /// <summary>
        /// -1 moves toward the bottom (normalized 0) and +1 toward the top (normalized 1).
        /// </summary>
        private int m_scrollDirection = -1;

        /// <summary>
        /// True while pausing at an end; Hide sets it, so each showing also pauses at the top
        /// before moving.
        /// </summary>
        private bool m_scrollReachedLimit;
        private bool m_contentIsTooBig;

        /// <summary>
        /// Per-frame scratch values for UpdatePingPongScroll.
        /// </summary>
        private float l_scrollLength;
        private float l_scrollNextPosition;

        private Coroutine m_updateCoroutine;

        public RectTransform ContentRect
        {
            get { return m_contentRect; }
        }
        public RectTransform ScrollViewport
        {
            get { return m_scrollView == null ? null : m_scrollView.viewport; }
        }

        public TextMeshProUGUI CorruptedText
        {
            get { return m_corruptedText; }
        }
        public float ScrollSpeed
        {
            get { return m_scrollSpeed; }
            set { m_scrollSpeed = value; }
        }
        public float PingPongDelay
        {
            get { return m_pingPongDelay; }
            set { m_pingPongDelay = value; }
        }

        private void OnEnable()
        {
            // The loop starts on every enable and runs until disable.
            m_updateCoroutine = StartCoroutine(UpdateCoroutine());
        }
        private void OnDisable()
        {
            if (m_updateCoroutine != null)
            {
                StopCoroutine(m_updateCoroutine);
                m_updateCoroutine = null;
            }
        }

        /// <summary>
        /// Each frame while the alpha is above 0, measures the content until it is found too big,
        /// then switches to ping-pong scrolling.
        /// </summary>
        protected virtual IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                if (m_canvasGroup.alpha > 0)
                {
                    if (m_contentIsTooBig)
                    {
                        UpdatePingPongScroll();
                    }
                    else
                    {
                        CheckContentSize();
                    }
                }

                yield return null;
            }
        }

        private void CheckContentSize()
        {
            // Content counts as too big only when taller than its direct parent; once true it is
            // not rechecked until the hint is hidden, so the scroll keeps running until then.
            m_contentIsTooBig = m_scrollViewContent != null && m_scrollViewContent.sizeDelta.y > ((RectTransform)m_scrollViewContent.parent).sizeDelta.y;
        }

        /// <summary>
        /// Alternates between waiting m_pingPongDelay at an end and moving one step toward the
        /// other end.
        /// </summary>
        private void UpdatePingPongScroll()
        {
            if (m_scrollReachedLimit)
            {
                m_pingPongDelayEllapsedTime += Time.deltaTime;

                if (m_pingPongDelayEllapsedTime > m_pingPongDelay)
                {
                    m_pingPongDelayEllapsedTime = 0;
                    m_scrollReachedLimit = false;
                }
            }
            else
            {
                // The scrollable distance is content height minus parent height, which
                // CheckContentSize has already found to be positive.
                l_scrollLength = m_scrollViewContent.sizeDelta.y - ((RectTransform)m_scrollViewContent.parent).sizeDelta.y;
                // Converts speed to a normalized step: with speed 100, content 600 and parent 400,
                // the length is 200, so each second moves 0.5 of the range and a pass from end to
                // end takes 2 seconds.
                l_scrollNextPosition = m_scrollView.verticalNormalizedPosition + m_scrollSpeed / l_scrollLength * m_scrollDirection * Time.deltaTime;

                // A step past the target end is clamped to that end exactly, then the direction
                // flips and the pause begins.
                if (m_scrollDirection > 0 && l_scrollNextPosition >= 1 || m_scrollDirection < 0 && l_scrollNextPosition <= 0)
                {
                    m_scrollView.verticalNormalizedPosition = m_scrollDirection > 0 ? 1 : 0;
                    m_scrollDirection = -m_scrollDirection;
                    m_scrollReachedLimit = true;
                }
                else
                {
                    m_scrollView.verticalNormalizedPosition = l_scrollNextPosition;
                }
            }
        }

        /// <summary>
        /// Scratch collections shared by the listing helpers below; CountByConfig returns
        /// l_cardsCount itself, so a dictionary obtained from one call is cleared by the next.
        /// </summary>
        Dictionary<CardDataConfig, int> l_cardsCount = new Dictionary<CardDataConfig, int>();
        Dictionary<int, int> l_tagsCout = new Dictionary<int, int>();
        StringBuilder l_listedCards = new StringBuilder(), l_listedTags = new StringBuilder();
        List<CardDataConfig> l_configs = new List<CardDataConfig>();
        string l_quantity, l_name;
        IEnumerator<KeyValuePair<CardDataConfig, int>> l_enumerator;
        List<HoverHintCardEntry> l_listedCardsHover;
        int l_index;
        CardDataConfig l_cardData;
        HoverHintCardEntry l_entry;

        /// <summary>
        /// Builds one 'Nx name' line per distinct config in p_cards. Route-tagged cards take their
        /// name from the route catalogue, Equipment-tagged cards from the equipment localization,
        /// and all others from NewCardName.
        /// </summary>
        protected string ListedCards(CardDataConfig[] p_cards, RouteCatalogueConfig p_routes)
        {
            l_configs.Clear();

            for (int i = 0; i < p_cards.Length; i++)
            {
                l_configs.Add(p_cards[i]);
            }

            l_cardsCount = CountByConfig(l_configs);
            l_enumerator = l_cardsCount.GetEnumerator();
            l_listedCards.Clear();

            while (l_enumerator.MoveNext())
            {
                l_quantity = l_enumerator.Current.Value.ToString();

                // The key came from p_cards, so this search always finds a match and sets l_name
                // for that key.
                for (int i = 0; i < p_cards.Length; i++)
                {
                    if (p_cards[i] == l_enumerator.Current.Key)
                    {
                        l_name = p_cards[i].Tag.HasFlag(CardTag.Route) ? p_routes.GetRouteByCard(p_cards[i]).FormatedRouteName
                            : p_cards[i].Tag.HasFlag(CardTag.Equipment) ? ItemConfigsLocalizationManager.Instance.GetNameByEquipmentCard(p_cards[i])
                            : (string)p_cards[i].NewCardName;
                        break;
                    }
                }

                l_listedCards.AppendLine(l_quantity + "x " + l_name);
            }

            return l_listedCards.ToString();
        }

        /// <summary>
        /// Shows one entry row per distinct config with its count. Rows are reused from
        /// p_listParent's children by index, and child 0 is cloned when more are needed, so the
        /// parent needs at least one child carrying HoverHintCardEntry. Returns a newly built list
        /// of the rows in use.
        /// </summary>
        protected List<HoverHintCardEntry> ListCardsWithIcons(CardDataConfig[] p_cards, RectTransform p_listParent)
        {
            l_configs.Clear();

            for (int i = 0; i < p_cards.Length; i++)
            {
                l_configs.Add(p_cards[i]);
            }

            l_cardsCount = CountByConfig(l_configs);

            l_listedCardsHover = new List<HoverHintCardEntry>();
            l_index = 0;

            l_enumerator = l_cardsCount.GetEnumerator();

            while (l_enumerator.MoveNext())
            {
                l_entry = p_listParent.childCount > l_index ? p_listParent.GetChild(l_index).GetComponent<HoverHintCardEntry>()
                    : Instantiate(p_listParent.GetChild(0).GetComponent<HoverHintCardEntry>(), p_listParent);

                l_cardData = null;

                for (int i = 0; i < p_cards.Length; i++)
                {
                    if (p_cards[i] == l_enumerator.Current.Key)
                    {
                        l_cardData = p_cards[i];
                        break;
                    }
                }

                l_entry.Setup(l_cardData, l_enumerator.Current.Value);

                l_entry.gameObject.SetActive(true);

                l_listedCardsHover.Add(l_entry);

                ++l_index;
            }

            // Rows beyond the distinct-config count stay in the hierarchy but are deactivated; for
            // example, 5 children and 3 distinct cards leave children 3 and 4 hidden.
            for (int i=l_cardsCount.Count; i < p_listParent.childCount; i++)
            {
                p_listParent.GetChild(i).gameObject.SetActive(false);
            }

            return l_listedCardsHover;
        }

        /// <summary>
        /// Tallies occurrences keyed by config; every repeat of a config increments its count.
        /// </summary>
        protected Dictionary<CardDataConfig, int> CountByConfig(List<CardDataConfig> p_configs)
        {
            l_cardsCount.Clear();

            for (int i = 0; i < p_configs.Count; i++)
            {
                if (l_cardsCount.ContainsKey(p_configs[i]))
                {
                    l_cardsCount[p_configs[i]]++;
                }
                else
                {
                    l_cardsCount.Add(p_configs[i], 1);
                }
            }

            return l_cardsCount;
        }

        /// <summary>
        /// The same tally as CountByConfig, but for integer tag values, written into l_tagsCout.
        /// </summary>
        protected Dictionary<int, int> CountByTag(List<int> p_tags)
        {
            l_tagsCout.Clear();

            for (int i = 0; i < p_tags.Count; i++)
            {
                if (l_tagsCout.ContainsKey(p_tags[i]))
                {
                    l_tagsCout[p_tags[i]]++;
                }
                else
                {
                    l_tagsCout.Add(p_tags[i], 1);
                }
            }

            return l_tagsCout;
        }

        List<int> l_tagIds = new List<int>();
        Dictionary<int, int> l_tagsCount;
        IEnumerator<KeyValuePair<int, int>> l_enumeratorTags;
        /// <summary>
        /// Lists each distinct tag value with its count, treating the value as a set of flag bits
        /// and joining the localized name of every set bit with p_orText. For a value of 5, bits 0
        /// and 2 are set, so the line reads 'Nx' followed by the names of flags 1 and 4 separated
        /// by the or-text. A value of 0 has no set bits and yields a count with an empty name.
        /// </summary>
        protected string ListedTags(CardTag[] p_tags, string p_orText)
        {
            l_tagIds.Clear();

            for (int i=0; i < p_tags.Length; i++)
            {
                l_tagIds.Add((int)p_tags[i]);
            }

            l_tagsCount = CountByTag(l_tagIds);
            l_listedTags.Clear();
            l_enumeratorTags = l_tagsCount.GetEnumerator();

            while (l_enumeratorTags.MoveNext())
            {
                l_quantity = l_enumeratorTags.Current.Value.ToString();
                l_name = string.Empty;

                // Walks powers of two up to the value; the shift and modulo test whether bit i is
                // set.
                for (int i = 0; Mathf.Pow(2, i) <= l_enumeratorTags.Current.Key; i++)
                {
                    if ((l_enumeratorTags.Current.Key >> i) % 2 == 1)
                    {
                        string l_localizedTag = LocalizationManager.Instance.GetCardTag((CardTag)(int)Mathf.Pow(2, i));

                        l_name = l_name == "" ? l_localizedTag : l_name + " " + p_orText + " " + l_localizedTag;
                    }
                }

                l_listedTags.AppendLine(l_quantity + "x " + l_name);
            }

            return l_listedTags.ToString();
        }



        /// <summary>
        /// Hides by alpha rather than by deactivating, so the update coroutine keeps running. It
        /// resets the scroll to the top, moving downward, in the paused state, and forces the
        /// content size to be measured again on the next showing.
        /// </summary>
        public virtual void Hide()
        {
            m_canvasGroup.alpha = 0;
            m_scrollView.verticalNormalizedPosition = 1;
            m_pingPongDelayEllapsedTime = 0;
            m_scrollDirection = -1;
            m_scrollReachedLimit = true;
            m_contentIsTooBig = false;
        }
    }
}
