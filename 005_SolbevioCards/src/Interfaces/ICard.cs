/*
 * Declares what the rest of the game asks of a card: its parts for graphics, dragging, stacking
 * and fighting, its owner, element, rarity and level, and the actions that move it between the
 * board, slots and other cards. ICardSlot keeps its cards through this interface, and
 * IHaveAttributes hands one back as its ICard.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.SO;
using UnityEngine;

namespace Solbevio.Interfaces
{
    /// <summary>
    /// A card on the board or in a slot, as seen by fighters, slots and the UI.
    /// </summary>
    public interface ICard
    {
        List<ICard> SolbeviosHoused { get; }
        CardGraphics Graphics { get; }
        Draggable Draggable { get; }
        Stackable Stackable { get; }
        Fighter Fighter { get; }
        FighterData FighterData { get; }
        Transform Transform { get; }

        CardBehavior CardBehavior { get; }
        bool CanFight { get; }
        bool OwnedByPlayer { get; }
        bool Despawning { get; }
        Element Element { get; }
        CardRarity Rarity { get; }
        int Level { get; }

        bool IsInCurrentBoard();
        bool IsPerformingPurificationTask();
        bool IsInPosition(Vector2 position);
        bool IsInfected();
        int GetBonusDamageAgainstSoot(int p_amount);
        float GetSootDebuffDecreasePercentage();
        void FinishPurificationTask();
        bool AreAllSolbeviosKnockedOut();
        void ResetAbilitiesCooldown();
        List<AbilityInCooldownInfo> GetCurrentAbilityInCooldownInfo();
        void RemoveCardsAttachedAndEndTasks();
        void PurifyStatusEffect();
        void Purify(bool p_anim = true);
        /// <summary>
        /// p_endAction is optional; the flags choose whether the disappear animation plays and
        /// whether the despawn counts as a defeat.
        /// </summary>
        void Despawn(System.Action p_endAction = null, bool p_playDisappearAnimation = true, bool p_defeated = false);
        void HandleEquipmentSlotClicked(EquipmentSlot p_equipmentSlot, Vector3 p_slotUIPosition);
        /// <summary>
        /// The flags mirror the isAutoFill and shouldSetNewIndicator options of
        /// ICardSlot.ProcessCardReceived.
        /// </summary>
        void PutCardInBackpack(ICardSlot p_slot, bool p_isAutoFill = false, bool p_callAction = true, bool p_shouldSetNewIndicator = false);
        void AttachTo(ICard p_card);
        void ResetRotation();
        void UnlockCard();
        void UpdateCurrentBoard();
        void UpdateGraphics();
        void SetupHintUI(bool p_isInspectingCard = false);
    }
}
