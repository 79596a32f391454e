using UnityEngine.Events;

/// <summary>
/// One step of a task list, run in order through TaskStep_Extension.
/// </summary>
[System.Serializable]
public class TaskStep
{
    public bool complete;
    public UnityEvent action;

    /// <summary>
    /// Runs the step's action and completes the step.
    /// </summary>
    public void Process()
    {
        if (action != null)
            action.Invoke();

        complete = true;
    }

    /// <summary>
    /// Completes the step without running its action.
    /// </summary>
    public void ForceComplete()
    {
        complete = true;
    }

    public void Reset()
    {
        complete = false;
    }
}
