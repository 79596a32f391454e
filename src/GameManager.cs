/*
 * A persistent singleton that runs the scene flow from saved progress. It loads PlayerData from
 * PlayerPrefs under "player_data". NewGame deletes that key and starts the first level, while
 * ContinueGame loads the level at levelNum or, once every level is done, one of two conflict
 * scenes chosen by the collected parts and notes. FinishLevel moves through the levels, a conflict
 * scene, room_3 and a final scene, adding each level's temporary counts to the save after an
 * ordinary level. LoadScene delays the async load with a 0.1 s timer, and the sceneLoaded handler
 * clears the stored handles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private static GameManager instance;
    public static GameManager Instance { get { return instance; } }
    public List<string> levels = new List<string>();
    public string conflict_false;
    public string conflict_true;
    public string final_false;
    public string final_true;
    public string room_3;


    public int MaxCollectedParts = 10;
    public int MaxCollectedNotes = 10;

    private AsyncOperation loadingOperation;
    private Coroutine loadingTimer;
    private PlayerData playerData;

    private void Awake()
    {
        // The last instance to wake replaces the static one, and the earlier one is destroyed.
        if (instance != null)
            Destroy(instance.gameObject);
        instance = this;
        playerData = new PlayerData();
        playerData = playerData.LoadData("player_data", null);
        // The manager survives scene loads, so the progress object and scene hooks stay alive for
        // the whole session.
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        // Handlers are added in Start and removed in OnDestroy, so a destroyed duplicate leaves
        // none behind.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }
    public void NewGame()
    {
        playerData = new PlayerData();
        // With the key deleted, LoadData finds no saved string and saves fresh defaults, so
        // levelNum 0 selects the first level.
        PlayerPrefs.DeleteKey("player_data");
        playerData = playerData.LoadData("player_data", null);
        LoadScene(levels[0]);
    } 
    public void ContinueGame()
    {
        // Example with three levels: levelNum 0 to 2 loads that level, and levelNum 3 goes to a
        // conflict scene. Both counts must reach their maximum, so 10 parts with 9 notes leads to
        // conflict_false.
        if (playerData.levelNum < levels.Count) 
        { 
            LoadScene(levels[playerData.levelNum]);
        } 
        else
        {
            if (playerData.collectedParts >= MaxCollectedParts && playerData.collectedNotes >= MaxCollectedNotes)
            {
                LoadScene(conflict_true);
            }
            else
            {
                LoadScene(conflict_false);
            }
        }
    } 
    public void FinishLevel()
    {
        // A level that is already loading the next scene is not finished twice.
        if (loadingTimer != null) return;
        if(SceneManager.GetActiveScene().name == conflict_true || SceneManager.GetActiveScene().name == conflict_false)
        {
            LoadScene(room_3);
        }
        else
        if(SceneManager.GetActiveScene().name == room_3)
        {
            if (playerData.collectedParts >= MaxCollectedParts && playerData.collectedNotes >= MaxCollectedNotes)
            {
                LoadScene(final_true);
            }
            else
            {
                LoadScene(final_false);
            }
        }
        else
        {
            // Progress is saved before the next scene loads, so a later ContinueGame resumes at
            // the next level.
            playerData.collectedParts += LevelManager.main.FragmentsOfMindTemp;
            playerData.collectedNotes += LevelManager.main.NotesTemp;
            playerData.levelNum++;
            playerData.SaveData();
            ContinueGame();
        }
    }
    public void LoadScene(string sceneName)
    {
        // Further requests are ignored from the first one until sceneLoaded clears the timer, so
        // double triggers cannot start two loads.
        if (loadingTimer != null) return;
        // The actual load starts 0.1 s later, when the timer fires.
        loadingTimer = this.StartTimer(0.1f, () =>
        {
            loadingOperation = SceneManager.LoadSceneAsync(sceneName);
        });
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Both handles are cleared on any scene load, which lets LoadScene and FinishLevel act
        // again.
        loadingOperation = null;
        loadingTimer = null;
    }
    private void OnSceneUnloaded(Scene scene)
    {
    }
}
