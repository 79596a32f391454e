/*
 * Opens a book when the player first enters its trigger: shows its message and picture in the book
 * view, swaps the closed model for the open one and plays a UI sound; the open model is what marks
 * the book as already read.
 */
using UnityEngine;

public class Book : TriggerGO_Base
{
    [TextArea]
    public string message;
    public Sprite picture;

    public GameObject closedBookGO;
    public GameObject openBookGO;

    private void Start()
    {
        closedBookGO.SetActive(true);
        openBookGO.SetActive(false);
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        if (closedBookGO.activeSelf)
        {
            UI_BookView.main.Show(message,picture);
            closedBookGO.SetActive(false);
            openBookGO.SetActive(true);

            AudioManager2.main.PlayAudio("book", AudioType.UI);
        }
    }

    public override void OnTriggerStay_Effect(Player player)
    {
        // Reopening needs the book already open, the view hidden, Space held and no selected
        // object.
        if (openBookGO.activeSelf && !UI_BookView.main.Showed && Input.GetKey(KeyCode.Space) && Player.currentSelectedGO == null)
        {
            UI_BookView.main.Show(message, picture);
            AudioManager2.main.PlayAudio("book", AudioType.UI);
        }
    }

}
