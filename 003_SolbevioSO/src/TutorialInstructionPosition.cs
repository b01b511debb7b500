/*
 * Nine anchor positions in a 3×3 screen grid, plus NONE at zero; InstructionPosition maps each to
 * a Vector2.
 */
namespace Solbevio.SO
{
    public enum TutorialInstructionPosition
    {
        NONE,
        UPPER_LEFT,
        UPPER_CENTER,
        UPPER_RIGHT,
        CENTER_LEFT,
        CENTER,
        CENTER_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT,
    }
}
