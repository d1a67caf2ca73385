/*
 * Builds scenario graphs of action nodes through the Controller and checks how runs end: the
 * completion or failure popup, the training saved to the user database, and the movement of parts,
 * sounds, LEDs and voice. The constructor sets up the scene every test relies on. It makes a
 * canvas, a hidden prefab parent, the Controller with a transparent stage window, and a popup Text
 * put into VRPopupManager by reflection. It also writes a one-user database file and adds a
 * conveyor belt manager. Add clones a node through Controller.AddAction, Link and Chain wire
 * outputs to inputs by port name, and Start().Play() begins a run that Step advances frame by
 * frame. LastTraining reads the results back from Database.bin.
 */
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using GILES;
using NAudio.Wave;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Valve.VR.InteractionSystem;
using ViveHandTracking;
using Xunit;

// Scenario runs (J05-J07) behind the licence window, on graphs built through the Controller.
public class ScenarioRunTests : EngineTest
{
    /// <summary>
    /// Inactive parent for node templates, so their components stay dormant until the Controller
    /// clones them.
    /// </summary>
    readonly Transform prefabs;
    readonly Controller ctl;
    /// <summary>
    /// Installed as VRPopupManager's private popupText; the tests read the end-of-level message
    /// from it.
    /// </summary>
    readonly Text popup;
    /// <summary>
    /// Lives under the second root canvas named "Canvas_selector"; Pick clicks it to confirm a
    /// scene selection.
    /// </summary>
    readonly Button selector;

    /// <summary>
    /// The component is added while its object is inactive, so the wire callback sets fields before
    /// Unity runs Awake and OnEnable on activation.
    /// </summary>
    static T Obj<T>(Action<T> wire = null) where T : Component
    {
        var go = Make(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        wire?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Creates an object named after the type with a RectTransform and that component; a null
    /// parent leaves it at the scene root.
    /// </summary>
    static Component UI(Type t, Component parent) => Make(t.Name, parent?.transform, typeof(RectTransform), t).GetComponent(t);
    static T UI<T>(Component parent) where T : Component => (T)UI(typeof(T), parent);
    static void Step(int frames = 1) => EngineHost.Step(frames);
    /// <summary>
    /// Makes one InputField per value, with the float's ToString as text; Fields(m, 0, 1, 0) gives
    /// three fields holding "0", "1" and "0".
    /// </summary>
    static InputField[] Fields(Component c, params float[] v) => v.Select(x => { var f = UI<InputField>(c); f.text = x.ToString(); return f; }).ToArray();
    static void At(Component c, float x, float y, float z) => c.transform.position = new(x, y, z);

    public ScenarioRunTests()
    {
        var ui = UI<Canvas>(null);
        (prefabs = Make("Prefabs").transform).gameObject.SetActive(false);
        Obj<LineDrawer>(l => { l.canvas = ui; l.UIParent = ui.gameObject; l.linePrefab = UI<UILineRenderer>(prefabs).gameObject; });
        // The stage window starts fully transparent.
        ctl = Obj<Controller>(c => { c.UIParent = ui.gameObject; (c.StageWindow = UI<CanvasGroup>(ui)).alpha = 0; });
        UI<Image>(ui).name = "CHelper_in";
        (selector = UI<Button>(UI<Canvas>(null))).transform.parent.name = "Canvas_selector";
        UI<Button>(null).name = "Btn_StageMgr";
        var anna = new UserManager.User { Username = "anna" };
        // Written before UserManager is created, holding the single user anna whose trainings
        // LastTraining reads back.
        using (var fs = File.Create(Db))
            new BinaryFormatter().Serialize(fs, new List<UserManager.User> { anna });
        Obj<UserManager>();
        SavedUser.instance.currentUser = anna;
        Obj<Localization_SOURCE>();
        popup = UI<Text>(Make("Popup").transform);
        // popupWindow gets the "Popup" object that holds the popup text, and popupText gets the
        // Text itself; both are private, so reflection sets them.
        foreach (var (f, v) in new (string, object)[] { ("popupWindow", popup.transform.parent.gameObject), ("popupText", popup) })
            typeof(VRPopupManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(VRPopupManager.instance, v);
        // GraphRunsAndIsRecorded checks that this belt reports started once a run is under way.
        Obj<ConveyorBeltManager>(b => { b.conveyorBelt = Make("Mesh"); b.gameObject.AddComponent<MeshRenderer>(); });
    }

    // A node prefab as the asset holds it, added through the Controller: the started clone.
    T Add<T>(int ins, int outs, Action<T> wire = null) where T : ActionObject
    {
        var n = UI<T>(prefabs);
        // Every public field whose type derives from Behaviour gets a fresh child of that exact
        // type, as a prefab would carry it.
        foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            if (typeof(Behaviour).IsAssignableFrom(f.FieldType))
                f.SetValue(n, UI(f.FieldType, n));
        // Ports are plain Image objects; their generated names are what Link passes to the
        // Controller.
        List<GameObject> Ports(int k) => Enumerable.Range(0, k).Select(_ => UI<Image>(n).gameObject).ToList();
        n.inPuts = Ports(ins); n.outPuts = Ports(outs);
        wire?.Invoke(n);
        ctl.AddAction(n.gameObject); Step();
        // After one step the newest node of type T under UIParent is taken as the clone AddAction
        // made.
        return ctl.UIParent.GetComponentsInChildren<T>().Last();
    }

    /// <summary>
    /// Connects output port o of a to input port i of b, naming each port and its node.
    /// </summary>
    void Link(ActionObject a, int o, ActionObject b, int i) { ctl.StartConnection(a.outPuts[o].name, a.name); ctl.EndConnection(b.inPuts[i].name, b.name); }
    /// <summary>
    /// Joins each node's output 0 to the next node's input 0: Chain(a, b, c) links a→b and b→c.
    /// </summary>
    void Chain(params ActionObject[] n) { for (int i = 1; i < n.Length; i++) Link(n[i - 1], 0, n[i], 0); }
    StartAction Start() => Add<StartAction>(0, 1);
    /// <summary>
    /// Output 1 is the failure branch that FinishOutcomesAndCountdownMistake follows.
    /// </summary>
    FinishAction Finish() => Add<FinishAction>(1, 2);
    CountdownAction Countdown(string secs) => Add<CountdownAction>(1, 1, c => c.time.text = secs);
    void Ended() => Assert.StartsWith("Level completed!", popup.text);
    /// <summary>
    /// Gives a preview node the RawImage and the ObjectDroppedEvent with a name Text that it
    /// expects.
    /// </summary>
    static void Droppable(GameObjectPreview p) { p.previewImage = UI<RawImage>(p); p.gameObject.AddComponent<ObjectDroppedEvent>().NameText = UI<Text>(p); }
    /// <summary>
    /// Opens the node's selection mode, selects the object in pb_Selection, then confirms with the
    /// selector button.
    /// </summary>
    void Pick(Action open, Component go) { open(); pb_Selection.SetSelection(go.gameObject); selector.onClick.Invoke(); }

    GameObjectAction Object(Component go)
    {
        var g = Add<GameObjectAction>(0, 1, a => { a.canvasSelectorName = "Canvas_selector"; Droppable(a.gop); });
        Pick(g.TriggerSelection, go);
        return g;
    }

    string Db => Path.Combine(DataPath, "Database.bin");
    /// <summary>
    /// Deserializes the whole user list and returns the last training of the first user, anna.
    /// </summary>
    UserManager.Training LastTraining() => ((List<UserManager.User>)new BinaryFormatter().Deserialize(new MemoryStream(File.ReadAllBytes(Db))))[0].trainings.Last();

    [Fact]
    public void GraphRunsAndIsRecorded()
    {
        var part = Make("Part", null, typeof(ThrowableCanDisable)).transform;
        var start = Start();
        // MoveAction takes the object on input 0 and its trigger on input 1; its target is (0, 1,
        // 0).
        var move = Add<MoveAction>(2, 1, m => m.posInputs = Fields(m, 0, 1, 0));
        // The PositionAction target is (1, 1, 0), and a part counts as placed within 0.05 of it.
        var pos = Add<PositionAction>(2, 1, m => { m.posInputs = Fields(m, 1, 1, 0); m.toleranceField.text = "0.05"; });
        // The waiter expects 2 inputs and builds its input rows from the given prefab under
        // itself.
        var wait = Add<WaiterAction>(0, 1, w => { w.inputCount.text = "2"; w.inputParent = w.gameObject; w.inputPrefab = UI<Image>(prefabs).gameObject; });
        var count = Countdown("1");
        var finish = Finish();
        move.onPosChanged(""); pos.onPosChanged(""); pos.onToleranceChanged(""); wait.InputEnded();
        var obj = Object(part);
        // The part object feeds both move and pos; start triggers move, move triggers pos, and the
        // countdown feeds the waiter's second input.
        Link(obj, 0, move, 0); Link(obj, 0, pos, 0); Link(start, 0, move, 1); Link(move, 0, pos, 1); Link(count, 0, wait, 1);
        Chain(start, count); Chain(pos, wait, finish);
        // A second path, start→early→finish, with a DeactivateAction from start into early; the
        // run is expected to grey early out and to leave it out of the record.
        var early = Countdown("0.5");
        Chain(start, early, finish); Chain(start, Add<DeactivateAction>(1, 1), early);
        int reached = 0;
        // Counts every trigger aimed at finish's input 0.
        ctl.OnTrigger += id => reached += id == finish.inPuts[0].name ? 1 : 0;
        Pick(obj.TriggerSelection, part); Step(60);
        start.Play(); Step(60);
        Assert.True(ConveyorBeltManager.instance.started);
        Assert.Equal(Color.gray, early.statusImg.color);
        // The move step has put the part on its target.
        Assert.Equal(new Vector3(0, 1, 0), part.position);
        // 0.02 from the position target on x, inside the 0.05 tolerance.
        At(part, 1.02f, 1, 0);
        Step(25);
        Assert.Equal("Level completed!\nYour time: 00:01.33", popup.text);
        var t = LastTraining();
        Assert.True(t.Success); Assert.Equal(0f, t.HandTrackingPercent);
        // Only the steps that ran are recorded, in the order they finished; the early countdown
        // and the deactivate node are absent.
        Assert.Equal(new[] { "MoveAction", "CountdownAction", "PositionAction", "WaiterAction", "FinishAction" }, t.Actions.Select(a => a.actionType));
        Assert.Equal(1.33f, t.Actions[2].timeSpent, 2);
        // Triggers fired by hand after the run still reach the finish input, one count each.
        ctl.Trigger(pos.outPuts[0].name); Assert.Equal(1, reached);
        ctl.Trigger(count.outPuts[0].name); Assert.Equal(2, reached);
    }

    [Theory]
    [InlineData(false, false, "abc", "Level completed!\nYour time: 00:00.02", 2)]
    [InlineData(true, false, "5", "Level failed!\nYour time: 00:03.02", 181)]
    [InlineData(false, true, "1", "Level completed!\nYour time: 00:01.02", 61)]
    public void FinishOutcomesAndCountdownMistake(bool failAfter, bool always, string typed, string shown, int frames)
    {
        var start = Start();
        var count = Countdown(typed);
        var finish = Finish();
        var failed = Countdown("60");
        // Row one types unreadable text into the countdown; the run is still expected to complete
        // after only 2 frames.
        count.InputEnded(typed);
        // The fail time is 3; fail-after and always-fail decide between the two popups.
        finish.OnValueChanged(failAfter); finish.OnAlwaysFailChanged(always); finish.InputEnded("3");
        // Finish's output 1 feeds the 60 s countdown, which turns yellow only when the level
        // fails.
        Chain(start, count, finish); Link(finish, 1, failed, 0);
        start.Play(); Step(frames);
        Assert.Equal(shown, popup.text);
        Assert.Equal(failAfter || always, !LastTraining().Success);
        Assert.Equal(failAfter || always, EngineHost.RunUntil(() => failed.statusImg.color == Color.yellow, 200));
    }

    [Fact]
    public void TraineeHandsToolAndGrease()
    {
        Make("SpawnPoint");
        // Template trigger zone; SelectTrigger makes the node's own zone from it.
        var zone = Make("Zone", prefabs, typeof(BoxCollider), typeof(MeshRenderer), typeof(TriggerActionHelper));
        zone.GetComponent<BoxCollider>().isTrigger = true;
        // The screwdriver sits on a table at height 0.8, which the assertion after the selection
        // is cleared checks.
        var driver = Make("screwdriver", Make("Table").transform).transform;
        At(driver.parent, 0, 0.8f, 0);
        // The hand starts 2 m from the trigger zone, so the trigger step cannot pass until it
        // moves.
        var hand = Make("Hand", null, typeof(HackedHand), typeof(ModelRenderer)).transform;
        hand.GetComponent<ModelRenderer>().statusLed = Make("Led", hand);
        Make("Finger", hand, typeof(BoxCollider), typeof(Rigidbody)).GetComponent<Rigidbody>().isKinematic = true;
        At(hand, 0, 1, 3);
        var stages = Obj<StageManager>();
        // A held part whose final position (0, 1, 1) is where the hand is moved later; reaching it
        // finishes the current stage.
        var held = Obj<Positioner>(p => { p.FinalPosition = new(0, 1, 1); p.InGoodPosition = new(); });
        held.InGoodPosition.AddListener(stages.FinishCurrentStage);
        var part = Make("Gear");
        // Mesh bounds centred at (0, 1, 0) with size 0.4 along x, so they span x from -0.2 to 0.2.
        Make("mesh", part.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new(Vector3.up, new(0.4f, 0.1f, 0.1f)) };
        var brush = Make("brush", null, typeof(BoxCollider), typeof(Rigidbody)).transform;
        brush.GetComponent<Rigidbody>().isKinematic = true; brush.localScale = Vector3.one * 0.05f;
        var start = Start();
        var trig = Add<TriggerAction>(1, 1, t => t.triggerPrefab = zone);
        var tool = Add<ToolAction>(1, 1);
        // Six empty options so that the drop value 5 used below is a valid index.
        var grease = Add<ToolAction>(1, 1, t => t.drop.AddOptions(Enumerable.Repeat("", 6).ToList()));
        trig.SelectTrigger(); At(trig.GetTriggerGO().transform, 0, 1, 1);
        // Records the tool pose; the screwdriver is then moved, and clearing the selection is
        // expected to return it to the table.
        tool.SetToolPosition();
        driver.SetPositionAndRotation(new(0.5f, 1, 0.3f), Quaternion.Euler(0, 90, 0));
        pb_Selection.Clear();
        Assert.Equal(new Vector3(0, 0.8f, 0), driver.position);
        grease.drop.value = 5; Pick(grease.SetToolPosition, part.transform); Step(2);
        Chain(start, trig, tool, grease, Finish());
        start.Play(); Step(5);
        var hh = hand.GetComponent<HackedHand>();
        // Empty events, so AttachObject has listeners to invoke.
        hh.onDetachObject = hh.onAttachObject = new();
        hh.AttachObject(held.gameObject, GrabTypes.Grip, Hand.AttachmentFlags.ParentToHand);
        // The hand now stands on the zone at (0, 1, 1) with the part it holds.
        At(hand, 0, 1, 1); Step(40);
        Assert.Equal(2, stages.CurrentStage);
        // Within 0.02 and 0.05 of the recorded pose and 10° off its yaw; the tool step passes, but
        // the grease step keeps the level open.
        driver.SetPositionAndRotation(new(0.52f, 1, 0.35f), Quaternion.Euler(0, 80, 0)); Step(2);
        // The part's four cells along x merge into one box: its first touch completes the step.
        Assert.Empty(popup.text);
        // x 0.15 is inside the part's bounds.
        At(brush, 0.15f, 1, 0); Step(2);
        Ended();
    }

    [Fact]
    public void WeldCheckAndShowHideRun()
    {
        // The show/hide step finds the cover through this HashHolder's hash.
        var cover = Make("Cover", null, typeof(HashHolder));
        var bas = Make("Base").transform;
        var part = Make("Part", null, typeof(BoxCollider)).transform;
        At(part, 0, 0, 2);
        Obj<GazePickupHelper>(g => g.Crosshair = Make("X").transform);
        foreach (var side in new[] { "Left", "Right" })
            Make(side + "HandModelMask", null, typeof(HackedHand));
        var start = Start();
        // Inputs: 0 the base object, 1 the part, 2 the trigger.
        var weld = Add<WeldAction>(3, 1);
        var check = Add<CheckAction>(1, 1, c => c.canvasSelectorName = "Canvas_selector");
        var sh = Add<ShowHideAction>(1, 0, a => Droppable(a.gop));
        Link(Object(bas), 0, weld, 0); Link(Object(part), 0, weld, 1); Link(start, 0, weld, 2);
        // The check watches the part, with a 0.5 s time.
        Pick(check.TriggerSelection, part); check.InputEnded("0.5");
        sh.StartCoroutine(sh.SetGameObjectJob(cover.GetComponent<HashHolder>().Hash));
        sh.showHideToggle.onValueChanged.AddListener(sh.OnValueChanged);
        // The toggle is set after its listener is added, so OnValueChanged runs.
        Step(); sh.showHideToggle.isOn = true;
        Chain(start, sh); Chain(weld, check, Finish());
        start.Play(); Step();
        // Welding parents the part to the base.
        Assert.Equal(bas, part.parent);
        Assert.False(cover.activeSelf);
        // The check must still be open after 29 frames and done by frame 32.
        Step(28); Assert.Empty(popup.text);
        Step(3); Ended();
    }

    [Fact]
    public void LedQuizSoundAndVoiceRun()
    {
        string B64(string t) => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(t));
        File.WriteAllLines(Directory.CreateDirectory(Path.Combine(StreamingPath, "quizes")).FullName + "/q1.qiz", new[] { "0", "True", "", "", "", B64("Which?"), B64("Yes") });
        // 8000 Hz, 8-bit mono, so 4000 bytes make a 0.5 s clip; the later 0.45 s lower bound rests
        // on this.
        using (var w = new WaveFileWriter(Path.Combine(StreamingPath, "beep.wav"), new WaveFormat(8000, 8, 1)))
            w.Write(new byte[4000], 0, 4000);
        // Stands in for the Windows-only TTS helper, recording its arguments.
        string helper = Path.Combine(StreamingPath, "UnityTTSHelper.exe");
        // The script appends its arguments in brackets to a .log file next to it and prints two
        // language codes when it is called with -L.
        File.WriteAllText(helper, "#!/bin/sh\nprintf '[%s]' \"$@\" >> \"$0.log\"\n[ \"$1\" = -L ] && printf 'en-US;hu-HU'\n");
        // Sets the Unix permission bits on the script.
        File.SetUnixFileMode(helper, (UnixFileMode)0x1ED);
        // The browser lists beep.wav as its sound and is kept disabled.
        Obj<GILES.Interface.pb_PrefabBrowser>(b => { (b.Sounds = Make("Sounds")).AddComponent<Text>().text = "beep.wav"; b.enabled = false; });
        // Quiz panel with a Question text, one answer toggle and a submit button.
        var panel = UI<RectTransform>(null);
        UI<Text>(panel).name = "Question";
        var yes = UI<Toggle>(panel); UI<Text>(yes);
        var submit = UI<Button>(panel);
        Obj<TablePositionSetter>(t => t.quizPanel = panel);
        var leds = Obj<TorvonoLedManager>(l => { l.leds = new[] { Make("a", null, typeof(MeshRenderer)), Make("b", null, typeof(MeshRenderer)) }; l.Green = new(Shader.Find("Standard")); });
        var start = Start();
        var led = Add<LedAction>(1, 1);
        var sound = Add<SoundAction>(1, 1);
        var voice = Add<VoiceAction>(1, 1);
        // LED index 1, sound on, and the text the voice step speaks.
        led.OnSelectionChanged(1); sound.OnToggleChanged(true); voice.OnTextEditFinished("Hello there");
        Chain(start, led, Add<QuizAction>(1, 2), voice, Countdown("0"), sound, Finish());
        start.Play(); Step();
        Assert.Same(leds.Green, leds.leds[1].GetComponent<MeshRenderer>().sharedMaterial);
        yes.isOn = true; submit.onClick.Invoke(); Step(2);
        var began = DateTime.Now;
        // Thread.Sleep lets wall-clock time pass between frames; the range below expects the run
        // to last about as long as the clip.
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return popup.text != ""; }, 500));
        Assert.InRange((DateTime.Now - began).TotalSeconds, 0.45, 2);
        var q = LastTraining().Quizzes.Single();
        Assert.Equal(("q1.qiz", true), (q.Name, q.Success));
        // Each voice call is expected to log -l, the first voice option and the text; the log must
        // end with two such calls.
        string said = $"[-l][{voice.selector.options[0].text}][Hello there]";
        Assert.EndsWith(said + said, File.ReadAllText(helper + ".log"));
    }

    // Unreadable fail-time text is refused: the field shows the time it keeps.
    [Fact]
    public void FailTimeRefusesUnreadableText()
    {
        var finish = Finish();
        // "1:30" is accepted and shown as 01:30.00.
        finish.InputEnded("1:30");
        foreach (var typed in new[] { "abc", "2:", "x:10" })
        {
            finish.InputEnded(typed);
            Assert.Equal("01:30.00", finish.inputTime.text);
        }
    }

    PositionAction Position(Component part, ActionObject trigger)
    {
        // Target (1, 1, 0), tolerance 0.05; the part is input 0, the trigger input 1, and the step
        // leads to a finish node.
        var pos = Add<PositionAction>(2, 1, m => { m.posInputs = Fields(m, 1, 1, 0); m.toleranceField.text = "0.05"; });
        pos.onPosChanged(""); pos.onToleranceChanged("");
        Link(Object(part), 0, pos, 0); Link(trigger, 0, pos, 1); Chain(pos, Finish());
        return pos;
    }

    // Under a level root that stands off the origin, a part with no grab component is put back near its
    // start and ends the step on its target.
    [Fact]
    public void PositionStepUnderMovedLevelRoot()
    {
        var root = pb_Scene.instance.transform;
        // The root stands 5 m off the origin on z.
        root.position = new(0, 0, 5);
        var part = Make("Part", root).transform;
        var start = Start();
        Position(part, start);
        start.Play(); Step();
        // Moved 0.5 away, too far to count as placed.
        part.localPosition = new(0.5f, 0, 0); Step();
        // 0.02 from its start, so it is expected to be put back to local zero.
        part.localPosition = new(0.02f, 0, 0); Step();
        Assert.Equal(Vector3.zero, part.localPosition);
        Assert.Empty(popup.text);
        // Local (1.02, 1, 0) is 0.02 from the target in the root's own space.
        part.localPosition = new(1.02f, 1, 0); Step(2);
        Ended();
    }

    // A part already held on its target when the step starts is placed, and no ghost of it stays.
    [Fact]
    public void PartHeldOnTargetLeavesNoGhost()
    {
        var part = Make("Part", pb_Scene.instance.transform, typeof(ThrowableCanDisable));
        var hand = Make("Hand", null, typeof(HackedHand)).GetComponent<HackedHand>();
        hand.onDetachObject = hand.onAttachObject = new();
        var start = Start();
        Position(part.transform, start);
        // The hand stands on the target (1, 1, 0) and holds the part before Play.
        At(hand, 1, 1, 0); hand.AttachObject(part, GrabTypes.Grip, Hand.AttachmentFlags.ParentToHand);
        start.Play(); Step(30);
        Ended();
        Assert.Null(GameObject.Find("Part(Clone)"));
    }

    // A loose part snaps in as a held one does; a held one a few degrees across 0° counts as close.
    [Theory]
    [InlineData(false, 0f)]
    [InlineData(true, -3f)]
    public void PartSnapsIntoPlace(bool held, float yaw)
    {
        var stages = Obj<StageManager>();
        var part = Obj<Positioner>(p => { p.FinalPosition = new(0, 1, 1); p.FinalRotation = new(0, 2, 0); p.InGoodPosition = new(); });
        part.InGoodPosition.AddListener(stages.FinishCurrentStage);
        // 0.05 short of the final position on z; the -3° case lies 5° from the 2° target across
        // 0°, not 355°.
        part.transform.SetPositionAndRotation(new(0, 1, 1.05f), Quaternion.Euler(0, yaw, 0));
        if (held)
        {
            var hand = Make("Hand", null, typeof(HackedHand)).GetComponent<HackedHand>();
            hand.onDetachObject = hand.onAttachObject = new();
            // The hand is placed on the part so it can be held where it is.
            At(hand, 0, 1, 1.05f); hand.AttachObject(part.gameObject, GrabTypes.Grip, Hand.AttachmentFlags.ParentToHand);
        }
        Step(40);
        Assert.Equal(2, stages.CurrentStage);
    }

    // A sound step triggered again while it plays starts over: the first playback's end neither stops the
    // second nor passes the step on early.
    [Fact]
    public void SoundTriggeredAgainPlaysToItsEnd()
    {
        using (var w = new WaveFileWriter(Path.Combine(StreamingPath, "beep.wav"), new WaveFormat(8000, 8, 1)))
            w.Write(new byte[4000], 0, 4000);
        Obj<GILES.Interface.pb_PrefabBrowser>(b => { (b.Sounds = Make("Sounds")).AddComponent<Text>().text = "beep.wav"; b.enabled = false; });
        var start = Start();
        var sound = Add<SoundAction>(1, 1);
        // The clip is 0.5 s, so a restarted playback ends well after the first one would have.
        sound.OnToggleChanged(true);
        var first = Countdown("0");
        // first feeds sound directly and through a 0.1 s countdown, so sound is triggered twice,
        // 0.1 s apart.
        Chain(start, first, sound, Finish()); Chain(first, Countdown("0.1"), sound);
        start.Play(); Step(8);
        var began = DateTime.Now;
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return popup.text != ""; }, 500));
        // At least 0.4 s must pass after the 8 frames before the level ends, which only the second
        // playback can supply.
        Assert.InRange((DateTime.Now - began).TotalSeconds, 0.4, 2);
    }
}
