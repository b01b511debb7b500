/*
 * Asset listing every store config, creatable from the Unity Create menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Catalogue_Stores", menuName = "ScriptableObjects/Catalogues/Stores Catalogue")]
    public class StoresCatalogueConfig : ScriptableObject
    {
        public List<StoreDataConfig> allStores;
    }
}
