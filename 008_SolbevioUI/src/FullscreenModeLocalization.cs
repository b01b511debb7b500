/*
 * Pairs a Unity fullscreen mode with a localized display name, marked serializable so the pairs
 * can be filled in as data, for example in the inspector.
 */
using Solbevio.Save;
using Solbevio.Utilities;
using FMODUnity;
using LZ.Tween;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Solbevio.Audio;
using Solbevio.InputSystem;
using Solbevio.VFX.Animation;
using I2.Loc;

namespace Solbevio.UI
{
    [Serializable]
    public class FullscreenModeLocalization
    {
        public FullScreenMode Mode;
        public LocalizedString LocalizedName;

        public FullscreenModeLocalization()
        {
        }
    }
}
