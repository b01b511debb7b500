/*
 * Wraps an I2 localization term and converts it to and from the I2 library's LocalizedString.
 * Every text read (ToString, ToUpper and the string conversion) builds an I2 string from mTerm
 * through the conversion below and asks that string for the text.
 */
using System;

namespace Solbevio.Adaptors
{
    /// <summary>
    /// The game's localized text field: an I2 term, read as the text of that term in the current
    /// language.
    /// </summary>
    [Serializable]
    public class LocalizedString
    {
        public string mTerm;

        public LocalizedString()
        {
        }

        public LocalizedString(string p_term)
        {
            mTerm = p_term;
        }

        public override string ToString()
        {
            return ((I2.Loc.LocalizedString)this).ToString();
        }

        public string ToUpper()
        {
            return ToString().ToUpper();
        }

        public static implicit operator string(LocalizedString p_localizedString)
        {
            // A null wrapper converts to a null string instead of throwing.
            return p_localizedString?.ToString();
        }

        public static implicit operator I2.Loc.LocalizedString(LocalizedString p_localizedString)
        {
            // A null wrapper gives an I2 string whose term is null.
            return new I2.Loc.LocalizedString(p_localizedString?.mTerm);
        }

        public static implicit operator LocalizedString(I2.Loc.LocalizedString p_localizedString)
        {
            return new LocalizedString(p_localizedString.mTerm);
        }
    }
}
