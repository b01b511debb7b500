/*
 * Serializable plain data holder pairing a card with two boards, board and originBoard.
 */
using Solbevio.Boards;

namespace Solbevio.Cards
{
    [System.Serializable]
    public class CardInBoard
    {
        public Card card;
        public Board board;
        public Board originBoard;
    }
}
