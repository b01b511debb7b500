/*
 * Bundles the optional values an achievement may carry in one struct; without [Serializable],
 * Unity does not serialize it as a field.
 */
using System.Collections.Generic;
using Solbevio.Cards;

namespace Solbevio.SO
{
    public struct AchievementMetadata
    {
        public UnityEngine.ScriptableObject DataConfig;
        public int IntValue;
        public CardRarity Rarity;

        public Element Element;
        public bool IsCapturableStacka;
        public List<RecipesCatalogueConfig> RecipesCatalogueConfigs;
    }
}
