/*
 * Asset, creatable from the Unity Create menu, holding a flat array of equipment configs.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "EquipmentsCatalogue", menuName = "ScriptableObjects/Catalogues/Equipments", order = 6)]
    public class EquipmentsCatalogueConfig : ScriptableObject
    {
        public EquipmentDataConfig[] equipmentData;
    }
}
