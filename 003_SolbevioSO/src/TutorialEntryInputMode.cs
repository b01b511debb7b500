namespace Solbevio.SO
{
    // Controls whether a TutorialEntry runs for all input modes, or only when a specific device is in use.
    public enum TutorialEntryInputMode
    {
        /// <summary>
        /// All is 0, so entries apply to every device by default.
        /// </summary>
        All,
        GamepadOnly,
        KeyboardMouseOnly,
    }
}
