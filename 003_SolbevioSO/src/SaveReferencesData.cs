/*
 * Keeps a reference-to-id dictionary as an asset, with two inspector buttons that scan it and log
 * whether a chosen object or id is present, and at what position.
 */
using ES3Internal;
using NaughtyAttributes;
using UnityEngine;

[CreateAssetMenu(fileName = "SaveReferencesData", menuName = "ScriptableObjects/Save/Save References", order = 0)]
public class SaveReferencesData : ScriptableObject
{
    public ES3RefIdDictionary refId;

    [Header("Debug")]
    [SerializeField] private ScriptableObject m_debugDataConfig;
    [SerializeField] private long m_debugKey = 0;

    /// <summary>
    /// Both buttons reset and share this counter; it holds the key's position in enumeration order,
    /// not a stored id.
    /// </summary>
    int l_index = 0;
    [Button]
    void IsDebugConfigOnSave()
    {
        l_index = 0;
        foreach (UnityEngine.Object obj in refId.Keys)
        {
            if (obj == m_debugDataConfig)
            {
                Debug.Log($"Object is on save [{l_index}]");
                return;
            }
            l_index++;
        }

        Debug.Log($"Object is NOT on save");
    }

    [Button]
    void IsDebugKeyOnSave()
    {
        l_index = 0;
        foreach (UnityEngine.Object obj in refId.Keys)
        {
            // Matches on the id value, so each key is looked up, and the first match ends the
            // scan.
            if (refId[obj] == m_debugKey)
            {
                Debug.Log($"Key is on save [{l_index}]");
                return;
            }

            l_index++;
        }

        Debug.Log($"Key is NOT on save");
    }
}
