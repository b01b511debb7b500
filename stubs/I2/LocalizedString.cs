// Stand-in for I2 Localization (I2.Loc.LocalizedString): not I2's code; a serialized term that converts to its text in the current language.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        public LocalizedString(string term) { mTerm = term; }

        public bool IsEmpty => string.IsNullOrEmpty(mTerm);

        public static implicit operator string(LocalizedString s) => s.ToString();
        public static implicit operator LocalizedString(string term) => new LocalizedString(term);

        public override string ToString() => LocalizationManager.GetTranslation(mTerm);
    }
}
