using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game as the start joins it: the scenes of example/Scenes.cs, keys pressed, frames run.
public abstract class Level : World
{
    /// <summary>
    /// original is the Player flagged original and copy is the first one that isn't. loads counts
    /// sceneLoaded events from the end of StartLevel on, and xunit builds a fresh instance per
    /// test, so it starts at 0 each time.
    /// </summary>
    protected Player original;
    protected Player copy;
    protected int loads;

    /// <summary>
    /// Reads the scene made active by the last completed load, so a LoadScene still pending doesn't
    /// show here until the next frame builds it.
    /// </summary>
    protected static string Scene { get { return SceneManager.GetActiveScene().name; } }

    /// <summary>
    /// Saves a PlayerData with the given level index and part and note totals under player_data
    /// before anything loads, so the game starts from them. For example, Boot(1) then ContinueGame
    /// leads to Level_2. Host.Frame(0.02f) runs the one frame in which the pending StartScene is
    /// built.
    /// </summary>
    protected static void Boot(int levelNum = 0, int parts = 0, int notes = 0)
    {
        PlayerPrefs.SetString("player_data", JsonUtility.ToJson(new PlayerData { key = "player_data", levelNum = levelNum, collectedParts = parts, collectedNotes = notes }));
        Scenes.Register();
        SceneManager.LoadScene("StartScene");
        Host.Frame(0.02f);
    }

    /// <summary>
    /// Subscribes to sceneLoaded only after Run(0.2f), so the load of Level_1 itself isn't counted.
    /// The level opens with a dialog, and closeDialog false leaves it showing for StartDialog.
    /// </summary>
    protected void StartLevel(bool closeDialog = true)
    {
        Boot();
        GameManager.Instance.NewGame();
        Run(0.2f);
        SceneManager.sceneLoaded += (scene, mode) => loads++;
        original = Player.all.Find(p => p.original);
        copy = Player.all.Find(p => !p.original);
        if (closeDialog)
            UI_Dialog.main.Next();
    }

    /// <summary>
    /// The key is down for a single 0.02 s frame and released before Run(0.5f), so each call is
    /// exactly one press.
    /// </summary>
    protected static void Step(KeyCode key)
    {
        Input.Press(key);
        Host.Frame(0.02f);
        Input.Release(key);
        Run(0.5f);
    }

    /// <summary>
    /// Uses Vector3's == and puts both vectors in the failure message.
    /// </summary>
    protected static void AssertAt(Vector3 expected, Vector3 actual)
    {
        Assert.True(expected == actual, expected + " != " + actual);
    }

    /// <summary>
    /// Grid cells are unit squares on the ground plane, and tests use their centres, such as (0.5,
    /// 1.5).
    /// </summary>
    protected static Vector3 Cell(float x, float z)
    {
        return new Vector3(x, 0, z);
    }

    // A clip played by AudioManager2 stays on its template until the template is reused.
    protected static bool Played(string id)
    {
        // Searches every pooled template of every AudioList for a clip of that name, so true means
        // the clip was played at some point and its template hasn't been reused since.
        foreach (AudioList list in AudioManager2.main.audioSet)
            foreach (AudioTemplate template in list.pool)
                if (template.audioSource.clip != null && template.audioSource.clip.name == id)
                    return true;
        return false;
    }

    // A trigger on a cell, its component set up before Awake.
    protected static T Place<T>(float x, float z, System.Action<T> setup = null) where T : Component
    {
        // The object is inactive before anything is added, so AddComponent skips Awake until
        // SetActive(true) passes the object to Host.HierarchyChanged. The box is half a unit wide
        // and deep and spans y 0 to 1, so it stays inside its cell. The trigger pass pairs it only
        // with a collider whose side has a Rigidbody, unless setup adds one, as FallingTiles does.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.position = Cell(x, z);
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(0.5f, 1, 0.5f);
        T component = go.AddComponent<T>();
        if (setup != null)
            setup(component);
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Seen.last is static and outlives each test, so clearing it here means a non-null value
    /// afterwards shows that an instance was enabled since.
    /// </summary>
    protected static GameObject SeenPrefab()
    {
        var prefab = Prefab("effect");
        prefab.AddComponent<Seen>();
        Seen.last = null;
        return prefab;
    }
}

/// <summary>
/// Lets a test find where a spawned effect landed, as MergingACopy checks its position.
/// </summary>
public class Seen : MonoBehaviour
{
    public static Seen last;

    private void OnEnable()
    {
        last = this;
    }
}

public class GameTests : Level
{
    [Fact]
    public void NewGame()
    {
        Boot(1, 4, 2);
        GameManager.Instance.NewGame();
        Run(0.2f);
        Assert.Equal("Level_1", Scene);
        Assert.True(GameManager.Instance != null);
        Assert.Equal(0, PlayerData.Instance.levelNum + PlayerData.Instance.collectedParts);
        Assert.Contains("\"levelNum\":0", PlayerPrefs.GetString("player_data"));
    }

    [Fact]
    public void Continue()
    {
        Boot(1);
        GameManager.Instance.ContinueGame();
        Run(0.2f);
        Assert.Equal("Level_2", Scene);
    }

    [Fact]
    public void ContinuePastTheLastLevelNeedsBothTotalsForTheTrueConflict()
    {
        Boot(2, 10, 9);
        GameManager.Instance.ContinueGame();
        Run(0.2f);
        Assert.Equal("conflict_false", Scene);
        PlayerData.Instance.collectedNotes = 10;
        GameManager.Instance.ContinueGame();
        Run(0.2f);
        Assert.Equal("conflict_true", Scene);
    }

    [Fact]
    public void FinishALevel()
    {
        StartLevel();
        Step(KeyCode.D);
        Step(KeyCode.D);
        Step(KeyCode.D);
        Step(KeyCode.S);
        Step(KeyCode.D);
        Run(0.5f);
        Assert.Equal("Level_2", Scene);
        Assert.Contains("\"levelNum\":1,\"collectedParts\":1,\"collectedNotes\":1", PlayerPrefs.GetString("player_data"));
        // A double trigger at a door finishes the level once and loads once.
        LevelManager.main.finish = true;
        GameManager.Instance.FinishLevel();
        GameManager.Instance.FinishLevel();
        Run(0.5f);
        // loads would be 2 even if both calls asked for a load, since only one scene can be
        // pending per frame. levelNum 2 rather than 3 is what shows the level finished once.
        Assert.Equal(("conflict_false", 2, 2), (Scene, PlayerData.Instance.levelNum, loads));
    }

    [Theory]
    [InlineData(10, 10, "conflict_true", "final_true")]
    [InlineData(10, 3, "conflict_false", "final_false")]
    public void AfterTheLevelsComeConflictRoom3AndAFinal(int parts, int notes, string conflict, string final)
    {
        Boot(2, parts, notes);
        GameManager.Instance.ContinueGame();
        Run(0.2f);
        Assert.Equal(conflict, Scene);
        // As a door does, the level is marked finishing first.
        LevelManager.main.finish = true;
        GameManager.Instance.FinishLevel();
        Run(0.2f);
        Assert.Equal("room_3", Scene);
        LevelManager.main.finish = true;
        GameManager.Instance.FinishLevel();
        Run(0.2f);
        Assert.Equal(final, Scene);
        Assert.Equal(2, PlayerData.Instance.levelNum);
    }

    [Fact]
    public void LevelCounters()
    {
        Boot(1, 2, 3);
        GameManager.Instance.ContinueGame();
        Run(0.2f);
        LevelManager.main.FragmentsOfMindTemp++;
        Assert.Equal("Осколки: 3", LevelManager.main.partsCounterTMP.text);
        Assert.Equal("Записки: 3", LevelManager.main.notesCounterTMP.text);
    }

    [Fact]
    public void RestartBackToMenu()
    {
        StartLevel();
        LevelManager first = LevelManager.main;
        first.Restart();
        first.Restart();
        Run(0.1f);
        Assert.Equal(1, loads);
        Assert.True(first == null);
        LevelManager.main.finish = true;
        LevelManager.main.Restart();
        LevelManager.main.finish = false;
        LevelManager.main.ToStartMenu();
        LevelManager.main.Restart();
        Run(0.1f);
        Assert.Equal(2, loads);
        Assert.Equal("StartScene", Scene);
    }

    [Fact]
    public void StartDialog()
    {
        StartLevel(false);
        Assert.True(UI_Dialog.main.Showed);
        Assert.Equal("Girl", UI_Dialog.main.nameTMP.text);
        Assert.Equal("girl_icon", UI_Dialog.main.iconImage.sprite.name);
        Assert.StartsWith("Where am I?", UI_Dialog.main.messageTMP.text);
        Step(KeyCode.W);
        AssertAt(Cell(0.5f, 1.5f), original.transform.position);
        UI_Dialog.main.Next();
        Assert.False(UI_Dialog.main.Showed);
        Step(KeyCode.W);
        AssertAt(Cell(0.5f, 2.5f), original.transform.position);
    }

    [Fact]
    public void DialogStepsThroughItsLinesAndAnEmptyOneShowsNothing()
    {
        StartLevel();
        UI_Dialog.main.Show(new[] { new Dialog { characterID = "girl", text = "one" }, new Dialog { characterID = "nobody", text = "two" } });
        UI_Dialog.main.Next();
        Assert.Equal("??? two", UI_Dialog.main.nameTMP.text + " " + UI_Dialog.main.messageTMP.text);
        UI_Dialog.main.Next();
        Assert.False(UI_Dialog.main.Showed);
        UI_Dialog.main.Show(new Dialog[0]);
        Assert.False(UI_Dialog.main.Showed);
    }

    [Fact]
    public void GridMoves()
    {
        StartLevel();
        Step(KeyCode.A);
        AssertAt(Cell(0.5f, 1.5f), original.transform.position);
        AssertAt(Vector3.left, original.transform.forward);
        AssertAt(Cell(3.5f, 1.5f), copy.transform.position);
        Step(KeyCode.UpArrow);
        AssertAt(Cell(0.5f, 2.5f), original.transform.position);
        AssertAt(Cell(3.5f, 0.5f), copy.transform.position);
        copy.TeleportationProcess = true;
        Step(KeyCode.S);
        AssertAt(Cell(0.5f, 2.5f), original.transform.position);
    }

    [Fact]
    public void PositionsSnapToCellCentresAndWallsAreObstaclesForAnyPlayer()
    {
        StartLevel();
        Assert.True(Player.HasObstacle(Vector3.left));
        Assert.False(copy.IsLocked(Vector3.left));
        original.transform.position = new Vector3(0.2f, 0, -2.3f);
        original.NormalizePos();
        AssertAt(new Vector3(0.5f, 0, -2.5f), original.transform.position);
    }

    [Fact]
    public void FallingOff()
    {
        StartLevel();
        original.transform.position = Cell(6.5f, 1.5f);
        Step(KeyCode.D);
        Assert.True(original.IsDeath);
        Assert.False(original.animator.enabled);
        Assert.True(Played("falling"));
        Assert.Equal(0, loads);
        Run(3f);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void ACopysFallDoesNotRestartTheLevel()
    {
        StartLevel();
        copy.transform.position = Cell(7.5f, 1.5f);
        Step(KeyCode.A);
        Run(3.5f);
        Assert.True(copy.IsDeath);
        Assert.False(copy.gameObject.activeSelf);
        Assert.Equal(0, loads);
        copy.Restart();
        Step(KeyCode.W);
        AssertAt(Cell(2.5f, 0.5f), copy.transform.position);
    }

    [Fact]
    public void MergingACopy()
    {
        StartLevel();
        LevelManager.main.collapseVFX = SeenPrefab();
        copy.collectedKeys.Add("gold");
        Step(KeyCode.D);
        Assert.False(copy.gameObject.activeSelf);
        Assert.Equal(new[] { "gold" }, original.collectedKeys);
        Assert.True(original.keys[0].gameObject.activeSelf);
        Assert.Equal("Осколки: 1", LevelManager.main.partsCounterTMP.text);
        AssertAt(Cell(1.5f, 1.5f) + Vector3.up, Seen.last.transform.position);
        Run(0.2f);
        Assert.True(Played("collapse") && Played("magic_stars"));
    }

    [Fact]
    public void Keys()
    {
        StartLevel();
        int signals = 0;
        EventsManager.Instance.Add_SLOT(EventSignal.GetKey, () => signals++);
        original.transform.position = Cell(2.5f, 0.5f);
        Step(KeyCode.D);
        Assert.False(Scenes.key.gameObject.activeSelf);
        Assert.Equal(new[] { "gold" }, original.collectedKeys);
        Assert.True(original.keys[0].gameObject.activeSelf);
        Assert.Equal(1, signals);
        Assert.True(Played("get_key"));
    }

    [Fact]
    public void AKeyForTheOriginalIgnoresCopies()
    {
        StartLevel();
        Scenes.key.forOriginal = true;
        copy.transform.position = Cell(4.5f, 0.5f);
        Step(KeyCode.D);
        AssertAt(Cell(3.5f, 0.5f), copy.transform.position);
        Assert.True(Scenes.key.gameObject.activeSelf);
        Assert.Empty(copy.collectedKeys);
    }

    [Fact]
    public void Doors()
    {
        StartLevel();
        Scenes.key.gameObject.SetActive(false);
        original.collectedKeys.Add("gold");
        original.transform.position = Cell(3.5f, 0.5f);
        Step(KeyCode.D);
        Assert.Empty(Scenes.door.locks);
        Assert.Empty(original.collectedKeys);
        Assert.True(Played("key") && Played("door_open"));
        Assert.True(Scenes.door.animator.GetBool("open"));
        Assert.False(Scenes.door.doorCollider.activeSelf);
        Assert.Equal("Level_1", Scene);
        Run(0.5f);
        Assert.Equal("Level_2", Scene);
    }

    [Fact]
    public void ADoorDoesNotOpenForAPlayerFacingAway()
    {
        StartLevel();
        Scenes.door.locks.Clear();
        copy.transform.position = Cell(0.5f, 0.5f);
        original.transform.position = Cell(4.5f, 1.5f);
        Step(KeyCode.S);
        AssertAt(Cell(4.5f, 0.5f), original.transform.position);
        Assert.False(LevelManager.main.finish);
        Step(KeyCode.D);
        Assert.True(LevelManager.main.finish);
    }

    [Fact]
    public void Mirrors()
    {
        StartLevel();
        Place<Mirror>(0.5f, 2.5f, m => m.transform.rotation = Quaternion.Euler(0, 180, 0));
        Mirror exit = Place<Mirror>(4.5f, 2.5f, m => m.transform.rotation = Quaternion.Euler(0, 90, 0));
        exit.teleportPoint = new GameObject("point").transform;
        exit.teleportPoint.position = new Vector3(4.3f, 0, 1.4f);
        Step(KeyCode.W);
        Assert.True(original.TeleportationProcess);
        Assert.True(Played("mirror"));
        Step(KeyCode.D);
        Assert.False(original.TeleportationProcess);
        AssertAt(Cell(4.5f, 1.5f), original.transform.position);
        AssertAt(Vector3.right, original.transform.forward);
        AssertAt(Vector3.one, original.transform.localScale);
        AssertAt(Cell(2.5f, 0.5f), copy.transform.position);
    }

    [Fact]
    public void AMirrorWithoutAnotherMirrorDoesNothing()
    {
        StartLevel();
        Place<Mirror>(0.5f, 2.5f, m => m.transform.rotation = Quaternion.Euler(0, 180, 0));
        Step(KeyCode.W);
        Assert.False(original.TeleportationProcess);
        AssertAt(Cell(0.5f, 2.5f), original.transform.position);
    }

    [Fact]
    public void Spikes()
    {
        StartLevel();
        Peaks Spikes(float x, float z)
        {
            return Place<Peaks>(x, z, p =>
            {
                p.peaksCollider = p.GetComponent<BoxCollider>();
                p.animator = p.gameObject.AddComponent<Animator>();
            });
        }
        Peaks underCopy = Spikes(2.5f, 0.5f);
        Peaks underOriginal = Spikes(1.5f, 2.5f);
        underCopy.Activation();
        Assert.True(underCopy.animator.GetBool("activate"));
        underCopy.Deactivation();
        Assert.False(underCopy.animator.GetBool("activate"));
        underCopy.SetActivePeaksCollider(true);
        Assert.True(underCopy.peaksCollider.enabled && Played("peaks"));
        LevelManager.main.bloodVFX = SeenPrefab();
        Step(KeyCode.W);
        Run(3.5f);
        Assert.True(copy.IsDeath && copy.gameObject.activeSelf);
        Assert.NotNull(Seen.last);
        Assert.True(Played("pain"));
        Assert.Equal(0, loads);
        Step(KeyCode.D);
        Assert.False(original.IsDeath);
        underOriginal.SetActivePeaksCollider(true);
        Host.Frame(0.02f);
        Assert.True(original.IsDeath);
        Run(3.1f);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void FallingTiles()
    {
        StartLevel();
        FallingCell cell = Place<FallingCell>(0.5f, 1.5f, c => c.rb = c.gameObject.AddComponent<Rigidbody>());
        cell.rb.isKinematic = true;
        Step(KeyCode.W);
        Assert.False(cell.rb.isKinematic);
        Assert.True(Played("falling_cell"));
        Assert.True(cell.gameObject.activeSelf);
        Run(2f);
        Assert.False(cell.gameObject.activeSelf);
    }

    [Fact]
    public void Crown()
    {
        StartLevel();
        Crown crown = Place<Crown>(0.5f, 2.5f);
        Step(KeyCode.W);
        Assert.True(original.HasCrown && original.crownGO.activeSelf);
        Assert.False(crown.gameObject.activeSelf);
    }

    [Fact]
    public void Cage()
    {
        StartLevel();
        Cage cage = Place<Cage>(4.5f, 2.5f, c => c.animator = c.gameObject.AddComponent<Animator>());
        cage.Activation();
        Assert.True(cage.animator.GetBool("activate") && Played("chain"));
        cage.Deactivation();
        Assert.False(cage.animator.GetBool("activate"));
        cage.FinishFall();
        Assert.True(Played("cage"));
    }

    [Fact]
    public void Books()
    {
        StartLevel();
        var picture = new Sprite();
        Book book = Place<Book>(0.5f, 2.5f, b =>
        {
            b.message = "a book";
            b.picture = picture;
            b.closedBookGO = new GameObject("closed");
            b.openBookGO = new GameObject("open");
        });
        Step(KeyCode.W);
        Assert.True(UI_BookView.main.Showed && book.openBookGO.activeSelf && !book.closedBookGO.activeSelf);
        Assert.Equal("a book", UI_BookView.main.messageTMP.text);
        Assert.Same(picture, UI_BookView.main.pictureImage.sprite);
        Assert.True(Played("book"));
        UI_BookView.main.Hide();
        Host.Frame(0.02f);
        Assert.False(UI_BookView.main.Showed);
        Input.Press(KeyCode.Space);
        Host.Frame(0.02f);
        Assert.True(UI_BookView.main.Showed);
    }

    [Fact]
    public void NotesAndPhotos()
    {
        StartLevel();
        var photo = new Sprite();
        Place<Note>(4.5f, 1.5f, n =>
        {
            n.isPhoto = true;
            n.photo = photo;
            n.closedModelGO = new GameObject("closed");
            n.openModelGO = new GameObject("open");
        });
        original.transform.position = Cell(3.5f, 2.5f);
        Step(KeyCode.S);
        Assert.True(UI_NoteView.main.Showed && Scenes.note.openModelGO.activeSelf);
        Assert.Equal(Scenes.note.message, UI_NoteView.main.messageTMP.text);
        Assert.Equal("Записки: 1", LevelManager.main.notesCounterTMP.text);
        Assert.True(Played("envelope"));
        UI_NoteView.main.Hide();
        Input.Press(KeyCode.Space);
        Host.Frame(0.02f);
        Input.Release(KeyCode.Space);
        Assert.True(UI_NoteView.main.Showed);
        Assert.Equal(1, LevelManager.main.NotesTemp);
        Step(KeyCode.D);
        Assert.Same(photo, UI_NoteView.main.photoImage.sprite);
        Assert.True(UI_NoteView.main.photoImage.gameObject.activeSelf && !UI_NoteView.main.messageTMP.gameObject.activeSelf);
        Assert.Equal(2, LevelManager.main.NotesTemp);
    }

    [Fact]
    public void Hints()
    {
        StartLevel();
        var widget = Make<UI_HelpWidget>("widget");
        widget.panel = new GameObject("panel");
        widget.messageTMP = widget.panel.AddComponent<TextMeshProUGUI>();
        original.gameObject.AddComponent<ResearchDetector>().widget = widget;
        Place<ResearchTarget>(0.5f, 2.5f, t => t.message = "a hint");
        Step(KeyCode.W);
        Assert.True(widget.panel.activeSelf);
        Assert.Equal("a hint", widget.messageTMP.text);
        Step(KeyCode.S);
        Assert.False(widget.panel.activeSelf);
    }
}
