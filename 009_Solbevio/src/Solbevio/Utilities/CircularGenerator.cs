using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.Utilities
{
    /// <summary>
    /// An editor-button tool that places m_objectCount copies of the prefab evenly on a circle in
    /// the XY plane.
    /// </summary>
    public class CircularGenerator : MonoBehaviour
    {
        [SerializeField] private GameObject m_centerObject; // The object around which items will be arranged
        [SerializeField] private GameObject m_prefabToSpawn; // Prefab of the item to spawn
        [SerializeField] private int m_objectCount = 8;    // Number of items to spawn
        [SerializeField] private float m_radius = 5f;      // Distance from the center object
        [SerializeField][ReadOnly] private List<GameObject> m_instantiatedObjects = new List<GameObject>(); // List of spawned items

        [Button]
        private void GenerateCircularObjects()
        {
            // Regenerating replaces the previous set instead of adding to it.
            ClearObjects(); // Clear existing items before generating new ones

            // Calculate the center of the circle (use the assigned object or default to this GameObject's position)
            Vector3 centerPosition = m_centerObject != null ? m_centerObject.transform.position : transform.position;

            // Get the parent transform (default to this object's transform if none provided)
            Transform parentTransform = m_centerObject != null ? m_centerObject.transform : transform;

            // The angle step is 2π/count: 8 objects at radius 5 sit every 45°, with the first at
            // (5,0) from the center. A count of 0 spawns nothing.
            for (int i = 0; i < m_objectCount; i++)
            {
                // Calculate the angle for this item
                float angle = i * Mathf.PI * 2f / m_objectCount;

                // Calculate the position using trigonometry
                float x = Mathf.Cos(angle) * m_radius;
                float y = Mathf.Sin(angle) * m_radius;
                Vector3 offset = new Vector3(x, y, 0);

                // Spawn the object at the calculated position
                Vector3 spawnPosition = centerPosition + offset;
                // The position is in world space; objects are parented to the center object when
                // one is set, so they move with it.
                GameObject newObject = Instantiate(m_prefabToSpawn, spawnPosition, Quaternion.identity, parentTransform);
                m_instantiatedObjects.Add(newObject);
            }
        }

        [Button]
        public void ClearObjects()
        {
            // Destroy all previously instantiated objects
            for (int i = m_instantiatedObjects.Count - 1; i >= 0; i--)
            {
                GameObject currentObject = m_instantiatedObjects[i];

                // Entries may already be destroyed elsewhere; Unity's null check skips those.
                if (currentObject != null)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(currentObject);
                    }
                    else
                    {
                        DestroyImmediate(currentObject);
                    }
                }
            }
            // The list is emptied even of entries that were already gone.
            m_instantiatedObjects.Clear();
        }
    }
}
