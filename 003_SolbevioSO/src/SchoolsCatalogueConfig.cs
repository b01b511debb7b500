/*
 * Asset listing every school as a recipe config, plus the card config used for a finished school.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Catalogue_Schools", menuName = "ScriptableObjects/Catalogues/Schools Catalogue")]
    public class SchoolsCatalogueConfig : ScriptableObject
    {
        public List<RecipeConfig> AllSchools;
        public CardDataConfig FinishedSchoolCardConfig;
    }
}
