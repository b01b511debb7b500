/*
 * Provides gamepad navigation across the pack stores shown by a stores UI. The navigable list is
 * rebuilt from the UI's instantiated store roots on enable and whenever the UI reports it has
 * finished instantiating. Only stores whose config is not a sell store are kept. The UI's navigate
 * and end-navigate events switch navigation on and off. While it is on, horizontal gamepad input
 * moves a selection index, and submit press and release go to whichever store is currently
 * selected. Switching to keyboard and mouse ends navigation.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using Solbevio.UI;

namespace Solbevio.Cards
{
    public class PackStoreNavigationBehavior : Singleton<PackStoreNavigationBehavior>
    {
        [SerializeField] StoresUI m_storesUI;
        [SerializeField] List<PackStore> m_navigableStores = new List<PackStore>();
        [SerializeField, ReadOnly] int m_currentNavIndex;

        bool m_navigationEnabled;
        /// <summary>
        /// Reused as the out target of TryGetComponent in SetupStores, so after a rebuild it holds
        /// the last store found, not a selection.
        /// </summary>
        PackStore l_tempPackStore;

        void OnEnable()
        {
            SetupStores();
            m_storesUI.OnFinishInstantiateStores += SetupStores;
            m_storesUI.OnTryNavigateStores += StartStoreNavigation;
            m_storesUI.OnTryEndNavigateStores += EndStoreNavigation;

            InputManager.ON_UI_SUBIMIT.AddListener(HandleClickDownInput);
            InputManager.ON_UI_SUBIMIT_RELEASE.AddListener(HandleClickUpInput);
            InputManager.ON_UI_NAVIGATE.AddListener(HandleNavigationInput);
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(HandleInputModeChange);
        }

        void OnDisable()
        {
            m_storesUI.OnFinishInstantiateStores -= SetupStores;
            m_storesUI.OnTryNavigateStores -= StartStoreNavigation;
            m_storesUI.OnTryEndNavigateStores -= EndStoreNavigation;

            InputManager.ON_UI_SUBIMIT.RemoveListener(HandleClickDownInput);
            InputManager.ON_UI_SUBIMIT_RELEASE.RemoveListener(HandleClickUpInput);
            InputManager.ON_UI_NAVIGATE.RemoveListener(HandleNavigationInput);
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(HandleInputModeChange);
        }

        void HandleInputModeChange(InputModeGlobal.InputMode p_mode)
        {
            // The check on m_navigationEnabled keeps a scheme change outside navigation from
            // deselecting anything.
            if (p_mode == InputModeGlobal.InputMode.KEYBOARD_MOUSE && m_navigationEnabled)
            {
                EndStoreNavigation();
            }
        }

        void HandleClickDownInput()
        {
            //Ignore if not gamepad input
            if (!InputManager.InGamepadMode)
            {
                return;
            }

            // Press and release are forwarded whenever gamepad mode is on, even while navigation
            // is disabled, to whatever store is currently selected.
            PackStore.CurrentlySelectedStore?.HandleClickStarted();
        }

        void HandleClickUpInput()
        {
            //Ignore if not gamepad input
            if (!InputManager.InGamepadMode)
            {
                return;
            }

            PackStore.CurrentlySelectedStore?.HandleClickFinished();
        }

        void HandleNavigationInput(Vector2 p_dir)
        {
            //Ignore if not gamepad input
            if (!InputManager.InGamepadMode)
            {
                return;
            }

            if (!m_navigationEnabled)
            {
                return;
            }

            // Only the sign of x matters, so purely vertical input (x == 0) does nothing and
            // magnitude is ignored.
            if (p_dir.x > 0)
            {
                NavigateRight();
            }
            else if (p_dir.x < 0)
            {
                NavigateLeft();
            }
        }

        void SetupStores()
        {
            // Clearing first lets this run again after every instantiation pass without
            // duplicating entries.
            m_navigableStores.Clear();
            for (int i = 0; i < m_storesUI.InstantiatedStoreRoots.Count; i++)
            {
                if (m_storesUI.InstantiatedStoreRoots[i].TryGetComponent<PackStore>(out l_tempPackStore))
                {
                    if (l_tempPackStore != null)
                    {
                        if (!l_tempPackStore.StoreDataConfig.IsSellStore)
                        {
                            m_navigableStores.Add(l_tempPackStore);
                        }
                    }
                }
            }
        }

        void StartStoreNavigation()
        {
            m_navigationEnabled = true;
            // Navigation always restarts at the first store. This expects at least one navigable
            // store, since index 0 is read directly.
            m_currentNavIndex = 0;
            m_navigableStores[m_currentNavIndex]?.Select();
            m_navigableStores[m_currentNavIndex]?.ForceEnterAnimations();
        }

        void EndStoreNavigation()
        {
            m_navigationEnabled = false;
            PackStore.CurrentlySelectedStore?.Deselect();
        }

        void NavigateRight()
        {
            Navigate(1);
        }

        void NavigateLeft()
        {
            Navigate(-1);
        }

        void Navigate(int p_direction)
        {
            // Input is dropped while the UI's loop animation plays, so the index cannot move
            // mid-animation.
            if (m_storesUI.IsAnimatingLoop)
            {
                return;
            }

            // Stepping past either end pins the index there and pages the carousel instead,
            // leaving the selection as it was. With 3 stores at index 2, Navigate(1) gives 3,
            // resets to 2, calls Next and returns.
            m_currentNavIndex += p_direction;
            if (m_currentNavIndex < 0)
            {
                m_currentNavIndex = 0;
                m_storesUI.Previous();
                return;
            }
            else if (m_currentNavIndex >= m_navigableStores.Count)
            {
                m_currentNavIndex = m_navigableStores.Count - 1;
                m_storesUI.Next();
                return;
            }

            PackStore.CurrentlySelectedStore?.Deselect();

            // If the newly reached store sits in the carousel's previous or next slot for the
            // direction moved, the carousel also scrolls that way. A direction of 0 matches
            // neither branch.
            if (m_navigableStores[m_currentNavIndex].PackStoreUIGraphics.IsPreviousPackInCarousel && p_direction == -1)
            {
                m_storesUI.Previous();
            }
            else if (m_navigableStores[m_currentNavIndex].PackStoreUIGraphics.IsNextPackInCarousel && p_direction == 1)
            {
                m_storesUI.Next();
            }

            m_navigableStores[m_currentNavIndex]?.Select();
        }

        /// <summary>
        /// Navigate(0) reselects the given index. An out-of-range index is clamped by Navigate,
        /// which pages the carousel and leaves the current selection in place.
        /// </summary>
        void SelectByIndex(int p_index)
        {
            m_currentNavIndex = p_index;
            Navigate(0);
        }
    }
}
