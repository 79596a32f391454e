using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public static class MonoBehaviour_Extension
{
    /// <summary>
    /// Runs the action after the delay, on a coroutine of the behaviour, so it stops with it. A
    /// delay of zero or less, or no action, runs nothing.
    /// </summary>
    public static Coroutine StartTimer(this MonoBehaviour behaviour, float time, UnityAction action)
    {
        if (time <= 0 || action == null)
            return null;

        return behaviour.StartCoroutine(Timer_Coroutine(time, action));
    }

    /// <summary>
    /// Runs the action at the end of the current frame.
    /// </summary>
    public static Coroutine StartTimerForEndOfFrame(this MonoBehaviour behaviour, UnityAction action)
    {
        return behaviour.StartCoroutine(EndOfFrame_Coroutine(action));
    }

    private static IEnumerator Timer_Coroutine(float time, UnityAction action)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    private static IEnumerator EndOfFrame_Coroutine(UnityAction action)
    {
        yield return new WaitForEndOfFrame();
        if (action != null)
            action();
    }
}
