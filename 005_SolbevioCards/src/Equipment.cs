/*
 * Lets a card act as an item that can be worn by another card. ConfigureEquipment binds the card,
 * registers a stack listener, and finds this card's data config in the catalogue by matching the
 * card's behaviour config. It then shows the name, sell value and description for the current
 * level. When the card is stacked, the listener checks the neighbouring card and hands this
 * equipment to that card's EquipmentBehavior. Effect queries read the effect stored for the
 * current level and return 0 when that effect is of another type. ResetInstance returns to level 0
 * and detaches the listeners and references set up during configuration.
 */
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Cards
{
    [System.Serializable]
    public class Equipment : MonoBehaviour, IInstance
    {
        [Header("References")]
        [SerializeField] EquipmentsCatalogueConfig m_allEquipments;
        /// <summary>
        /// Index passed to DataInLevel by every lookup here. It changes only through SetLevel and
        /// UpgradeLevel, and both also refresh the card's texts.
        /// </summary>
        [field: SerializeField, ReadOnly] public int Level { get; private set; }
        public Card Card { get => m_equipmentCard; }
        /// <summary>
        /// Returns 0 when no config has been bound yet and also when DataInLevel yields null for
        /// this level.
        /// </summary>
        public int ValueAtCurrentLevel
        {
            get
            {
                if (m_equipmentDataConfig == null) return default;
                return m_equipmentDataConfig.DataInLevel(Level)?.value ?? 0;
            }
        }

        [Header("Design")]
        [SerializeField] Range m_unequipOffset = new(1, 2);
        Card m_equipmentCard;
        EquipmentDataConfig m_equipmentDataConfig;
        /// <summary>
        /// EquipmentBehavior invokes this on unequip and then removes every listener, so a listener
        /// fires once per unequip. ResetInstance also clears it.
        /// </summary>
        [HideInInspector] public UnityEvent onUnequipOneTime;
        /// <summary>
        /// Card currently wearing this equipment. EquipmentBehavior.Equip sets it and Unequip sets
        /// it back to null.
        /// </summary>
        public Card EquipmentHolder { get; set; }
        public EquipmentDataConfig Config => m_equipmentDataConfig;
        /// <summary>
        /// Must run before SetLevel and the effect queries, which all read m_equipmentDataConfig.
        /// </summary>
        public void ConfigureEquipment(Card p_card)
        {
            m_equipmentCard = p_card;
            m_equipmentCard.Stackable.onStackedToHead.AddListener(OnStackEventListener);

            // Find equipment data
            for (int i = 0; i < m_allEquipments.equipmentData.Length; i++)
            {
                // Entries are compared by config reference and the loop does not break, so the
                // last matching entry wins. If no entry matches, the config stays null.
                if (m_allEquipments.equipmentData[i].cardData != m_equipmentCard.CardBehavior.Config) continue;
                m_equipmentDataConfig = m_allEquipments.equipmentData[i];
            }

            // Shows the texts for whatever Level holds at this moment, so a level set earlier is
            // shown as well.
            m_equipmentCard.Graphics.SetEquipmentSlotTypeIcon(Config.slot);
            m_equipmentCard.Graphics.ChangeCardName(Config.DataInLevel(Level).equipmentName);
            m_equipmentCard.Graphics.ChangeSellValueVFX(Config.DataInLevel(Level).value);
            Card.CardBehavior.SetName(m_equipmentDataConfig.DataInLevel(Level).equipmentName);
            Card.CardBehavior.SetDescription(m_equipmentDataConfig.DataInLevel(Level).equipmentDescription);
        }

        /// <summary>
        /// Updates equipment card name to in game equipment name.
        /// </summary>
        public void UpdateEquipmentCardName()
        {
            if (Config != null)
            {
                m_equipmentCard.Graphics.ChangeCardName(Config.DataInLevel(Level).equipmentName);
            }
        }
        /// <summary>
        /// Looks at the card's parent, or at its child when there is no parent, and returns when
        /// the card stands alone. The neighbour is accepted if its tag shares a bit with
        /// equipableBy, or if it is a fighter owned by a trainer. For example, tag 0b0100 AND
        /// equipableBy 0b0110 gives 0b0100, which is nonzero, so the equipment is equipped.
        /// </summary>
        void OnStackEventListener(Stackable p_headOfStack, bool a)
        {
            // If no parent OR no card at all
            Stackable parentStackable = m_equipmentCard.Stackable.Parent ?? m_equipmentCard.Stackable.Child;
            if (parentStackable == null) return;

            l_tempParentCard = parentStackable.Card;
            l_canEquipInParent = ((l_tempParentCard.CardBehavior.Tag & m_equipmentDataConfig.equipableBy) != 0) ||
                                (l_tempParentCard.Fighter != null && l_tempParentCard.Fighter.OwnedByTrainer);
            
            if (l_canEquipInParent)
            {
                EquipToCard(l_tempParentCard);
            }
        }
        /// <summary>
        /// Scratch fields used only inside OnStackEventListener. They hold the values from its last
        /// call.
        /// </summary>
        Card l_tempParentCard;
        bool l_canEquipInParent;

        /// <summary>
        /// For stacking event.
        /// </summary>
        public void EquipToCard(Card p_card)
        {
            // Cards without an EquipmentBehavior ignore the call, so nothing changes on them.
            p_card.EquipmentBehavior?.Equip(this);
        }
        CardJumpAnimation l_cardJumpAnimation;
        /// <summary>
        /// When will be unequipped, show animation.
        /// </summary>
        public void UnequipAnimation()
        {
            // A new animation object is created for every unequip.
            l_cardJumpAnimation = new CardJumpAnimation();
            l_cardJumpAnimation.AnimateToRandomPositionAround(m_equipmentCard, m_unequipOffset.min, m_unequipOffset.max);
        }

        #region EquipmentEffect

        /// <summary>
        /// Can be use to get the current equipment effect modifier for recipe task if the equipment effect is an ITaskSpeedModifier.
        /// </summary>
        public TaskSpeedModifier GetTaskSpeedModifierForRecipe(RecipeConfig p_recipeConfig)
        {
            // The `as` cast gives null for any other effect type, and the method then returns
            // null. The first modifier whose recipe config matches by reference is returned.
            ITaskSpeedModifier l_speedModifier = m_equipmentDataConfig.DataInLevel(Level).effect as ITaskSpeedModifier;
            if (l_speedModifier == null) return null;

            for (int i = 0; i < l_speedModifier.taskSpeedModifiers.Length; i++)
            {
                if (l_speedModifier.taskSpeedModifiers[i].m_recipeConfig == p_recipeConfig)
                {
                    return l_speedModifier.taskSpeedModifiers[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns 0 when the effect at this level is not a soot-debuff reduction.
        /// </summary>
        public float GetSootDebuffDecreasePercentage() 
        {
            ReduceSootDebuffEffectConfig reduceSootDebuffEffectConfig = m_equipmentDataConfig.DataInLevel(Level).effect as ReduceSootDebuffEffectConfig;
            if (reduceSootDebuffEffectConfig == null) return default;

            return reduceSootDebuffEffectConfig.Percentage;
        }
        public int GetBonusDamageAgainstSoot(int p_amount) 
        {
            IncreaseDamageAgainstSootEffectConfig damageAgainstSootEffectConfig = m_equipmentDataConfig.DataInLevel(Level).effect as IncreaseDamageAgainstSootEffectConfig;
            if (damageAgainstSootEffectConfig == null) return default;
            // The bonus is either flat or a share of p_amount. The cast to int truncates: a
            // p_amount of 10 at 0.25 gives 2.5, which becomes 2.
            if (!damageAgainstSootEffectConfig.ByPercentage) 
            {
                return damageAgainstSootEffectConfig.DamageBonus;
            }
            else 
            {
                return (int)(p_amount * damageAgainstSootEffectConfig.DamageIncreasePercentage);
            }
        }

        /// <summary>
        /// Returns 0 when the effect at this level is of another type.
        /// </summary>
        public float GetShinyChanceBonus()
        {
            IncreaseShinySolbevioChanceEffectConfig increaseSolbevioShinyEquipmentEffectConfig = m_equipmentDataConfig.DataInLevel(Level).effect as IncreaseShinySolbevioChanceEffectConfig;
            if (increaseSolbevioShinyEquipmentEffectConfig == null) return default;

            return increaseSolbevioShinyEquipmentEffectConfig.Chance;
        }
        #endregion

        #region Leveling
        /// <summary>
        /// Evolve equipment to next evolution level.
        /// </summary>
        [Button(enabledMode: EButtonEnableMode.Always)]
        public void UpgradeLevel()
        {
            SetLevel(Level + 1);
        }

        /// <summary>
        /// Set equipment's level directly.
        /// </summary>
        public void SetLevel(int p_level)
        {
            // The level is stored even when no card is bound. The texts refresh only when Card and
            // its CardBehavior exist.
            Level = p_level;
            if (Card?.CardBehavior != null)
            {
                Card.Graphics.ChangeCardName(m_equipmentDataConfig.DataInLevel(Level).equipmentName);
                Card.Graphics.ChangeSellValueVFX(m_equipmentDataConfig.DataInLevel(Level).value);
                Card.CardBehavior.SetName(m_equipmentDataConfig.DataInLevel(Level).equipmentName);
                Card.CardBehavior.SetDescription(m_equipmentDataConfig.DataInLevel(Level).equipmentDescription);
            }
        }
        #endregion
        #region IInstance
        public void Despawn()
        {
            // Destruction is delegated to the InstantiatorManager singleton, which receives both
            // this component and its GameObject.
            Singleton<InstantiatorManager>.Instance.Destroy(this, gameObject);
        }
        public void ResetInstance()
        {
            // SetLevel(0) runs while the card is still bound, so the card's texts revert to level
            // 0 before the references are cleared.
            SetLevel(0);
            onUnequipOneTime?.RemoveAllListeners();

            // Remove listener.
            m_equipmentCard.Stackable.onStackedToHead?.RemoveListener(OnStackEventListener);
            // The stack listener was removed just above while this reference was still set. After
            // this, stacking that card no longer reaches this instance.
            m_equipmentCard = null;
            m_equipmentDataConfig = null;
            EquipmentHolder = null;
        }

        public GameObject GetPrefab()
        {
            return gameObject;
        }
        #endregion
    }
}
