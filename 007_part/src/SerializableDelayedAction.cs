/*
 * Serializable data holder for the Inspector: a UnityEvent to run, its delay, when it triggers
 * (AfterFinishing by default), and time-mode flags.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class SerializableDelayedAction
{
    public enum TriggerPoint
    {
        AtStart,
        AfterFinishing
    }

    public UnityEvent onExecute;
    public TriggerPoint triggerPoint = TriggerPoint.AfterFinishing;
    public float delay;
    public bool useUnscaledTime;
    public bool useGameTime;
}
