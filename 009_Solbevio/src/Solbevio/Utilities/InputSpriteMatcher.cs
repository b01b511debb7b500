/*
 * Holds an InputSpriteMatcherConfig asset set in the Inspector and exposes it read-only through
 * this Singleton<InputSpriteMatcher> component.
 */
using Steamworks;
using UnityEngine;

namespace Solbevio.Utilities
{
    public class InputSpriteMatcher : Singleton<InputSpriteMatcher>
    {
        [SerializeField] private InputSpriteMatcherConfig m_inputSpriteMatcherConfig;

        public InputSpriteMatcherConfig GetInputSpriteMatcherConfig
        {
            get
            {
                return m_inputSpriteMatcherConfig;
            }
        }
    }
}
