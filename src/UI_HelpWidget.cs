using TMPro;
using UnityEngine;

/// <summary>
/// Puts a hint up and takes it down. The panel is a child, so the widget itself stays active.
/// </summary>
public class UI_HelpWidget : MonoBehaviour
{
    public GameObject panel;
    public TextMeshProUGUI messageTMP;

    public void Show(string message)
    {
        messageTMP.text = message;
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }
}
