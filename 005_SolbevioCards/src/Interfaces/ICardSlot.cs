/*
 * Declares what a UI stack slot offers to cards: the cards it holds, each paired with its
 * GameObject, its remaining room, and where cards are shown and dropped. A card is received either
 * from an existing CardBehavior or from FighterData with owner and health given, and removals are
 * announced through the two events.
 */
using System;
using System.Collections.Generic;
using Solbevio.SO;
using UnityEngine;

namespace Solbevio.Interfaces
{
    /// <summary>
    /// A UI slot that holds a stack of cards (backpack, Stack PC).
    /// </summary>
    public interface ICardSlot
    {
        event Action<ICardSlot, GameObject, bool, bool> onRemoveCard;
        event Action<ICardSlot, ICard> onRemoveSingleCard;

        /// <summary>
        /// Each entry pairs a card with its GameObject, the same pair form as TipOfStackGO.
        /// </summary>
        List<(ICard, GameObject)> CardsGOs { get; }
        (ICard, GameObject) TipOfStackGO { get; }
        ICard LastCard { get; set; }
        int LastSpot { get; set; }
        int SiblingIndex { get; }
        bool IsEmpty { get; }
        int RemainingCapacity { get; }
        bool HaveHouse { get; set; }
        float RemoveSingleCardStackRange { get; }
        Vector3 Position { get; }
        Vector3 DropPosition { get; }

        void PrepareCardToBeReceived(GameObject p_cardGO, ICard p_card);
        void ProcessCardReceived(CardBehavior p_cardBehavior, bool p_playSFX = true, bool p_isAutoFill = false, int p_currentHealth = 0, bool p_shouldSetNewIndicator = false, bool p_corrupted = false);
        void ProcessCardReceived(FighterData p_fighterData, bool p_ownedByPlayer, bool p_usable, bool p_playSFX, bool p_isAutoFill, int p_currentHealth, bool p_shouldSetNewIndicator = false, bool p_corrupted = false);
        void ShowUnconsciousGraphics(bool p_show);
    }
}
