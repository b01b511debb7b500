/*
 * Serializable plain data holder pairing a pack with a board.
 */
using Solbevio.Boards;
using System;

namespace Solbevio.Cards
{
    [System.Serializable]
    public class PackInBoard
    {
        public Pack pack;
        public Board board;
    }
}
