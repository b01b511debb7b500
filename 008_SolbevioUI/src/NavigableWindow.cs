/*
 * A base for windows that name a main selectable to focus. SetInteractable asks whichever
 * navigation managers exist, in game or in the menu, to refresh their navigation.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Solbevio.Utilities;

namespace Solbevio.UI
{
    /// <summary>
    /// Override methods are called by <see cref="NavigationManagerBase"/>.
    /// </summary>
    public class NavigableWindow : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old name m_mainButton.
        /// </summary>
        [Header("Navigation")]
        [FormerlySerializedAs("m_mainButton")]
        [SerializeField] public Selectable m_mainSelectable;

        protected void SetInteractable(bool p_state)
        {
            Singleton<GameUINavigationManager>.Instance?.RefreshNavigation();
            Singleton<MenuNavigationManager>.Instance?.RefreshNavigation();
        }
    }
}
