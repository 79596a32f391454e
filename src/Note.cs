/*
 * Pickup note that opens a message or photo view on first touch and can be reread. The closed and
 * open models double as its state. Entering while the closed one shows opens the view, swaps the
 * models and adds one to LevelManager's NotesTemp, so each note counts once. Later, standing on
 * the open note with Space held reopens the view without counting again.
 */
using UnityEngine;

public class Note : TriggerGO_Base
{
    [TextArea]
    public string message;
    public bool isPhoto;
    public Sprite photo;
    public GameObject closedModelGO;
    public GameObject openModelGO;

    void Start()
    {
        closedModelGO.SetActive(true);
        openModelGO.SetActive(false);
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        if (closedModelGO.activeSelf)
        {
            if (isPhoto)
            {
                UI_NoteView.main.ShowPhoto(photo);
            }
            else
            {
                UI_NoteView.main.ShowMessage(message);
            }

            closedModelGO.SetActive(false);
            openModelGO.SetActive(true);
            AudioManager2.main.PlayAudio("envelope", AudioType.UI);

            LevelManager.main.NotesTemp++;
        }
    }

    public override void OnTriggerStay_Effect(Player player) 
    {
        // Skips while the view is already showing, so holding Space does not reopen it on every
        // stay callback, and while Player.currentSelectedGO is set.
        if (openModelGO.activeSelf && !UI_NoteView.main.Showed && Input.GetKey(KeyCode.Space) &&  Player.currentSelectedGO == null)
        {
            if (isPhoto)
            {
                UI_NoteView.main.ShowPhoto(photo);
            }
            else
            {
                UI_NoteView.main.ShowMessage(message);
            }
            AudioManager2.main.PlayAudio("envelope", AudioType.UI);
        }
    }

}
