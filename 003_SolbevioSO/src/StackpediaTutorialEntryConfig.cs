/*
 * Tutorial entry asset with a localized title and description, an input mode and input actions,
 * plus a serializable record that pairs an entry with its unlock flag.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Stackpedia_Tutorial_", menuName = "ScriptableObjects/Stackpedia/Tutorial Entry")]
    public class StackpediaTutorialEntryConfig : ScriptableObject
    {
        [field: SerializeField]
        public LocalizedString Title { get; private set; }

        [field: SerializeField]
        public LocalizedString Description { get; private set; }

        [field: SerializeField]
        public TutorialEntryInputMode InputMode { get; private set; }

        [SerializeField]
        public InputActionReference[] hasSpecificButton;
    }

    /// <summary>
    /// Keeps the unlock flag next to a config reference rather than on the config asset itself.
    /// </summary>
    [Serializable]
    public class StackpediaTutorialState
    {
        public StackpediaTutorialEntryConfig config;

        public bool isUnlocked;
    }
}
