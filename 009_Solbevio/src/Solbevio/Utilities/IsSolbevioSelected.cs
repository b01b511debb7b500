namespace Solbevio.Utilities
{
    /// <summary>
    /// Global flag for whether a Solbevio is selected.
    /// </summary>
    public static class IsSolbevioSelected
    {
        public static bool SELECTED;
    }
}
