/*
 * Maps a named tutorial instruction position to a Vector2 screen position.
 */
using System;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    public struct InstructionPosition
    {
        public Vector2 position;
        public TutorialInstructionPosition positionID;
    }
}
