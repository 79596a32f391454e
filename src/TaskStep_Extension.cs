/*
 * Extension helpers that treat a list of task steps as an ordered sequence: advance the first
 * incomplete step, reset all, test completion, or force every step complete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class TaskStep_Extension
{

    /// <summary>
    /// Processes only the first incomplete step and returns its index; when every step is complete
    /// it invokes finish_action and returns the count, so three finished steps give 3, and an empty
    /// list gives 0.
    /// </summary>
    public static int Process(this List<TaskStep> list,UnityAction finish_action)
    {
        int i = 0;
        foreach (var puzzle in list)
        {
            if (!puzzle.complete)
            {
                puzzle.Process();
                return i;
            }
            i += 1;
        }

        if (finish_action != null)
            finish_action();

        return i;
    }
    public static void ResetAll(this List<TaskStep> list)
    {
        foreach (var task in list)
        {
            task.Reset();
        }
    }

    /// <summary>
    /// An empty list counts as ready.
    /// </summary>
    public static bool AllReady(this List<TaskStep> list)
    {
        foreach (var task in list)
        {
            if (!task.complete)
            {
                return false;
            }
        }
        return true;
    }

    public static void ApplyAll(this List<TaskStep> list)
    {
        foreach (var task in list)
        {
            task.ForceComplete();
        }
    }

}
