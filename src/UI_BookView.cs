using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a book's message and picture. The panel is a child, so the view stays active and sets
/// main even while nothing shows.
/// </summary>
public class UI_BookView : MonoBehaviour
{
    private static UI_BookView instance;
    public static UI_BookView main { get { return instance; } }

    public GameObject panel;
    public TextMeshProUGUI messageTMP;
    public Image pictureImage;

    public bool Showed { get { return panel.activeSelf; } }

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(this);
    }

    public void Show(string message, Sprite picture)
    {
        messageTMP.text = message;
        pictureImage.sprite = picture;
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
