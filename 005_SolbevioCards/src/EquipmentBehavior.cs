/*
 * Tracks the equipment worn by one card, with at most one piece per slot, since Equip first frees
 * an occupied slot. Equip detaches the piece's card from its stack, hides it, adds the piece's
 * ability and triggers its level effect through an EffectParser that is built on first use. It
 * then records the piece. Unequip reverses those steps, places the card back on the board and
 * fires the piece's unequip event. The effect-value methods sum the answers of every worn piece.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Combat;
using Solbevio.Localization;
using Solbevio.SO;
using UnityEngine;


namespace Solbevio.Cards
{
    public class EquipmentBehavior : MonoBehaviour
    {

        [SerializeField] Card m_card;
        Fighter m_fighter;
        Trainer m_trainer;
        EffectParser m_effectParser;
        public List<Equipment> CurrentEquipments { get => m_currentEquipments; }
        Equipment l_equipment;
        Vector3 p_tempPosition;
        /// <summary>
        /// On first use, the parser is built for the card's Fighter if there is one, otherwise for
        /// its TrainerComponent. If neither exists it stays null, and callers use ?. so no effect
        /// is applied. Building it also sets m_fighter or m_trainer, which UnequipAll reads.
        /// </summary>
        EffectParser EffectParser
        {
            get
            {
                if (m_effectParser == null)
                {
                    // Player's card entails effect parser.
                    if (m_card != null && m_card.Fighter != null)
                    {
                        m_fighter = m_card.Fighter;
                        m_effectParser = new(m_card, m_fighter);
                    }
                }

                if (m_effectParser == null)
                {
                    // Trainer's card entails effect parser.
                    if (m_card != null && m_card.TrainerComponent != null)
                    {
                        m_trainer = m_card.TrainerComponent;
                        m_effectParser = new(m_card, m_trainer);
                    }
                }

                return m_effectParser;
            }
        }
        /// <summary>
        /// Only sets the card and trainer references. A parser that was already built keeps its old
        /// targets.
        /// </summary>
        public void SetTrainer(Trainer p_trainer)
        {
            m_card = p_trainer.Card;
            m_trainer = p_trainer;
        }
        /// <summary>
        /// Worn pieces in the order they were equipped.
        /// </summary>
        [SerializeField, ReadOnly] List<Equipment> m_currentEquipments = new();

        /// <summary>
        /// Equip given equipment.
        /// </summary>
        public void Equip(Equipment p_equipment)
        {
            // An occupied slot is emptied first. Passing default, which is Vector3.zero, drops the
            // old piece at this card's position.
            if (!IsSlotEmpty(p_equipment.Config.slot))
            {
                // Unequip current equipment for slot.
                Unequip(p_equipment.Config.slot, default);
            }
            p_equipment.EquipmentHolder = m_card;
            m_card.Graphics.SetEquipped(true, p_equipment.Config.slot);
            // The worn piece leaves its stack and is hidden, so it is no longer on the board while
            // it is worn.
            p_equipment.Card.Stackable.RemoveFromStack(true);
            p_equipment.Card.gameObject.SetActive(false);

            // The ability and effect are applied only when the card has an AbilityBehaviour. The
            // effect uses the piece's level at this moment, while Unequip untriggers the effect
            // for the level the piece has then.
            if (m_card.AbilityBehaviour != null)
            {
                m_card.AbilityBehaviour.AddEquipmentAbility(p_equipment.Config.DataInLevel(p_equipment.Level).ability, p_equipment);
                EffectParser?.TriggerEffect(p_equipment.Config.DataInLevel(p_equipment.Level).effect, p_equipment.Config.name, out List<Card> _);
            }
            // Added last, so IsSlotEmpty still reports the old state while the effect triggers.
            m_currentEquipments.Add(p_equipment);
        }

        /// <summary>
        /// Checks if slot is empty.
        /// </summary>
        public bool IsSlotEmpty(EquipmentSlot p_equipmentSlot)
        {
            // Uses the slot lookup, which returns the first worn piece whose Config.slot matches.
            return GetEquipment(p_equipmentSlot) == null;
        }

        #region Unequip
        /// <summary>
        /// Unequip 
        /// </summary>
        public void Unequip(EquipmentSlot p_slot, Vector3 p_slotUIPosition)
        {
            Unequip(GetEquipment(p_slot), p_slotUIPosition);
        }
        /// <summary>
        /// A null piece, such as from an empty slot, returns at once. A zero position drops the
        /// card at the holder. Otherwise x and y come from the given point and z from the holder:
        /// (3, 4, 9) with a holder at z = -1 gives (3, 4, -1).
        /// </summary>
        void Unequip(Equipment p_equipment, Vector3 p_slotUIPosition)
        {
            if (p_equipment == null) return;
            p_equipment.Card.Stackable.RemoveFromStack(true);
            if (p_slotUIPosition.Equals(Vector3.zero))
            {
                p_equipment.Card.transform.position = m_card.transform.position;
            }
            else
            {
                p_tempPosition.x = p_slotUIPosition.x;
                p_tempPosition.y = p_slotUIPosition.y;
                p_tempPosition.z = m_card.transform.position.z;
                p_equipment.Card.transform.position = p_tempPosition;
            }

            // Unequip card.
            p_equipment.UnequipAnimation();
            m_card.Graphics.SetEquipped(false, p_equipment.Config.slot);
            p_equipment.EquipmentHolder = null;
            p_equipment.Card.gameObject.SetActive(true);
            m_card.AbilityBehaviour?.RemoveEquipmentAbility(p_equipment);
            EffectParser?.UntriggerEffect(p_equipment.Config.DataInLevel(p_equipment.Level).effect, p_equipment.Config.name);
            // The piece is removed from the list before the event fires, so listeners see it as
            // unequipped. The listeners are then cleared, so each one runs once.
            m_currentEquipments.Remove(p_equipment);
            p_equipment.onUnequipOneTime?.Invoke();
            p_equipment.onUnequipOneTime?.RemoveAllListeners();
        }
        /// <summary>
        /// Returns the argument itself when it is in the list, and null otherwise.
        /// </summary>
        Equipment GetEquipment(Equipment p_equipment)
        {
            for (int i = 0; i < m_currentEquipments.Count; i++)
            {
                if (m_currentEquipments[i] == p_equipment)
                {
                    return m_currentEquipments[i];
                }
            }
            return null;
        }
        Equipment GetEquipment(EquipmentSlot p_slot)
        {
            for (int i = 0; i < m_currentEquipments.Count; i++)
            {
                if (m_currentEquipments[i].Config.slot == p_slot)
                {
                    return m_currentEquipments[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Unequip all equipments of this card.
        /// </summary>
        public void UnequipAll()
        {
            // Goes backwards because Unequip removes entries from the list. When neither fighter
            // nor trainer is set, the equipment drops at the holder.
            for (int i = m_currentEquipments.Count - 1; i >= 0; i--)
            {
                // Fighter takes precedence over trainer. Both are set only by the EffectParser
                // getter or by SetTrainer, so before either runs every piece drops at the holder.
                if (m_fighter != null)
                {
                    Unequip(m_currentEquipments[i], m_fighter.CardTPosition);

                }
                else if (m_trainer != null)
                {
                    Unequip(m_currentEquipments[i], m_trainer.Card.Transform.position);
                }
                else
                {
                    Unequip(m_currentEquipments[i], default);
                }
            }
        }
        #endregion
        #region IInstance
        /// <summary>
        /// The parser is reset first and may be built here on first use. Each piece and its card
        /// are then despawned without calling Unequip, so no effect is untriggered and no unequip
        /// event fires.
        /// </summary>
        public void ResetInstance()
        {
            // Reset effect parser.
            EffectParser?.ResetInstance();

            // Despawn all equipments of this card.
            for (int i = m_currentEquipments.Count - 1; i >= 0; i--)
            {
                // The card is despawned before its Equipment component. The loop runs backwards
                // and the list is cleared only at the end.
                if (m_currentEquipments[i].Card != null)
                {
                    m_currentEquipments[i].Card.Despawn();
                }
                if (m_currentEquipments[i] != null)
                {
                    m_currentEquipments[i].Despawn();
                }
            }
            m_currentEquipments.Clear();
        }
        #endregion
        #region EquipmentEffect
        /// <summary>
        /// Pieces with another effect add 0. For example, 0.1 and 0.15 sum to 0.25.
        /// </summary>
        public float GetSootDebuffDecreasePercentage() 
        {
            float l_total = default;
            for (int i = 0; i < m_currentEquipments.Count; i++)
            {
                l_total += m_currentEquipments[i].GetSootDebuffDecreasePercentage();
            }
            return l_total;
        }
        /// <summary>
        /// Every piece receives the same base amount, so bonuses do not compound. With an amount of
        /// 20, a flat 3 plus a 50% piece gives 3 + 10 = 13.
        /// </summary>
        public int GetBonusDamageAgainstSoot(int p_amount) 
        {
            int l_total = default;
            for (int i = 0; i < m_currentEquipments.Count; i++)
            {
                l_total += m_currentEquipments[i].GetBonusDamageAgainstSoot(p_amount);
            }
            return l_total;
        }
        #endregion
        #region Debug
        /// <summary>
        /// The debug slot, the debug equipment and the two buttons appear in the inspector only
        /// when this is ticked. The buttons work only in play mode.
        /// </summary>
        [SerializeField] bool m_debug;
        [SerializeField, ShowIf(nameof(m_debug))] EquipmentSlot m_debugEquipmentSlot;
        [SerializeField, ShowIf(nameof(m_debug))] Equipment m_debugEquipment;
        [Button(enabledMode: EButtonEnableMode.Playmode), ShowIf(nameof(m_debug))] void DebugUnequip()
        {
            Unequip(m_debugEquipmentSlot, default);
        }
        [Button(enabledMode: EButtonEnableMode.Playmode), ShowIf(nameof(m_debug))] void DebugEquip()
        {
            Equip(m_debugEquipment);
        }
        #endregion
    }
}
