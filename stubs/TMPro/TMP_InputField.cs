// Stand-in for TextMesh Pro's input field (TMPro.TMP_InputField): not Unity's code; it holds the text typed into it.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] protected string m_Text = string.Empty;

        public string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }
}
