/*
 * Plain data holder that pairs an Action with a delay, a trigger point and time-mode flags.
 */
using System;
using UnityEngine;

public class DelayedAction
{
    public enum TriggerPoint
    {
        AtStart,
        AfterFinishing
    }
    public Action action;
    public TriggerPoint triggerPoint;
    public float delay;
    public bool useUnscaledTime;
    public bool useGameTime;
}
