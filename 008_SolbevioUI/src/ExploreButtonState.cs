/*
 * Lists the explore button's states, numbered explicitly from 0 (DISABLED) to 4 (NONE).
 */
using Solbevio.Data;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.Events;

namespace Solbevio.UI
{
    public enum ExploreButtonState
    {
        DISABLED = 0,
        EXPLORE = 1,
        CONFIRM = 2,
        REQUIREMENT_NOT_MET = 3,
        NONE = 4
    }
}
