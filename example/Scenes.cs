/*
 * Builds the game's scenes in code for the host. Register hands Host.AddScene one builder per
 * scene name: the start builder for "StartScene", and the same room builder for all seven level
 * names, so each of those levels loads an identical room. BuildRoom lays floor and wall cells with
 * Box and adds two players from MakePlayer. It then adds the pickups, the door and the managers,
 * and fills each UI view's panel with children made by Child. Templates and effects go under an
 * inactive "prefabs" object. Each room build overwrites key, door and note, so they hold the most
 * recent room.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes, built in code as scene files would hold them. "StartScene" holds the GameManager;
/// every other scene is one small room with its players, a key, a locked door, a note and the
/// managers each level holds. Missing art is a blank placeholder.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Box puts each floor and wall on one of these layers; MakePlayer turns them into masks.
    /// </summary>
    public const int WalkableLayer = 8;
    public const int WallsLayer = 9;

    /// <summary>
    /// The parts of the room built last, for the tests to reach.
    /// </summary>
    public static Key key;
    public static Door door;
    public static Note note;

    public static void Register()
    {
        Host.AddScene("StartScene", BuildStart);
        // Level_1 and Level_2 are the names put in GameManager.levels. The other five reach
        // GameManager through its named fields in BuildStart, and all seven share one room layout.
        foreach (string level in new[] { "Level_1", "Level_2", "conflict_false", "conflict_true", "room_3", "final_false", "final_true" })
        {
            // AddScene stores by name, so calling Register again replaces each builder rather than
            // adding a second one.
            Host.AddScene(level, BuildRoom);
        }
    }

    private static void BuildStart()
    {
        var game = new GameObject("GameManager").AddComponent<GameManager>();
        game.levels = new List<string> { "Level_1", "Level_2" };
        game.conflict_false = "conflict_false";
        game.conflict_true = "conflict_true";
        game.room_3 = "room_3";
        game.final_false = "final_false";
        game.final_true = "final_true";
    }

    /// <summary>
    /// Cells are one unit, x from 0 to 5 and z from 0 to 3, with walls around. The original
    /// starts at (0.5, 1.5) and its copy at (2.5, 1.5), so one step right merges them; the note
    /// lies at (3.5, 1.5), the key below it at (3.5, 0.5), and the door is in the east wall of
    /// that first row.
    /// </summary>
    private static void BuildRoom()
    {
        // Inactive, so the effects and audio templates placed under it are inactive in the
        // hierarchy. They are handed to LevelManager and AudioManager2 without being active in the
        // room.
        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);

        // Runs one cell past each side. x from -1 to 5 and z from -1 to 3 gives 7 by 5 cells, each
        // with a floor, and every cell outside the inside block (x 0 to 4, z 0 to 2) also gets a
        // wall.
        for (int x = -1; x <= 5; x++)
        {
            for (int z = -1; z <= 3; z++)
            {
                bool inside = x >= 0 && x < 5 && z >= 0 && z < 3;
                // Floors sit at y -0.5 with unit size, so their tops are at y 0 where players
                // stand; they also lie under the walls.
                Box("floor", new Vector3(x + 0.5f, -0.5f, z + 0.5f), Vector3.one, WalkableLayer, false);
                // Cell (5, 0), centred at (5.5, 0.5), is left open for the door, whose solid
                // collider fills it instead.
                if (!inside && !(x == 5 && z == 0))
                {
                    Box("wall", new Vector3(x + 0.5f, 0.5f, z + 0.5f), Vector3.one, WallsLayer, false);
                }
            }
        }

        MakePlayer("original", new Vector3(0.5f, 0, 1.5f), true);
        MakePlayer("copy", new Vector3(2.5f, 0, 1.5f), false);

        // Its mark "gold" matches the door's lock and the key model every player starts with.
        key = Box("key", new Vector3(3.5f, 0, 0.5f), new Vector3(0.5f, 1, 0.5f), 0, true).AddComponent<Key>();
        key.mark = "gold";

        // The trigger reaches into the cell in front of the door, where the player stands.
        door = Box("door", new Vector3(5.5f, 0, 0.5f), new Vector3(0.8f, 1, 0.8f), 0, true).AddComponent<Door>();
        door.GetComponent<BoxCollider>().center = new Vector3(-1, 0.5f, 0);
        door.transform.rotation = Quaternion.Euler(0, -90, 0);
        door.animator = door.gameObject.AddComponent<Animator>();
        // A solid unit block on the walls layer at (5.5, 0.5, 0.5) fills the wall gap. As the
        // door's child it moves with the door's transform.
        door.doorCollider = Box("door_collider", door.transform.position + Vector3.up * 0.5f, Vector3.one, WallsLayer, false);
        door.doorCollider.transform.SetParent(door.transform);
        door.locks.Add(new DoorLock { gameObject = Child("lock", door.gameObject), mark = "gold" });

        note = Box("note", new Vector3(3.5f, 0, 1.5f), new Vector3(0.5f, 1, 0.5f), 0, true).AddComponent<Note>();
        note.message = "The copy walks the other way. Meet it and it comes back to you.";
        note.closedModelGO = Child("closed", note.gameObject);
        note.openModelGO = Child("open", note.gameObject);

        var level = new GameObject("LevelManager").AddComponent<LevelManager>();
        // Program.Status prints these two texts after each command.
        level.partsCounterTMP = Child("parts", level.gameObject).AddComponent<TextMeshProUGUI>();
        level.notesCounterTMP = Child("notes", level.gameObject).AddComponent<TextMeshProUGUI>();
        // The id "girl" matches the Characters entry set below, which supplies the name Girl and
        // its icon.
        level.startDialog = new[] { new Dialog { characterID = "girl", text = "Where am I? Someone in the mirror copies every step I take." } };
        level.collapseVFX = Child("collapse_vfx", prefabs);
        level.bloodVFX = Child("blood_vfx", prefabs);

        var dialog = new GameObject("UI_Dialog").AddComponent<UI_Dialog>();
        dialog.characters = ScriptableObject.CreateInstance<Characters>();
        dialog.characters.list = new[] { new CharacterData { id = "girl", uiName = "Girl", icon = new Sprite { name = "girl_icon" } } };
        dialog.characters.defaultName = "???";
        dialog.panel = Child("panel", dialog.gameObject);
        dialog.messageTMP = Child("message", dialog.panel).AddComponent<TextMeshProUGUI>();
        dialog.nameTMP = Child("name", dialog.panel).AddComponent<TextMeshProUGUI>();
        dialog.iconImage = Child("icon", dialog.panel).AddComponent<Image>();
        // With the panel hidden, Showed is false when the room starts.
        dialog.panel.SetActive(false);

        var noteView = new GameObject("UI_NoteView").AddComponent<UI_NoteView>();
        noteView.panel = Child("panel", noteView.gameObject);
        noteView.messageTMP = Child("message", noteView.panel).AddComponent<TextMeshProUGUI>();
        noteView.photoImage = Child("photo", noteView.panel).AddComponent<Image>();
        noteView.panel.SetActive(false);

        var bookView = new GameObject("UI_BookView").AddComponent<UI_BookView>();
        bookView.panel = Child("panel", bookView.gameObject);
        bookView.messageTMP = Child("message", bookView.panel).AddComponent<TextMeshProUGUI>();
        bookView.pictureImage = Child("picture", bookView.panel).AddComponent<Image>();
        bookView.panel.SetActive(false);

        var audio = new GameObject("AudioManager2").AddComponent<AudioManager2>();
        AudioTemplate template = Child("audio_template", prefabs).AddComponent<AudioTemplate>();
        template.audioSource = template.gameObject.AddComponent<AudioSource>();
        AudioTemplate musicTemplate = Child("music_template", prefabs).AddComponent<AudioTemplate>();
        musicTemplate.audioSource = musicTemplate.gameObject.AddComponent<AudioSource>();
        musicTemplate.fadeTimeSec = 2;
        // The Sound list gets no clips because no ids are passed.
        audio.audioSet.Add(Sounds(AudioType.Sound, template, 0.5f));
        audio.audioSet.Add(Sounds(AudioType.Music, musicTemplate, 30, "music_1", "music_2", "music_3"));
        audio.audioSet.Add(Sounds(AudioType.UI, template, 0.5f, "click", "book", "envelope"));
        audio.audioSet.Add(Sounds(AudioType.World, template, 0.5f, "step-1", "falling", "collapse", "magic_stars", "key", "get_key",
            "door_open", "mirror", "peaks", "peaks_down", "blood", "pain", "falling_cell", "chain", "cage"));

        new GameObject("Pooler").AddComponent<Pooler>();
        new GameObject("EventsManager").AddComponent<EventsManager>();
    }

    private static Player MakePlayer(string name, Vector3 position, bool original)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        var player = go.AddComponent<Player>();
        player.original = original;
        // One bit per layer: 1 << 9 = 512 for walls and 1 << 8 = 256 for walkable.
        player.wallsLayerMask = 1 << WallsLayer;
        player.walkableLayerMask = 1 << WalkableLayer;
        player.animator = go.AddComponent<Animator>();
        var body = go.AddComponent<Rigidbody>();
        // Kinematic, so the body follows the transform rather than physics. In Unity a trigger
        // only reports contact when one side has a Rigidbody, and the key, door and note boxes
        // have none.
        body.isKinematic = true;
        var box = go.AddComponent<BoxCollider>();
        // With centre y 0.5 and height 1, the box spans y 0 to 1 above the player's position, and
        // at 0.6 wide it fits inside one cell.
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(0.6f, 1, 0.6f);
        player.crownGO = Child("crown", go);
        player.crownGO.SetActive(false);
        // Each player starts with one child Key marked "gold" in its keys list.
        var keyModel = Child("key_model", go).AddComponent<Key>();
        keyModel.mark = "gold";
        player.keys.Add(keyModel);

        // The ragdoll has a single bone: the head at height 1.6, kinematic, with its collider off.
        // The player's own body and box serve as its main ones.
        var head = Child("head", go);
        head.transform.localPosition = new Vector3(0, 1.6f, 0);
        player.ragdoll = go.AddComponent<RagdollController>();
        player.ragdoll.animator = player.animator;
        player.ragdoll.mainRB = body;
        player.ragdoll.mainCollider = box;
        player.ragdoll.headRB = head.AddComponent<Rigidbody>();
        player.ragdoll.headRB.isKinematic = true;
        var headBox = head.AddComponent<BoxCollider>();
        headBox.size = new Vector3(0.3f, 0.3f, 0.3f);
        headBox.enabled = false;
        player.ragdoll.bonesRB = new[] { player.ragdoll.headRB };
        player.ragdoll.bonesColliders = new Collider[] { headBox };
        return player;
    }

    private static AudioList Sounds(AudioType type, AudioTemplate template, float seconds, params string[] ids)
    {
        // Each list is named after its AudioType.
        var list = new AudioList { name = type.ToString(), type = type, audioTemplatePrefab = template };
        foreach (string id in ids)
        {
            // Mono at 44100 Hz, so the clip lasts the given seconds: 0.5 gives 22050 samples and
            // 30 gives 1,323,000.
            list.audioList.Add(new AudioData { clip = AudioClip.Create(id, (int)(seconds * 44100), 1, 44100, false) });
        }
        return list;
    }

    private static GameObject Box(string name, Vector3 position, Vector3 size, int layer, bool trigger)
    {
        var go = new GameObject(name);
        go.layer = layer;
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        // Only triggers are lifted, so a trigger's box sits on y 0 at its position, like the
        // player's. A solid box stays centred, so a floor at y -0.5 spans -1 to 0 and a wall at
        // 0.5 spans 0 to 1.
        if (trigger)
        {
            box.center = new Vector3(0, 0.5f, 0);
        }
        return go;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        // Places the child at its parent's origin; callers that need another spot set
        // localPosition afterwards, as MakePlayer does for the head.
        go.transform.localPosition = Vector3.zero;
        return go;
    }
}
