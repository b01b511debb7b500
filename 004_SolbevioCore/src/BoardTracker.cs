/*
 * Keeps a list of the cards created while this board is the current one, and drops each card again
 * when it despawns. Switching the board between current and secondary turns movement on or off for
 * the wild, conscious fighters among those cards.
 */
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Utilities;

namespace Solbevio.Core
{
    public class BoardTracker
    {
        private bool m_isCurrentBoard;

        public List<Card> CardsInBoard
        {
            get; private set;
        }

        public BoardTracker()
        {
            // Subscribed once at construction; the current-board flag then decides whether this
            // tracker keeps each created card.
            Singleton<CardCreator>.Instance.onCreateCard += CardCreationEventListeners;
            CardsInBoard = new();
        }

        void CardCreationEventListeners(Card p_card)
        {
            // Cards created while the board is secondary are never added, even if the board later
            // becomes current.
            if (m_isCurrentBoard)
            {
                RegisterCreatedCard(p_card);
            }
        }

        void RegisterCreatedCard(Card p_card)
        {
            CardsInBoard.Add(p_card);
            p_card.onDespawn += UnregisterCard;
        }

        void UnregisterCard(Card p_card, bool i)
        {
            CardsInBoard.Remove(p_card);
        }

        public void DefineAsCurrentBoard()
        {
            m_isCurrentBoard = true;
            SetWildSolbevioMovement(true);
        }

        public void DefineAsSecondaryBoard()
        {
            m_isCurrentBoard = false;
            SetWildSolbevioMovement(false);
        }

        void SetWildSolbevioMovement(bool p_state)
        {
            for (int i = 0; i < CardsInBoard.Count; i++)
            {
                var fighter = CardsInBoard[i].Fighter;

                // Cards without a fighter are skipped, and unconscious wild fighters keep whatever
                // movement state they had.
                if (fighter == null) continue;

                if (fighter.IsWild && !fighter.Unconscious)
                {
                    fighter.MovementBehaviour.IsActive = p_state;
                }
            }
        }
    }

}
