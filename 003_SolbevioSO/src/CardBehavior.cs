#define M2_PREBUILT

using System.Collections.Generic;
using UnityEngine;
using Solbevio.Adaptors;
using Solbevio.Cards;

namespace Solbevio.SO
{
    /// <summary>
    /// Runtime state of a card, initialized from its config
    /// </summary>
    [System.Serializable]
    public class CardBehavior
    {
        [SerializeField]
        protected CardDataConfig m_config;
        [SerializeField]
        protected CardTag m_tag;
        [SerializeField]
        protected string m_description;
        [SerializeField]
        protected LocalizedString m_name;
        [SerializeField]
        protected int m_cardID;
        [SerializeField]
        protected CardRarity m_cardRarity;

        /// <summary>
        /// This runtime flag is not serialized, unlike the fields above.
        /// </summary>
        public bool Usable { get; set; }

        public CardDataConfig Config => m_config;
        public CardTag Tag => m_tag;
        public string Description => m_description;
        public string Name => m_name;
        public int CardID => m_cardID;
        public CardRarity CardRarity => m_cardRarity;

        /// <summary>
        /// These lists are copies, so a change through ChangeStackPossibilities or MakeWild never
        /// alters the shared config asset.
        /// </summary>
        protected List<CardDataConfig> m_canStackUnder = new List<CardDataConfig>();
        protected List<CardTag> m_canStackUnderTags = new List<CardTag>();

        /// <summary>
        /// This field is only a scratch value for CanStackUnderCardOrTag. It is not card state.
        /// </summary>
        bool l_canStack;

        public CardBehavior(CardDataConfig p_config, int p_id, CardRarity p_rarity)
        {
            // The base Init runs here before the constructor body of the derived class, so
            // BattleCardBehavior sets its own config after this.
            Init(p_config, p_id, p_rarity);
        }
        public void Init(CardDataConfig p_config, int p_id, CardRarity p_rarity)
        {
            m_config = p_config;
            m_cardID = p_id;
            m_description = m_config.NewDescription;
            m_name = m_config.NewCardName;
            m_cardRarity = p_rarity;

            m_canStackUnder.Clear();
            for (int i = 0; i < m_config.CanStackUnder.Count; i++)
            {
                m_canStackUnder.Add(m_config.CanStackUnder[i]);
            }

            m_canStackUnderTags.Clear();
            for (int i = 0; i < m_config.CanStackUnderTags.Count; i++)
            {
                m_canStackUnderTags.Add(m_config.CanStackUnderTags[i]);
            }

            m_tag = m_config.Tag;
        }

        public void UpdateDescription()
        {
            m_description = m_config.NewDescription;
        }

        /// <summary>
        /// Checks if the card can be put under another card
        /// </summary>
        /// <param name="p_cardDataConfig">Card Data to compare the current card</param>
        /// <returns>True/False</returns>
        public bool CanStackUnder(CardDataConfig p_cardDataConfig)
        {
            // This reads m_canStackUnder, not the config lists, so changes made by
            // ChangeStackPossibilities or MakeWild affect the result.
            for (int i = 0; i < m_canStackUnder.Count; i++)
            {
                if (m_canStackUnder[i] == p_cardDataConfig)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the card can be put under a certain tag
        /// </summary>
        /// <param name="p_tag">Tag to check in the current card</param>
        /// <returns>True/False</returns>
        public bool CanStackUnderTag(CardTag p_tag)
        {
            for (int i = 0; i < m_canStackUnderTags.Count; i++)
            {
                // CardTag is used as bit flags. Any shared bit is a match, and a tag of 0 never
                // matches.
                if ((m_canStackUnderTags[i] & p_tag) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CanStackUnderCardOrTag(CardDataConfig p_cardDataConfig, CardTag p_tag)
        {
            // The config match comes first, and the tag check runs only when it fails.
            l_canStack = CanStackUnder(p_cardDataConfig);

            if (!l_canStack)
            {
                l_canStack = CanStackUnderTag(p_tag);
            }

            return l_canStack;
        }

        /// <summary>
        /// Replaces the runtime stack lists with copies from another card config. The tag, name and
        /// description stay as they were.
        /// </summary>
        public void ChangeStackPossibilities(CardDataConfig p_originalDataConfig)
        {
            m_canStackUnder.Clear();
            for (int i = 0; i < p_originalDataConfig.CanStackUnder.Count; i++)
            {
                m_canStackUnder.Add(p_originalDataConfig.CanStackUnder[i]);
            }

            m_canStackUnderTags.Clear();
            for (int i = 0; i < p_originalDataConfig.CanStackUnderTags.Count; i++)
            {
                m_canStackUnderTags.Add(p_originalDataConfig.CanStackUnderTags[i]);
            }
        }

        /// <summary>
        /// Same as the overload above, but it copies the lists from a stack config.
        /// </summary>
        public void ChangeStackPossibilities(StackDataConfig p_stackDataConfig)
        {
            m_canStackUnder.Clear();
            for (int i = 0; i < p_stackDataConfig.canStackUnder.Count; i++)
            {
                m_canStackUnder.Add(p_stackDataConfig.canStackUnder[i]);
            }

            m_canStackUnderTags.Clear();

            for (int i = 0; i < p_stackDataConfig.canStackUnderTags.Count; i++)
            {
                m_canStackUnderTags.Add(p_stackDataConfig.canStackUnderTags[i]);
            }
        }

        /// <summary>
        /// Sets the tag of the card
        /// </summary>
        /// <param name="p_tag">New tag</param>
        public void SetTag(CardTag p_tag) => m_tag = p_tag;
        /// <summary>
        /// Sets the card description
        /// </summary>
        /// <param name="p_description">New description</param>
        public void SetDescription(string p_description) => m_description = p_description;
        /// <summary>
        /// Sets the card name
        /// </summary>
        /// <param name="p_name">New name</param>
        public void SetName(LocalizedString p_name) => m_name = p_name;
        /// <summary>
        /// Sets the card ID
        /// </summary>
        /// <param name="p_id">New ID</param>
        public void SetID(int p_id) => m_cardID = p_id;
        /// <summary>
        /// Sets the card rarity
        /// </summary>
        /// <param name="p_rarity">New card rarity</param>
        public void SetRarity(CardRarity p_rarity) => m_cardRarity = p_rarity;
    }
}
