/*
 * Per-scene singleton for level counters and restarts. The two counter properties hold this
 * attempt's pickups and display them added to PlayerData's saved totals. Restart reloads the
 * active scene at most once and never after the level is finished. ToStartMenu loads the start
 * scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Events;

public class LevelManager : MonoBehaviour
{
    private static LevelManager instance;
    public static LevelManager main { get { return instance; } }

    public Dialog[] startDialog;
    public TextMeshProUGUI partsCounterTMP;
    public TextMeshProUGUI notesCounterTMP;

    private int fragmentsOfMindTemp = 0;
    private int notesTemp = 0;

    public int FragmentsOfMindTemp
    {
        get { return fragmentsOfMindTemp; }
        set
        {
            fragmentsOfMindTemp = value;
            // Example: 3 saved parts plus 2 this attempt shows the label followed by 5.
            partsCounterTMP.text = "Осколки: " + (PlayerData.Instance.collectedParts + fragmentsOfMindTemp).ToString();
        }
    }

    public int NotesTemp
    {
        get { return notesTemp; }
        set
        {
            notesTemp = value;
            notesCounterTMP.text = "Записки: " + (PlayerData.Instance.collectedNotes + notesTemp).ToString();
        }
    }

    [Header("Effects")]
    public GameObject collapseVFX;
    public GameObject bloodVFX;

    private bool restarted = false;
    public bool finish = false;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Setting the properties here also writes the initial label text, which needs
            // PlayerData.Instance and both text fields present.
            FragmentsOfMindTemp = 0;
            NotesTemp = 0;
        }
        else
            gameObject.SetActive(false);
    }

    private void Start()
    {
        if (startDialog != null)
            UI_Dialog.main.Show(startDialog);
    }

    public void Restart()
    {
        if (finish)
            return;

        if (restarted)
            return;

        restarted = true;
        // The restarted flag blocks repeat reloads until the new scene creates a fresh manager.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void ToStartMenu()
    {
        // Marking restarted blocks Restart while the asynchronous load is in progress.
        restarted = true;
        SceneManager.LoadSceneAsync("StartScene");
    }
}
