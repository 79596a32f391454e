/*
 * Shows a ResearchTarget's message on the help widget when its collider enters this trigger, and
 * hides it on exit.
 */
using UnityEngine;

public class ResearchDetector : MonoBehaviour
{
    public UI_HelpWidget widget;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent(out ResearchTarget target))
        {
            widget.Show(target.message);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.TryGetComponent(out ResearchTarget target))
        {
            widget.Hide();
        }
    }
}
