/*
 * Drives the scenario editor the way a user would, by mouse clicks, drags and scrolls stepped
 * through EngineHost. It checks the node graph that Controller and LineDrawer keep. The
 * constructor builds a 1920x1080 editor scene and registers the same builder as scene 1, so a
 * scene reload rebuilds it and replaces the ctl, menu, content and prefabs fields. Node creates
 * one inactive prefab per action type, with ports and wired inspector fields, and the Controller
 * copies these prefabs into content. Graph builds a four-node scenario shared by several tests.
 * Shape reduces any graph to a name-free, sorted signature, so a saved and reloaded scenario can
 * be compared with the original.
 */
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

// The scenario editor (J03, J04) behind the licence window, its scene and node prefabs built as they hold them.
public class GraphEditingTests : EngineTest
{
    /// <summary>
    /// Replaced each time Scene runs, including on the reload of scene 1.
    /// </summary>
    Controller ctl;
    Dropdown menu;
    Transform content, prefabs;

    /// <summary>
    /// A RectTransform object at a local position under parent, with the given size and extra
    /// components.
    /// </summary>
    static GameObject UI(Transform parent, float x, float y, float w, float h, params Type[] types)
    {
        var go = new GameObject("ui", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        foreach (var t in types) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// Adds T while the object is inactive, so init sets its fields before Awake runs.
    /// </summary>
    static T Wired<T>(GameObject go, Action<T> init) where T : Component
    {
        go.SetActive(false);
        var c = go.AddComponent<T>();
        init(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// A small UI control under node n at (x, y), with an Image as its graphic.
    /// </summary>
    static T C<T>(Component n, float y = -30, float x = 0) where T : Component => UI(n.transform, x, y, 80, 20, typeof(Image), typeof(T)).GetComponent<T>();

    /// <summary>
    /// The field's end-edit event calls the named method on the node as a persistent listener.
    /// </summary>
    static InputField Field(Component n, string method)
    {
        var f = C<InputField>(n);
        f.onEndEdit.AddPersistentListener(n, method);
        return f;
    }

    /// <summary>
    /// Options are named "o0", "o1" and so on, so only the selected index matters to the node.
    /// </summary>
    static Dropdown Drop(Component n, int options, string method)
    {
        var d = C<Dropdown>(n);
        d.AddOptions(Enumerable.Range(0, options).Select(i => "o" + i).ToList());
        d.onValueChanged.AddPersistentListener(n, method);
        return d;
    }

    static InputField[] Fields(Component n) => new[] { C<InputField>(n), C<InputField>(n), C<InputField>(n) };

    public GraphEditingTests()
    {
        EngineHost.RegisterScene(1, "Editor", Scene);
        Scene();
    }

    // Screen 1920x1080: a toolbar (add-node menu, stage button) above the stage window and its content.
    void Scene()
    {
        // The canvas sits at the origin, and the toolbar and window positions below are relative
        // to it. The points the tests click and drag at put the screen centre (960, 540) there.
        var canvas = UI(null, 0, 0, 0, 0, typeof(Canvas), typeof(GraphicRaycaster)).transform;
        new GameObject("E", typeof(EventSystem), typeof(StandaloneInputModule));
        new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
        new GameObject("SpawnPoint");
        prefabs = new GameObject("Assets").transform;
        // Node prefabs live under this inactive object, so they never run as scene objects
        // themselves.
        prefabs.gameObject.SetActive(false);
        UI(canvas, 0, 500, 0, 0, typeof(Image)).name = "CHelper_in";
        var window = UI(canvas, 0, -40, 1920, 1000, typeof(CanvasGroup));
        var group = window.GetComponent<CanvasGroup>();
        // The stage window starts hidden, and clicking the stage button toggles it.
        group.alpha = 0;
        // content is the parent that added nodes and lines go under. Clicking its Image deselects
        // nodes, and scrolling over it scales it.
        content = UI(window.transform, 0, 0, 1920, 1000, typeof(Image), typeof(DeselectAllNode)).transform;
        Wired<ScrollScaler>(content.gameObject, s => s.window = group);
        var line = UI(prefabs, 0, 0, 0, 0, typeof(UILineRenderer), typeof(LineRendererClick));
        Wired<LineDrawer>(new GameObject("L"), l => { l.canvas = canvas.GetComponent<Canvas>(); l.UIParent = content.gameObject; l.linePrefab = line; });
        menu = C<Dropdown>(canvas, 500, -860);
        menu.AddOptions(new List<string> { "+", "Start", "Countdown", "Waiter", "Finish" });
        var sounds = new GameObject("Sounds");
        foreach (var n in new[] { "a.wav", "b.wav" }) UI(sounds.transform, 0, 0, 0, 0, typeof(Text)).GetComponent<Text>().text = n;
        Wired<pb_PrefabBrowser>(new GameObject("Browser"), b => { b.Sounds = sounds; b.enabled = false; });
        ctl = Wired<Controller>(new GameObject("C"), c =>
        {
            c.UIParent = content.gameObject;
            c.onlyOneStartAction = true;
            c.StageWindow = group;
            c.AddNodeDropdown = menu;
            // The prefab order is the order that SavedScenarioIsRebuilt… indexes as n[0]..n[11].
            // The numbers are each node's input and output port counts; Finish has two outputs and
            // Position two inputs.
            c.actionPrefabs = new List<GameObject> { Node<StartAction>(0, 1),
                Node<CountdownAction>(1, 1, n => n.time = Field(n, "InputEnded")),
                Node<WaiterAction>(0, 1, n => { n.inputCount = Field(n, "InputEnded"); n.inputParent = n.gameObject; n.inputPrefab = Port(prefabs, 0); }),
                Node<FinishAction>(1, 2, n => { n.currTime = C<Text>(n, 0); n.inputTime = Field(n, "InputEnded"); (n.alwaysFailToggle = C<Toggle>(n)).onValueChanged.AddPersistentListener(n, "OnAlwaysFailChanged"); }),
                Node<PositionAction>(2, 1, n => { n.posInputs = n.rotInputs = Fields(n); n.toleranceField = Field(n, "onToleranceChanged"); }),
                Node<MoveAction>(2, 1, n => n.posInputs = n.rotInputs = Fields(n)),
                Node<ToolAction>(1, 1, n => n.drop = Drop(n, 6, "OnSelectionChanged")),
                Node<TriggerAction>(1, 1, n => { n.triggerPrefab = UI(prefabs, 0, 0, 0, 0, typeof(TriggerActionHelper), typeof(MeshRenderer)); n.visuals = C<Toggle>(n); n.once = C<Toggle>(n); }),
                Node<SoundAction>(1, 1, n => { n.selector = C<Dropdown>(n); n.player = n.gameObject.AddComponent<NAudioPlayer>(); C<Toggle>(n).onValueChanged.AddPersistentListener(n, "OnToggleChanged"); }),
                Node<VoiceAction>(1, 1, n => { n.selector = C<Dropdown>(n); n.inputField = Field(n, "OnTextEditFinished"); }),
                Node<QuizAction>(1, 1, n => n.selector = C<Dropdown>(n)),
                Node<LedAction>(1, 1, n => n.drop = Drop(n, 4, "OnSelectionChanged")) };
        });
        var stage = C<Button>(canvas, 500, 840);
        var toggle = stage.gameObject.AddComponent<pb_StageManagerButton>();
        toggle.window = group;
        stage.onClick.AddPersistentListener(toggle, "ToggleWindow");
        // One click both toggles the window and tells the controller, which adds the Start node
        // when the stage opens.
        stage.onClick.AddPersistentListener(ctl, "OnStageManagerToggle");
    }

    // A node prefab: input ports tagged ACTION_INPUT, output ports with DrawLine, a Remove button.
    GameObject Node<T>(int ins, int outs, Action<T> init = null) where T : ActionObject
    {
        var go = UI(prefabs, 0, 0, 160, 100, typeof(Image), typeof(MouseDragBehaviour), typeof(T));
        var n = go.GetComponent<T>();
        n.statusImg = go.GetComponent<Image>();
        // Input ports are stacked 40 units apart from y 30 on the node's left edge at x -80.
        // Output ports sit at the same heights on the right edge at x 80.
        n.inPuts = Enumerable.Range(0, ins).Select(i => Port(go.transform, 30 - 40 * i)).ToList();
        n.outPuts = Enumerable.Range(0, outs).Select(i => UI(go.transform, 80, 30 - 40 * i, 20, 20, typeof(Image), typeof(DrawLine))).ToList();
        // The Remove button is added before init, so it is a node's first child Button.
        C<Button>(n, 40).onClick.AddPersistentListener(n, "Remove");
        init?.Invoke(n);
        return go;
    }

    static GameObject Port(Transform node, float y)
    {
        var p = UI(node, -80, y, 20, 20, typeof(Image));
        // The ACTION_INPUT tag marks an object as a valid drop target for a connection.
        p.tag = "ACTION_INPUT";
        return p;
    }

    static void Move(Vector2 at) { EngineHost.SetMouse(at); EngineHost.Step(); }
    /// <summary>
    /// Each press and release is followed by a step at the point, so the event system sees a
    /// complete click there.
    /// </summary>
    static void Click(Vector2 at, int b = 0) { EngineHost.PressMouse(b); Move(at); EngineHost.ReleaseMouse(b); Move(at); }

    /// <summary>
    /// Before moving to the target, the drag first moves 11 units from the press point toward it,
    /// so a drag can begin at the source. Drags therefore measure movement from that second point,
    /// which is why dragged nodes end 11 units short in the tests.
    /// </summary>
    static void Drag(Vector2 from, Vector2 to) { EngineHost.PressMouse(0); Move(from); Move(from + (to - from).normalized * 11); Move(to); EngineHost.ReleaseMouse(0); Move(to); }

    /// <summary>
    /// dynamic lets the same helper take any component or GameObject, since both expose transform.
    /// </summary>
    static Vector2 At(dynamic c) => c.transform.position;
    /// <summary>
    /// The stage button's screen position: local (840, 500) plus the canvas centre (960, 540).
    /// </summary>
    static Vector2 Stage => new(1800, 1040);

    // The add-node menu opened from the toolbar or by a right click at pos, then an item clicked.
    void AddNode(int item, Vector2? pos = null)
    {
        if (pos == null) Click(At(menu)); else Click(pos.Value, 1);
        // Whichever way the menu opened, option n is clicked 20·(n+1) below the list. Option 2
        // (Countdown) is at 60 below, and option 0 is the "+" header.
        Click(At(GameObject.Find("Dropdown List")) - new Vector2(0, 20 * (item + 1)));
    }

    T[] Nodes<T>() where T : ActionObject => content.GetComponentsInChildren<T>();
    T N<T>() where T : ActionObject => content.GetComponentInChildren<T>();
    int Lines => content.GetComponentsInChildren<UILineRenderer>().Length;
    static void Type(InputField f, string text) { f.text = text; f.onEndEdit.Invoke(text); }

    /// <summary>
    /// Collects every input name that a trigger on from's first output reaches, in the order the
    /// controller reports them.
    /// </summary>
    List<string> Reached(ActionObject from) { var r = new List<string>(); ctl.OnTrigger += r.Add; ctl.Trigger(from.outPuts[0].name); return r; }

    // Start -> Countdown, Waiter(2nd input); Countdown -> Waiter; Waiter -> Finish, built and wired with the mouse.
    (StartAction, CountdownAction, WaiterAction, FinishAction) Graph()
    {
        Click(Stage);
        // Countdown by right click at (400, 700), Waiter from the toolbar, and Finish by right
        // click at (1500, 500).
        AddNode(2, new Vector2(400, 700));
        AddNode(3);
        AddNode(4, new Vector2(1500, 500));
        var (start, count, wait, finish) = (N<StartAction>(), N<CountdownAction>(), N<WaiterAction>(), N<FinishAction>());
        Type(count.time, "2");
        Type(wait.inputCount, "2");
        // Moves Waiter's second input beside its first, so the drag onto it below lands on a port.
        wait.inPuts[1].transform.localPosition = new Vector3(-80, -10);
        // Moves the Waiter from where the toolbar placed it at the screen centre up toward y 300.
        Drag(new Vector2(960, 540), new Vector2(960, 300));
        Drag(At(start.outPuts[0]), At(count.inPuts[0]));
        Drag(At(start.outPuts[0]), At(wait.inPuts[1]));
        Drag(At(count.outPuts[0]), At(wait.inPuts[0]));
        Drag(At(wait.outPuts[0]), At(finish.inPuts[0]));
        return (start, count, wait, finish);
    }

    [Fact]
    public void GraphIsBuiltWithTheMouseAndTriggerReachesTheConnectedInputs()
    {
        var (start, count, wait, finish) = Graph();
        // The drag counts from 529 (540 minus 11), so the Waiter ends at 540 − (529 − 300) = 311.
        Assert.Equal((new Vector2(400, 700), new Vector2(960, 311), 2f), (At(count), At(wait), count.countdown));
        // Dropping an output on empty stage makes no connection. Finish then reaches nothing, and
        // the four lines from Graph remain.
        Drag(At(finish.outPuts[0]), new Vector2(1200, 900));
        Assert.Empty(Reached(finish));
        Assert.Equal(4, Lines);
        Drag(At(finish), new Vector2(1500, 100));
        // Same 11-unit offset: 500 − (489 − 100) = 111.
        Assert.Equal(new Vector2(1500, 111), At(finish));
        // After the move, the single line into Finish is redrawn. Its end point, relative to its
        // start, is the gap from Waiter's output to Finish's input.
        Assert.Equal(At(finish.inPuts[0]) - At(wait.outPuts[0]), LineDrawer.Instance.GetLinesByActionId(finish.name).Single().Value.lineRenderer.Points[1]);
        Click(At(count));
        // Selection is shown by an Outline component added to the node, and clicking empty stage
        // removes it.
        Assert.NotNull(count.GetComponent<Outline>());
        Click(new Vector2(1200, 900));
        Assert.Null(count.GetComponent<Outline>());
        EngineHost.SetScroll(new Vector2(0, -1));
        EngineHost.Step();
        // One scroll notch down zooms the content from 1 to 0.9.
        Assert.Equal(0.9f, content.localScale.x, 3);
        // Start's output reaches Countdown's input and Waiter's second input, and nothing past
        // them.
        Assert.Equal(new[] { count.inPuts[0].name, wait.inPuts[1].name }, Reached(start));
        AddNode(2);
        Assert.Equal(2, Nodes<CountdownAction>().Length);
    }

    [Fact]
    public void RemovingANodeRemovesItsConnectionsAndLines()
    {
        var (start, count, wait, _) = Graph();
        Click(At(count.GetComponentInChildren<Button>()));
        Assert.False(count);
        // Removing Countdown drops its two lines, Start→Countdown and Countdown→Waiter, leaving 4
        // − 2 = 2.
        Assert.Equal(2, Lines);
        // Start still reaches the Waiter directly, so only the removed node's connections were
        // cut.
        Assert.Equal(new[] { wait.inPuts[1].name }, Reached(start));
    }

    // Zoomed out, the toolbar row beside its buttons holds no element.
    [Fact]
    public void AConnectionDroppedOnNoElementIsCancelled()
    {
        var (_, _, _, finish) = Graph();
        // The drop point (1200, 1040) is in the toolbar row, between the menu at x 100 and the
        // stage button at x 1800.
        for (int i = 0; i < 6; i++) { EngineHost.SetScroll(new Vector2(0, -1)); EngineHost.Step(); }
        Drag(At(finish.outPuts[0]), new Vector2(1200, 1040));
        // No fifth line: the connection is cancelled rather than left dangling.
        Assert.Equal(4, Lines);
    }

    [Fact]
    public void ClickingANodeOfACycleReturns()
    {
        Click(Stage);
        AddNode(2, new Vector2(400, 700));
        AddNode(2, new Vector2(1500, 500));
        var c = Nodes<CountdownAction>();
        Drag(At(c[0].outPuts[0]), At(c[1].inPuts[0]));
        Drag(At(c[1].outPuts[0]), At(c[0].inPuts[0]));
        // The click runs on a task with a 10 s limit. A selection that kept following the
        // Countdown→Countdown cycle then fails the test instead of hanging it.
        Assert.True(Task.Run(() => Click(At(c[0]))).Wait(10000));
        Assert.NotNull(c[0].GetComponent<Outline>());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ASecondStartNodeIsRefused(bool fromMenu)
    {
        Click(Stage);
        // With onlyOneStartAction set, neither asking for Start from the menu nor closing and
        // reopening the stage may add a second node.
        if (fromMenu) AddNode(1);
        else { Click(Stage); Click(Stage); }
        Assert.Single(Nodes<ActionObject>());
    }

    /// <summary>
    /// Gets the targetPosition field declared on the object's runtime type, used for the ToolAction
    /// node below.
    /// </summary>
    static System.Reflection.FieldInfo F(object o) => o.GetType().GetField("targetPosition", (System.Reflection.BindingFlags)36);

    /// <summary>
    /// For each node, one entry per outgoing connection as FromType + output index &gt; ToType +
    /// input index, plus its type and local position. It holds no names or ids, so a rebuilt graph
    /// with fresh port names compares equal when its structure and places match.
    /// </summary>
    List<string> Shape() => Nodes<ActionObject>().SelectMany(a => ctl.GetOutputConnectionsToObject(a.name).Select(ctl.GetConnectionById)
        .Select(c => ctl.GetActionByIn(c.toId) is var b ? $"{a.GetType()}{a.GetOutputs().IndexOf(c.fromId)}>{b.GetType()}{b.inPuts.IndexOf(b.GetInput(c.toId))}" : "")
        .Append(a.GetType() + "@" + a.transform.localPosition)).OrderBy(x => x).ToList();

    [Fact]
    public void SavedScenarioIsRebuiltWithItsSettingsAndConnectionsByTheLevelLoad()
    {
        // The quiz and sound names feed the Quiz and Sound nodes' selectors. The helper is listed
        // alongside them for the Voice node.
        Directory.CreateDirectory(Path.Combine(StreamingPath, "quizes"));
        // The voice helper (J02) as a script listing two voices.
        foreach (var f in new[] { "quizes/q1.qiz", "quizes/q2.qiz", "a.wav", "b.wav", "UnityTTSHelper.exe" })
            File.WriteAllText(Path.Combine(StreamingPath, f), "#!/bin/sh\n[ $1 = -L ] && printf 'hu-HU;en-US'");
        File.SetUnixFileMode(Path.Combine(StreamingPath, "UnityTTSHelper.exe"), (UnixFileMode)0x1C0);
        // Adds one node per prefab and places node i at local (i, −i), so after loading, sorting
        // by x restores n[i] as prefab i. dynamic lets each node type's own fields be read.
        dynamic[] n = ctl.actionPrefabs.Select((p, i) => { ctl.AddAction(p); content.GetChild(i).localPosition = new Vector3(i, -i); return content.GetChild(i).GetComponent<ActionObject>(); }).ToArray();
        EngineHost.Step();
        Type(n[1].time, "3");
        Type(n[2].inputCount, "2");
        Type(n[3].inputTime, "1:30");
        n[3].FailAfter = n[3].alwaysFailToggle.isOn = true;
        n[4].targetPosition = new Vector3(1, 2, 3);
        Type(n[4].toleranceField, "0.2");
        n[5].targetRotation = new Vector3(0, 90, 0);
        n[6].drop.value = 2;
        F(n[6]).SetValue(n[6], Vector3.one);
        n[7].GetTriggerGO().transform.localScale = new Vector3(2, 2, 2);
        n[7].OnValueChanged(true);
        n[7].OnValueChangedOnce(true);
        n[8].selector.value = n[9].selector.value = n[10].selector.value = 1;
        n[8].GetComponentInChildren<Toggle>().isOn = true;
        Type(n[9].inputField, "Hallo");
        n[11].drop.value = 3;
        // Each triple is (from, to, input index): Start→Countdown, Start→Waiter input 1,
        // Countdown→Waiter, Waiter→Finish, Move→Position input 1.
        foreach (var (a, b, i) in new[] { (0, 1, 0), (0, 2, 1), (1, 2, 0), (2, 3, 0), (5, 4, 1) })
        {
            // Connections are made by port and node names through the controller, not by mouse.
            ctl.StartConnection(n[a].outPuts[0].name, n[a].name);
            ctl.EndConnection(n[b].inPuts[i].name, n[b].name);
        }
        var shape = Shape();
        // Both the JSON and Start's old output name are taken before the reload destroys the
        // nodes.
        string json = pb_Scene.SaveLevel(), old = n[0].outPuts[0].name;
        // Reloading scene 1 reruns Scene, which gives an empty editor with a new ctl and content.
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        EngineHost.Step();
        Assert.Empty(Nodes<ActionObject>());
        pb_Scene.LoadLevel(json, true);
        // Loading takes several frames, and the controller must leave its loading state within 100
        // steps.
        Assert.True(EngineHost.RunUntil(() => !ctl.isLoading, 100));
        EngineHost.Step();
        Assert.Equal(shape, Shape());
        n = Nodes<ActionObject>().OrderBy(a => a.transform.localPosition.x).ToArray();
        // Rebuilt ports get new names, yet Shape above matched, so connections survive by
        // structure, not by name.
        Assert.DoesNotContain(old, n[0].GetOutputs());
        // The values read back in order: Countdown text; Waiter's two ports from the count 2; 1:30
        // shown as 01:30.00; Finish's fail flags; the position, tolerance and rotation; the tool
        // choice and its target; the trigger scale and toggles; Sound and Voice selections and
        // text; quiz option 1 kept as q2.qiz; and LED 3.
        Assert.Equal("3 2 01:30.00 True True (1.00, 2.00, 3.00) 0.20 (0.00, 90.00, 0.00) 2 (1.00, 1.00, 1.00) (2.00, 2.00, 2.00) True True 1 True 1 Hallo q2.qiz 3 3",
            $"{n[1].time.text} {n[2].inPuts.Count} {n[3].inputTime.text} {n[3].FailAfter} {n[3].alwaysFailToggle.isOn} {n[4].targetPosition} {n[4].toleranceField.text} {n[5].targetRotation} " +
            $"{n[6].drop.value} {F(n[6]).GetValue(n[6])} {n[7].GetTriggerGO().transform.localScale} {n[7].visuals.isOn} {n[7].once.isOn} {n[8].selector.value} " +
            $"{n[8].GetComponentInChildren<Toggle>().isOn} {n[9].selector.value} {n[9].inputField.text} {n[10].quizName} {n[11].ledIndex} {n[11].drop.value}");
    }
}
