namespace Solbevio.Utilities
{
    /// <summary>
    /// Value type: copies do not share changes. Chances have no enforced range here.
    /// </summary>
    public struct RarityChances
    {
        /// <summary>
        /// Use this to force only the first Solbevio to be foil.
        /// </summary>
        public bool forceFirstSolbevioAsFoil;
        /// <summary>
        /// Use this to force only the first Solbevio to be shiny.
        /// </summary>
        public bool forceFirstSolbevioAsShiny;
        /// <summary>
        /// Use this to force only the first Solbevio to be golden.
        /// </summary>
        public bool forceFirstSolbevioAsGolden;
        public float foilSolbevioChance;
        public float foilChance;
        public float shinyChance;
        public float goldenChance;
    }
}
