/*
 * Attaches the shared preprocessor from TextSystemBootstrapper to the TMP_Text on the same object
 * whenever the component is enabled or edited, so the text is rewritten before TextMeshPro lays it
 * out. Because of ExecuteAlways and OnValidate, this also happens in Edit Mode.
 */
using Solbevio.Utilities;
using TMPro;
using UnityEngine;

namespace Solbevio.UI
{
    [ExecuteAlways]
    [RequireComponent(typeof(TMP_Text))]
    public class EnableStatusTags : MonoBehaviour
    {
        private TMP_Text m_textComponent;

        private void OnEnable()
        {
            ApplyProcessor();
        }

        private void OnValidate()
        {
            // Runs in the editor when inspector values change or the script is reloaded
            ApplyProcessor();
        }

        private void ApplyProcessor()
        {
            if (m_textComponent == null) m_textComponent = GetComponent<TMP_Text>();
            
            // This ensures the text preprocessor exists in Edit Mode
            if (TextSystemBootstrapper.GlobalProcessor == null)
            {
                // With no processor yet, the bootstrapper singleton is asked to build one; if that
                // singleton is null, the text component is left unchanged.
                TextSystemBootstrapper l_textSystemBootstrapper = Singleton<TextSystemBootstrapper>.Instance;
                if (l_textSystemBootstrapper != null)
                    l_textSystemBootstrapper.Initialize();
            }

            if (TextSystemBootstrapper.GlobalProcessor != null)
            {
                m_textComponent.textPreprocessor = TextSystemBootstrapper.GlobalProcessor;
            
                // Dirtying and forcing a mesh rebuild applies the new preprocessor to the current
                // text now, not on the next text change.
                m_textComponent.SetAllDirty();
                m_textComponent.ForceMeshUpdate();
            }
        }
    }
}
