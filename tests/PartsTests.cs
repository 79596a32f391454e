/*
 * Exercises the game's smaller parts one behaviour at a time through the World base class, whose
 * Make, Prefab, Run and Host.Frame helpers create objects and advance the host between assertions.
 * Save data, character lookup, the signal hub, the effect pooler, hair springs, the ragdoll, scale
 * animations, animation event routing, task steps, save-list helpers and the selection checker
 * each get a test. Many tests also pin down edge cases such as duplicates, null entries,
 * unreadable input or objects destroyed mid-use. Expected numbers come straight from values each
 * test sets, so changing a default in the game code means changing the matching literal here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Xunit;

public class PartsTests : World
{
    /// <summary>
    /// Shared counter for slot and step callbacks; xUnit builds a fresh class instance for every
    /// test, so it starts at 0 in each.
    /// </summary>
    private int calls;

    [Fact]
    public void SaveData()
    {
        // LoadData is expected to register the loaded object as PlayerData.Instance and, as HasKey
        // then checks, store the key on first load even before an explicit save.
        var data = new PlayerData().LoadData("save", null);
        Assert.Same(data, PlayerData.Instance);
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.True(PlayerPrefs.HasKey("save"));
        data.levelNum = 3;
        data.Music = 0.8f;
        data.SaveData();
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        var loaded = new PlayerData().LoadData("save", null);
        // Sound was never set, so 0.5 is the value a fresh save is expected to carry by default.
        Assert.Equal((3, 0.8f, 0.5f, "save"), (loaded.levelNum, loaded.Music, loaded.Sound, loaded.key));
        Assert.Same(loaded, PlayerData.Instance);
        // Reset under a new key is expected to delete the old entry yet keep levelNum 3, which a
        // later load of save2 reads back.
        loaded.Reset("save2", null);
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.False(PlayerPrefs.HasKey("save"));
        Assert.Equal(3, new PlayerData().LoadData("save2", null).levelNum);
    }

    [Fact]
    public void UnreadableSaveGivesDefaults()
    {
        // Invalid JSON must not throw: the load falls back to the object it was called on and
        // rewrites the entry as valid JSON that carries the key.
        PlayerPrefs.SetString("save", "{broken");
        var data = new PlayerData();
        Assert.Same(data, data.LoadData("save", null));
        Assert.Same(data, PlayerData.Instance);
        Assert.Equal("save", JsonUtility.FromJson<PlayerData>(PlayerPrefs.GetString("save")).key);
    }

    [Fact]
    public void CharacterLookup()
    {
        var characters = ScriptableObject.CreateInstance<Characters>();
        Sprite anna = new Sprite(), other = new Sprite(), none = new Sprite();
        characters.defaultIcon = none;
        characters.defaultName = "???";
        // With no list set, every lookup falls back to defaultIcon and defaultName.
        Assert.Equal((none, "???"), (characters.GetIcon("anna"), characters.GetName("anna")));
        // Two entries share an id; the first match wins, so the second icon and name are never
        // returned.
        characters.list = new[]
        {
            new CharacterData { id = "anna", icon = anna, uiName = "Анна" },
            new CharacterData { id = "anna", icon = other, uiName = "Другая" }
        };
        Assert.Equal((anna, "Анна"), (characters.GetIcon("anna"), characters.GetName("anna")));
        // Ids compare case-sensitively, so Anna misses and gets the defaults.
        Assert.Equal((none, "???"), (characters.GetIcon("Anna"), characters.GetName("Anna")));
    }

    [Fact]
    public void Signals()
    {
        var go = new GameObject("events");
        var events = go.AddComponent<EventsManager>();
        UnityAction slot = () => calls++;
        // Adding the same delegate twice is expected to register it once, so one send raises calls
        // to 1.
        events.Add_SLOT(EventSignal.GetKey, slot);
        events.Add_SLOT(EventSignal.GetKey, slot);
        // EventsManager.Instance is expected to point at the component just added.
        EventsManager.Instance.Send_SIGNAL(EventSignal.GetKey);
        Assert.Equal(1, calls);
        // One removal clears the slot entirely, so a second send leaves calls at 1.
        events.Remove_SLOT(EventSignal.GetKey, slot);
        events.Send_SIGNAL(EventSignal.GetKey);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void SlotsAddedWhileSendingAndNullSlots()
    {
        var events = Make<EventsManager>("events");
        // Sending a signal that has no slots must do nothing.
        events.Send_SIGNAL(EventSignal.GetKey);
        UnityAction late = () => calls += 10;
        // A null slot is stored without breaking the send that follows.
        events.Add_SLOT(EventSignal.GetKey, null);
        // This slot adds late while the signal is being sent; the expected total of 11 (1 from
        // this slot plus 10 from late) shows that slots added mid-send run in the same send.
        events.Add_SLOT(EventSignal.GetKey, () => { calls++; events.Add_SLOT(EventSignal.GetKey, late); });
        events.Send_SIGNAL(EventSignal.GetKey);
        Assert.Equal(11, calls);
    }

    [Fact]
    public void SecondEventsManagerDestroysOnlyItself()
    {
        var first = Make<EventsManager>("first");
        var second = Make<EventsManager>("second");
        // After one frame the test expects the second component to compare equal to null while its
        // GameObject, the first manager and Instance all stay as they were.
        Host.Frame(0.02f);
        Assert.True(second == null);
        Assert.True(second.gameObject != null && first != null);
        Assert.Same(first, EventsManager.Instance);
    }

    [Fact]
    public void EffectsPool()
    {
        var pooler = Make<Pooler>("pooler");
        GameObject prefab = Prefab("spark");
        Transform parent = new GameObject("parent").transform;
        parent.position = new Vector3(5, 0, 0);
        Quaternion turn = Quaternion.Euler(0, 90, 0);
        // Five overloads: position and parent, position and rotation, parent only, position only,
        // and local placement under a parent; all must yield distinct active objects.
        GameObject a = pooler.CreateEffect(prefab, Vector3.one, parent, 0.5f);
        GameObject b = pooler.CreateEffect(prefab, Vector3.up, turn, 0.5f);
        GameObject c = pooler.CreateEffect(prefab, 0.5f, parent);
        GameObject d = pooler.CreateEffect(prefab, Vector3.right, 0.5f);
        GameObject e = pooler.CreateEffectLocal(prefab, parent, 0.5f);
        var all = new[] { a, b, c, d, e };
        Assert.Equal(5, new HashSet<GameObject>(all).Count);
        Assert.All(all, x => Assert.True(x.activeInHierarchy));
        Assert.True(a.transform.position == Vector3.one && b.transform.position == Vector3.up && d.transform.position == Vector3.right);
        // e sits at its parent's origin, so its world position equals parent.position (5,0,0); d,
        // placed by position only, gets no parent.
        Assert.True(b.transform.rotation == turn && e.transform.position == parent.position);
        Assert.True(a.transform.parent == parent && c.transform.parent == parent && e.transform.parent == parent && d.transform.parent == null);
        // At 0.2 the first effect, given 0.5 like the rest, is still active; after 0.8 more every
        // effect is deactivated and moved under a container whose name starts with Pool_spark_.
        Run(0.2f);
        Assert.True(a.activeSelf);
        Run(0.8f);
        Assert.All(all, x => Assert.False(x.activeSelf));
        Assert.All(all, x => Assert.StartsWith("Pool_spark_", x.transform.parent.name));
        // A new request takes one of the five freed objects instead of making a sixth.
        GameObject again = pooler.CreateEffect(prefab, Vector3.zero, 0.5f);
        Assert.Contains(again, all);
        Assert.True(again.activeSelf);
    }

    [Fact]
    public void PoolPregeneratesOverflowsAndDropsDestroyed()
    {
        var pooler = Make<Pooler>("pooler");
        // Capping each pool at 2 forces the third request to overflow into a second pool.
        pooler.DefaultMaxSize = 2;
        GameObject prefab = Prefab("spark");
        // InitializePool is private, so it is called by reflection; after it and one GetObject the
        // pool holds two objects with one still free.
        var initialize = typeof(Pooler).GetMethod("InitializePool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        initialize.Invoke(pooler, new object[] { prefab });
        Pooler.Pool pool = pooler.GetObject(prefab).MyPool;
        Assert.Equal((2, 1), (pool.objects.Count, pool.FreedObject.Count));
        // Initializing again for the same prefab must neither add objects nor replace the pool.
        initialize.Invoke(pooler, new object[] { prefab });
        Assert.Equal((2, 1), (pool.objects.Count, pool.FreedObject.Count));
        Assert.Same(pool, pooler.GetObject(prefab).MyPool);
        // Both slots of the first pool are now taken, so the third object comes from a new pool
        // and sits active under that pool's container.
        PoolingObject third = pooler.GetObject(prefab);
        Assert.NotSame(pool, third.MyPool);
        Assert.True(third.transform.parent == third.MyPool.poolContainer.transform && third.gameObject.activeSelf);
        // Destroying the container destroys its objects; the next request must use a pool other
        // than the destroyed one and hand out a live object.
        Object.Destroy(third.MyPool.poolContainer);
        Host.Frame(0.02f);
        PoolingObject fourth = pooler.GetObject(prefab);
        Assert.True(fourth.MyPool != third.MyPool && fourth.gameObject.activeInHierarchy);
        // A null prefab yields null rather than an exception.
        Assert.Null(pooler.CreateEffect(null, 1f));
    }

    [Fact]
    public void Hair()
    {
        var hair = Make<HairPhysic>("head");
        hair.elasticity2 = 0.5f;
        hair.antidrag = 5;
        var curl = Make<Curl>("curl");
        curl.transform.SetParent(hair.transform);
        Transform bone = new GameObject("bone").transform, tip = new GameObject("tip").transform;
        bone.SetParent(curl.transform);
        tip.SetParent(bone);
        // Bone and tip each sit one unit above their parent, forming a straight upright chain.
        tip.localPosition = bone.localPosition = Vector3.up;
        curl.chain = new List<Transform> { bone, tip };
        hair.curles.Add(curl);
        // The chain first settles, so the bone points up to within 0.1 degrees.
        Run(3);
        Assert.True(Vector3.Angle(bone.up, Vector3.up) < 0.1f);
        // Moving the head 0.1 right per frame for ten frames drags the chain, so both segments
        // must lean by more than one degree.
        for (int i = 0; i < 10; i++)
        {
            hair.transform.position += Vector3.right * 0.1f;
            Host.Frame(0.02f);
        }
        Assert.True(Vector3.Angle(bone.up, Vector3.up) > 1 && Vector3.Angle(tip.up, Vector3.up) > 1);
        // Once the head stops, both segments return to upright.
        Run(3);
        Assert.True(Vector3.Angle(bone.up, Vector3.up) < 0.1f && Vector3.Angle(tip.up, Vector3.up) < 0.1f);
    }

    [Fact]
    public void Ragdoll()
    {
        var ragdoll = Make<RagdollController>("body");
        ragdoll.drag = 0.5f;
        ragdoll.ragdollLayer = 9;
        ragdoll.animator = ragdoll.gameObject.AddComponent<Animator>();
        var main = ragdoll.gameObject.AddComponent<Rigidbody>();
        var mainBox = ragdoll.gameObject.AddComponent<BoxCollider>();
        var head = Make<Rigidbody>("head");
        var headBox = head.gameObject.AddComponent<BoxCollider>();
        head.transform.SetParent(ragdoll.transform);
        var arm = Make<Rigidbody>("arm");
        var armBox = arm.gameObject.AddComponent<BoxCollider>();
        arm.transform.SetParent(head.transform);
        // AutoSetup takes the rigidbody and collider on the animator's object as the main body and
        // the rigidbodies below it as bones in hierarchy order; bones get layer 9 and drag 0.5
        // while the main body keeps 0.
        ragdoll.AutoSetup();
        Assert.True(ragdoll.mainRB == main && ragdoll.mainCollider == mainBox);
        Assert.Equal(new[] { head, arm }, ragdoll.bonesRB);
        Assert.Equal(new Collider[] { headBox, armBox }, ragdoll.bonesColliders);
        Assert.Equal((9, 9, 0.5f, 0f), (head.gameObject.layer, arm.gameObject.layer, arm.linearDamping, main.linearDamping));
        ragdoll.headRB = head;
        // Turning the root 90 degrees about y makes it face +x, which the force check below relies
        // on.
        ragdoll.transform.rotation = Quaternion.Euler(0, 90, 0);
        // Deactivated state: animator and main collider on, bones kinematic with their colliders
        // off.
        ragdoll.DeactivateRagdoll();
        Assert.True(ragdoll.animator.enabled && mainBox.enabled && head.isKinematic && arm.isKinematic);
        Assert.False(headBox.enabled || armBox.enabled);
        // Activation reverses each of those, and with sleepMain at its default the main body turns
        // kinematic; the true argument adds the push on the head checked below.
        ragdoll.ActivateRagdoll(true);
        Assert.False(ragdoll.animator.enabled || mainBox.enabled || head.isKinematic || arm.isKinematic);
        Assert.True(main.isKinematic && headBox.enabled && armBox.enabled);
        // Facing +x: forward and down, then sideways along the head's right, which is -z.
        Assert.True(head.addedForce == (new Vector3(1, -1, 0).normalized + Vector3.back) * 50, head.addedForce.ToString());
        // Deactivating again restores the first state.
        ragdoll.DeactivateRagdoll();
        Assert.True(ragdoll.animator.enabled && mainBox.enabled && head.isKinematic && !armBox.enabled);
        // With the animator on a child, every body found is a bone.
        ragdoll.animator = head.gameObject.AddComponent<Animator>();
        ragdoll.AutoSetup();
        Assert.Equal(new[] { head, arm }, ragdoll.bonesRB);
    }

    [Fact]
    public void RagdollWithoutSleepMainOrForce()
    {
        var ragdoll = Make<RagdollController>("body");
        // With sleepMain off, activation keeps the main collider enabled and the main body
        // dynamic.
        ragdoll.sleepMain = false;
        ragdoll.animator = ragdoll.gameObject.AddComponent<Animator>();
        ragdoll.mainRB = ragdoll.gameObject.AddComponent<Rigidbody>();
        ragdoll.mainCollider = ragdoll.gameObject.AddComponent<BoxCollider>();
        ragdoll.headRB = Make<Rigidbody>("head");
        ragdoll.bonesRB = new[] { ragdoll.headRB };
        ragdoll.bonesColliders = new Collider[0];
        // Without an argument no push is applied, so the head's force stays zero.
        ragdoll.ActivateRagdoll();
        Assert.True(ragdoll.mainCollider.enabled && !ragdoll.mainRB.isKinematic && !ragdoll.animator.enabled);
        Assert.True(ragdoll.headRB.addedForce == Vector3.zero);
    }

    [Fact]
    public void Scaling()
    {
        var starter = Make<MonoBehaviour>("starter");
        var box = Make<ScaleUpAnimationControl>("box");
        // Snapping to scaled-down and hiding gives the state ScaleUp starts from.
        box.ScaleDownFast();
        box.gameObject.SetActive(false);
        Assert.True(box.ScaleDownReady());
        // ScaleUp reactivates the object at once; the animation takes more than 1 and at most 2,
        // so neither state is ready midway.
        box.ScaleUp(starter);
        Assert.True(box.gameObject.activeSelf);
        Run(1);
        Assert.False(box.ScaleUpReady() || box.ScaleDownReady());
        Run(1);
        Assert.True(box.ScaleUpReady());
        // Scaling down keeps the object active until the animation ends, then hides it.
        box.ScaleDown(starter);
        Run(1);
        Assert.True(box.gameObject.activeSelf);
        Run(1);
        Assert.True(box.ScaleDownReady() && !box.gameObject.activeSelf);
        // The Fast variants jump straight to their end state without any time passing.
        box.ScaleUpFast();
        Assert.True(box.ScaleUpReady());
    }

    [Fact]
    public void ScaleUpStopsShrinkAndZeroStaysActive()
    {
        var starter = Make<MonoBehaviour>("starter");
        var box = Make<ScaleUpAnimationControl>("box");
        // ScaleUp halfway through a shrink must cancel it: after the grow ends the object is fully
        // up and still active.
        box.ScaleDown(starter);
        Run(0.5f);
        box.ScaleUp(starter);
        Run(2);
        Assert.True(box.ScaleUpReady() && box.gameObject.activeSelf);
        // A shrink started from an already zero scale is expected to leave the object active.
        box.ScaleDownFast();
        box.ScaleDown(starter);
        Run(1);
        Assert.True(box.gameObject.activeSelf);
    }

    [Fact]
    public void AnimationEvents()
    {
        var listener = Make<AnimationEventsListener>("model");
        var order = new List<string>();
        // Entries sit at indexes 0 to 3; each listener records its key plus its index, looked up
        // when it runs.
        foreach (string key in new[] { "step", "jump", "step", "step" })
        {
            var entry = new String_Event { key = key, actions = new UnityEvent() };
            entry.actions.AddListener(() => order.Add(key + listener.events.IndexOf(entry)));
            listener.events.Add(entry);
        }
        // The last step entry has no UnityEvent, which dispatch must skip.
        listener.events[3].actions = null;
        // Every entry with a matching key runs in list order, giving step0 then step2; an unknown
        // key runs nothing.
        listener.OnAnimationEvent("step");
        Assert.Equal(new[] { "step0", "step2" }, order);
        listener.OnAnimationEvent("land");
        Assert.Equal(2, order.Count);
    }

    [Fact]
    public void TaskSteps()
    {
        var steps = new List<TaskStep> { new TaskStep { action = new UnityEvent() }, new TaskStep { action = new UnityEvent() } };
        steps[0].action.AddListener(() => calls += 1);
        steps[1].action.AddListener(() => calls += 10);
        int finished = 0;
        // Each Process call runs the first incomplete step, marks it complete and returns its
        // index; the call that completes the last step does not run the finish callback.
        Assert.Equal(0, steps.Process(() => finished++));
        Assert.Equal((1, false), (calls, steps.AllReady()));
        Assert.Equal(1, steps.Process(() => finished++));
        Assert.Equal((11, true, 0), (calls, steps.AllReady(), finished));
        // Only once no step is left does Process return the count, 2, and run the finish callback.
        Assert.Equal(2, steps.Process(() => finished++));
        Assert.Equal((11, 1), (calls, finished));
        // ResetAll clears the complete flags; ApplyAll sets them all without running any action,
        // so calls stays 11.
        steps.ResetAll();
        Assert.False(steps[0].complete || steps[1].complete);
        steps.ApplyAll();
        Assert.True(steps.AllReady());
        Assert.Equal(11, calls);
    }

    [Fact]
    public void TaskStepsSkipCompleteAndEmptyFinishes()
    {
        var empty = new List<TaskStep>();
        // An empty list counts as finished: Process returns 0 and runs the callback at once.
        Assert.Equal(0, empty.Process(() => calls++));
        Assert.True(calls == 1 && empty.AllReady());
        // Steps without an action and a null finish callback are allowed; the completed middle
        // step is skipped, so successive calls return 0, 2 and then the count 3.
        var steps = new List<TaskStep> { new TaskStep(), new TaskStep { complete = true }, new TaskStep() };
        Assert.Equal(0, steps.Process(null));
        // One call completes only one step.
        Assert.False(steps[2].complete);
        Assert.Equal(2, steps.Process(null));
        Assert.Equal(3, steps.Process(null));
    }

    [Fact]
    public void SaveLists()
    {
        var list = new List<String_Int>();
        // Adding an existing id adds to its value, so gold ends at 5 + 2 = 7 and the list keeps
        // two entries.
        list.AddDataUnique("gold", 5);
        list.AddDataUnique("gems", 0);
        list.AddDataUnique("gold", 2);
        Assert.Equal(2, list.Count);
        // Ids are case-sensitive; GetInt gives 0 for a missing id while GetData gives null.
        Assert.True(list.HasID("gems") && !list.HasID("Gold"));
        Assert.Equal((7, 0, 0), (list.GetInt("gold"), list.GetInt("gems"), list.GetInt("coal")));
        Assert.Same(list[1], list.GetData("gems"));
        Assert.Null(list.GetData("coal"));
        var cars = new List<Vehicle_SaveData> { new Vehicle_SaveData("car") { materialID = "red" }, new Vehicle_SaveData("car"), new Vehicle_SaveData("bus") };
        // Purchased counts entries with the id: two cars, one bus, no van.
        Assert.Equal((2, 1, 0), (cars.Purchased("car"), cars.Purchased("bus"), cars.Purchased("van")));
        // IsEqual is expected to match on id and material only, ignoring position and broken
        // parts, while a different material or id fails.
        var moved = new Vehicle_SaveData("car") { materialID = "red", lastPosition = Vector3.one };
        moved.brokenPartsIndexes.Add(2);
        Assert.True(moved.IsEqual(cars[0]));
        Assert.False(cars[0].IsEqual(cars[1]) || cars[0].IsEqual(new Vehicle_SaveData("bus") { materialID = "red" }));
    }

    [Fact]
    public void SelectionLog()
    {
        var events = Make<EventSystem>("events");
        // The checker reports the name of the EventSystem's current selection.
        events.currentSelectedGameObject = new GameObject("PlayButton");
        Make<CheckCurrentSelectedGO>("checker");
        var log = new System.IO.StringWriter();
        System.IO.TextWriter error = System.Console.Error;
        // The process-wide error stream is swapped for a buffer and restored in finally even if a
        // step throws.
        System.Console.SetError(log);
        try
        {
            Host.Frame(0.02f);
            Input.Press(KeyCode.Space);
            Run(0.1f);
        }
        finally
        {
            System.Console.SetError(error);
        }
        // Pressing Space is expected to write exactly one error line naming the selected object.
        Assert.Equal("Error: test : PlayButton" + System.Environment.NewLine, log.ToString());
    }
}
