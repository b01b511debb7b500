/*
 * Asset holding entries, badges and tutorial entries as three lists, each empty on a new asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Catalogue_Stackpedia", menuName = "ScriptableObjects/Stackpedia Catalogue")]
    public class StackpediaCatalogueConfig : ScriptableObject
    {
        public List<StackpediaEntry> entries = new();
        public List<StackpediaEntry> badges = new();

        public List<StackpediaTutorialEntryConfig> tutorialEntries = new();
    }
}
