/*
 * Asset holding a serialized list of tutorial step configs, created from the Tutorial Catalogue
 * asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Tutorial_Catalogue", menuName = "ScriptableObjects/Tutorial/Tutorial Catalogue")]
    public class TutorialCatalogueConfig : ScriptableObject
    {
        [field: SerializeField] public List<TutorialStepConfig> Steps { get; private set; }
    }
}
