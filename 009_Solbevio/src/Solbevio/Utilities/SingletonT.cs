using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.Save;
using UnityEngine;

namespace Solbevio.Utilities
{
    /// <summary>
    /// Base of the managers: one live instance per type, announced through the
    /// <see cref="ManagersNotifier"/> when it wakes up and when it goes away.
    /// </summary>
    public abstract class Singleton<T> : Singleton where T : Singleton<T>
    {
        private static T s_instance;

        /// <summary>
        /// The live instance, or null when there is none.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    T[] l_found = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
                    s_instance = l_found.Length > 0 ? l_found[0] : null;
                }

                return s_instance;
            }
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = (T)this;
            OnAwake();
            SpawnedManagers.Spawn(typeof(T), this, CheckManagerSpawned);
        }

        protected virtual void OnAwake()
        {
        }

        /// <summary>
        /// Waits while the save is being loaded, so overrides can read the loaded state after it.
        /// </summary>
        protected virtual IEnumerator Start()
        {
            while (SaveHandlerManager.Instance != null && SaveHandlerManager.Instance.IsLoading)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Called once for every other manager, whether it came before or after this one.
        /// </summary>
        protected virtual void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
        }

        protected virtual void OnDestroy()
        {
            if (s_instance != this)
            {
                return;
            }

            s_instance = null;
            SpawnedManagers.Despawn(typeof(T), this, !QUITTING);
        }
    }

    /// <summary>
    /// The managers that woke up and are still alive, so a late one hears of those before it and
    /// a late <see cref="ManagersNotifier"/> still reaches the ones before it.
    /// </summary>
    internal static class SpawnedManagers
    {
        private class Entry
        {
            public Type type;
            public Singleton manager;
            public Action<Type, Singleton> check;
            public ManagersNotifier notifier;
        }

        private static readonly List<Entry> s_entries = new List<Entry>();

        public static void Spawn(Type p_type, Singleton p_manager, Action<Type, Singleton> p_check)
        {
            // Managers that skip the base OnDestroy stay listed until they are found destroyed.
            s_entries.RemoveAll(l_entry => l_entry.manager == null);

            Entry[] l_before = s_entries.ToArray();
            Entry l_spawned = new Entry { type = p_type, manager = p_manager, check = p_check };
            s_entries.Add(l_spawned);

            for (int i = 0; i < l_before.Length; i++)
            {
                p_check(l_before[i].type, l_before[i].manager);
            }

            ManagersNotifier l_notifier = ManagersNotifier.Instance;

            // With no notifier to announce through, the managers before this one hear of it
            // directly.
            if (l_notifier == null)
            {
                for (int i = 0; i < l_before.Length; i++)
                {
                    l_before[i].check(p_type, p_manager);
                }

                return;
            }

            // Those that came before a new notifier listen to it from now on.
            for (int i = 0; i < l_before.Length; i++)
            {
                Listen(l_before[i], l_notifier);
            }

            l_notifier.NotifyManagerSpawned(p_type, p_manager);
            Listen(l_spawned, l_notifier);
        }

        public static void Despawn(Type p_type, Singleton p_manager, bool p_notify)
        {
            Entry l_entry = s_entries.Find(l_item => ReferenceEquals(l_item.manager, p_manager));
            s_entries.RemoveAll(l_item => ReferenceEquals(l_item.manager, p_manager) || l_item.manager == null);

            if (l_entry != null && !ReferenceEquals(l_entry.notifier, null))
            {
                l_entry.notifier.onManagerSpawned -= l_entry.check;
            }

            ManagersNotifier l_notifier = ManagersNotifier.Instance;

            if (p_notify && l_notifier != null)
            {
                l_notifier.NotifyManagerDespawned(p_type);
            }
        }

        private static void Listen(Entry p_entry, ManagersNotifier p_notifier)
        {
            if (ReferenceEquals(p_entry.notifier, p_notifier))
            {
                return;
            }

            if (!ReferenceEquals(p_entry.notifier, null))
            {
                p_entry.notifier.onManagerSpawned -= p_entry.check;
            }

            p_notifier.onManagerSpawned += p_entry.check;
            p_entry.notifier = p_notifier;
        }
    }
}
