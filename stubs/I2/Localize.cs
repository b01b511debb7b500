// Stand-in for I2 Localization (I2.Loc.Localize): not I2's code; a component that puts its term's text, in the current language, into the text component on its GameObject.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        internal static readonly List<Localize> ActiveComponents = new List<Localize>();

        public string mTerm = string.Empty;

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        // With no translation for the term the text is left as it is.
        public void OnLocalize(bool Force = false)
        {
            if (!enabled || !LocalizationManager.TryGetTranslation(mTerm, out string l_translation))
                return;
            TMP_Text l_text = GetComponent<TMP_Text>();
            if (l_text != null)
                l_text.text = l_translation;
        }

        private void OnEnable()
        {
            if (!ActiveComponents.Contains(this))
                ActiveComponents.Add(this);
            OnLocalize();
        }

        private void OnDisable()
        {
            ActiveComponents.Remove(this);
        }
    }
}
