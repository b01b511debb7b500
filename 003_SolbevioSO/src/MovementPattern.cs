namespace Solbevio.SO
{
    /// <summary>
    /// None is 0, meaning no movement.
    /// </summary>
    public enum MovementPattern
    {
        None,
        ChaseNearest,       // Seek — chase the closest enemy card
        EscapeNearest,      // Flee — run away from the closest enemy card
    }
}
