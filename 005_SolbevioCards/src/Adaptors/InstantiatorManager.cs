using System.Collections;
using System.Collections.Generic;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Adaptors
{
    /// <summary>
    /// Creates objects from prefabs and takes them back, keeping the returned ones in a pool per
    /// prefab so the next request for that prefab reuses one. A returned object is reset through
    /// <see cref="IInstance.ResetInstance"/> and waits inactive under this manager.
    /// </summary>
    public class InstantiatorManager : Singleton<InstantiatorManager>
    {
        private readonly Dictionary<GameObject, Stack<GameObject>> m_pools = new Dictionary<GameObject, Stack<GameObject>>();
        private readonly Dictionary<GameObject, GameObject> m_prefabByInstance = new Dictionary<GameObject, GameObject>();
        private readonly HashSet<GameObject> m_pooled = new HashSet<GameObject>();

        /// <summary>
        /// Places the object under the parent with the prefab's local position, as Unity's
        /// Instantiate(original, parent) does.
        /// </summary>
        public T Instantiate<T>(T p_prefab, Transform p_parent) where T : Component
        {
            T l_instance = TakeFromPool(p_prefab);

            if (l_instance == null)
            {
                l_instance = UnityEngine.Object.Instantiate(p_prefab, p_parent);
                Register(p_prefab, l_instance);
                return l_instance;
            }

            l_instance.transform.SetParent(p_parent, false);
            l_instance.transform.localPosition = p_prefab.transform.localPosition;
            l_instance.transform.localRotation = p_prefab.transform.localRotation;
            l_instance.transform.localScale = p_prefab.transform.localScale;
            l_instance.gameObject.SetActive(true);
            return l_instance;
        }

        public T Instantiate<T>(T p_prefab, Vector3 p_position) where T : Component
        {
            return Instantiate(p_prefab, p_position, null);
        }

        /// <summary>
        /// Places the object at the world position, under the parent when one is given.
        /// </summary>
        public T Instantiate<T>(T p_prefab, Vector3 p_position, Transform p_parent) where T : Component
        {
            T l_instance = TakeFromPool(p_prefab);

            if (l_instance == null)
            {
                l_instance = UnityEngine.Object.Instantiate(p_prefab, p_position, p_prefab.transform.rotation, p_parent);
                Register(p_prefab, l_instance);
                return l_instance;
            }

            l_instance.transform.SetParent(p_parent, false);
            l_instance.transform.localScale = p_prefab.transform.localScale;
            l_instance.transform.position = p_position;
            l_instance.transform.rotation = p_prefab.transform.rotation;
            l_instance.gameObject.SetActive(true);
            return l_instance;
        }

        /// <summary>
        /// Resets the instance and returns its object to the pool of the prefab it came from, after
        /// the delay in scaled seconds. An object that did not come from here is destroyed.
        /// </summary>
        public void Destroy(IInstance p_instance, GameObject p_gameObject, float p_delay = 0f)
        {
            if (p_gameObject == null)
            {
                return;
            }

            if (p_delay > 0f)
            {
                StartCoroutine(DestroyAfterDelay(p_instance, p_gameObject, p_delay));
                return;
            }

            Release(p_instance, p_gameObject);
        }

        private IEnumerator DestroyAfterDelay(IInstance p_instance, GameObject p_gameObject, float p_delay)
        {
            yield return new WaitForSeconds(p_delay);

            if (p_gameObject != null)
            {
                Release(p_instance, p_gameObject);
            }
        }

        private void Release(IInstance p_instance, GameObject p_gameObject)
        {
            if (m_pooled.Contains(p_gameObject))
            {
                return;
            }

            p_instance?.ResetInstance();

            if (!m_prefabByInstance.TryGetValue(p_gameObject, out GameObject l_prefab))
            {
                UnityEngine.Object.Destroy(p_gameObject);
                return;
            }

            p_gameObject.SetActive(false);
            p_gameObject.transform.SetParent(transform, false);

            if (!m_pools.TryGetValue(l_prefab, out Stack<GameObject> l_pool))
            {
                l_pool = new Stack<GameObject>();
                m_pools.Add(l_prefab, l_pool);
            }

            l_pool.Push(p_gameObject);
            m_pooled.Add(p_gameObject);
        }

        private T TakeFromPool<T>(T p_prefab) where T : Component
        {
            if (!m_pools.TryGetValue(GetKey(p_prefab), out Stack<GameObject> l_pool))
            {
                return null;
            }

            while (l_pool.Count > 0)
            {
                GameObject l_gameObject = l_pool.Pop();
                m_pooled.Remove(l_gameObject);

                // Pooled objects can be destroyed with a scene or a former parent.
                if (l_gameObject == null)
                {
                    continue;
                }

                T l_instance = l_gameObject.GetComponent<T>();
                if (l_instance != null)
                {
                    return l_instance;
                }
            }

            return null;
        }

        private void Register<T>(T p_prefab, T p_instance) where T : Component
        {
            m_prefabByInstance[p_instance.gameObject] = GetKey(p_prefab);
        }

        private GameObject GetKey(Component p_prefab)
        {
            GameObject l_key = (p_prefab as IInstance)?.GetPrefab();
            return l_key != null ? l_key : p_prefab.gameObject;
        }
    }
}
