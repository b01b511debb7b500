/*
 * Returns p_newCharacter repeated to the input's length, so "abc" with '*' gives "***".
 */
namespace Solbevio.Utilities
{
    public static class StringExtension
    {
        public static string ReplaceCharactersBy(this string p_string, char p_newCharacter)
        {
            if (p_string == null)
            {
                // A null input counts as empty, so the result is an empty string.
                p_string = string.Empty;
            }

            return new string(p_newCharacter, p_string.Length);
        }
    }
}
