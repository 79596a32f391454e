using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a dialog line by line, with the speaker's name and icon from the Characters asset.
/// The panel is a child, so the view stays active and sets main even while nothing shows.
/// </summary>
public class UI_Dialog : MonoBehaviour
{
    private static UI_Dialog instance;
    public static UI_Dialog main { get { return instance; } }

    public Characters characters;
    public GameObject panel;
    public TextMeshProUGUI messageTMP;
    public TextMeshProUGUI nameTMP;
    public Image iconImage;

    private Dialog[] dialog;
    private int index;

    /// <summary>
    /// True while a line is up; Player takes no steps meanwhile.
    /// </summary>
    public bool Showed { get { return panel.activeSelf; } }

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    /// <summary>
    /// Shows the first line. An empty dialog shows nothing.
    /// </summary>
    public void Show(Dialog[] _dialog)
    {
        dialog = _dialog;
        index = 0;
        ShowLine();
    }

    /// <summary>
    /// For the dialog's button: shows the next line, and after the last one hides the panel.
    /// </summary>
    public void Next()
    {
        index++;
        ShowLine();
    }

    private void ShowLine()
    {
        if (dialog == null || index >= dialog.Length)
        {
            panel.SetActive(false);
            return;
        }

        messageTMP.text = dialog[index].text;
        nameTMP.text = characters.GetName(dialog[index].characterID);
        iconImage.sprite = characters.GetIcon(dialog[index].characterID);
        panel.SetActive(true);
    }
}
