using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a note's text or a photo. The panel is a child, so the view stays active and sets main
/// even while nothing shows.
/// </summary>
public class UI_NoteView : MonoBehaviour
{
    private static UI_NoteView instance;
    public static UI_NoteView main { get { return instance; } }

    public GameObject panel;
    public TextMeshProUGUI messageTMP;
    public Image photoImage;

    public bool Showed { get { return panel.activeSelf; } }

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    public void ShowMessage(string message)
    {
        messageTMP.text = message;
        messageTMP.gameObject.SetActive(true);
        photoImage.gameObject.SetActive(false);
        panel.SetActive(true);
    }

    public void ShowPhoto(Sprite photo)
    {
        photoImage.sprite = photo;
        photoImage.gameObject.SetActive(true);
        messageTMP.gameObject.SetActive(false);
        panel.SetActive(true);
    }

    /// <summary>
    /// For the view's close button.
    /// </summary>
    public void Hide()
    {
        panel.SetActive(false);
    }
}
