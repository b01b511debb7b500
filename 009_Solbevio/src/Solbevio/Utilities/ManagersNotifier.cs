/*
 * Relays manager spawn and despawn events: callers invoke the Notify methods, which forward the
 * type and instance to any subscribed delegates.
 */
using System;

namespace Solbevio.Utilities
{
    public class ManagersNotifier : Singleton<ManagersNotifier>
    {
        public Action<Type, Singleton> onManagerSpawned;
        public Action<Type> onManagerDespawned;

        public void NotifyManagerSpawned(Type p_type, Singleton p_class)
        {
            // The null check makes the call a no-op when nobody has subscribed.
            if (onManagerSpawned != null)
                onManagerSpawned(p_type, p_class);
        }

        public void NotifyManagerDespawned(Type p_type)
        {
            if (onManagerDespawned != null)
                onManagerDespawned(p_type);
        }
    }
}
