/*
 * Checks how levels are saved, loaded and replayed, and the editor tools that act on them. Tests
 * cover the load menus, the table settings file, object hashes, parts placed from remote JSON, the
 * panorama picture, the conveyor belt and drops from the prefab browser. Each test builds only the
 * components it needs with Make and Add and drives them with EngineHost steps. Most then check
 * their state by saving through pb_Scene.SaveLevel, changing it, and loading it back with
 * LoadLevel. StartNode, Graph and Level share the setup of a one-node scenario and a saved level
 * file holding a crate.
 */
using System.Runtime.Serialization.Formatters.Binary;
using GILES;
using GILES.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using UT = UserManager.UserType;

// Levels and the editor scene (J13), behind the licence window.
public class LevelsTests : EngineTest
{
    // The start node prefab (inactive).
    static GameObject StartNode()
    {
        // An inactive parent keeps the prefab itself from running as a scene object.
        var go = Make("StartAction", Make("Prefabs").transform, typeof(StartAction));
        go.transform.parent.gameObject.SetActive(false);
        // The Start node's single output port, which the controller needs to connect from.
        go.GetComponent<StartAction>().outPuts = new() { Make("out", go.transform) };
        return go;
    }

    static Controller Graph(GameObject prefab)
    {
        var ui = Make("UI", null, typeof(RectTransform));
        // The fields are set before Awake. The UI object serves as both the node parent and,
        // through its CanvasGroup, the stage window, and the only prefab is the one passed in
        // (null in the WebGL test).
        return Add<Controller>("Controller", c => (c.UIParent, c.StageWindow, c.actionPrefabs) = (ui, ui.AddComponent<CanvasGroup>(), new() { prefab }));
    }

    // A level file with a crate and a one-node scenario.
    string Level()
    {
        var node = StartNode();
        Graph(node).AddAction(node);
        EngineHost.Step();
        // The crate goes under pb_Scene's root so the saved level includes it at (1, 2, 3).
        Make("Crate", pb_Scene.instance.transform).transform.localPosition = new Vector3(1, 2, 3);
        // The file name sets what the test expects later: level name stage1 and training name
        // stage1.json.
        string file = Path.Combine(DataPath, "stage1.json");
        File.WriteAllText(file, pb_Scene.SaveLevel());
        return file;
    }

    static GameObject Crate() => GameObject.Find("pb_Scene/Crate");

    [Theory]
    [InlineData(UT.User)]
    [InlineData(UT.Admin)]
    public void MenuOpensALevelInSceneOneWhichAutoStartsAndReplays(UT access)
    {
        // The user as the login leaves it.
        string db = Path.Combine(DataPath, "Database.bin");
        // The user starts with no trainings, both in memory and in Database.bin.
        var user = new UserManager.User { Username = "anna", Access = access, trainings = new() };
        using (var fs = File.Create(db))
            new BinaryFormatter().Serialize(fs, new List<UserManager.User> { user });
        Add<SavedUser>("SavedUser").currentUser = user;
        // Re-reads the file on each call, so the waits below see what the game has written since.
        List<UserManager.Training> Trainings() { using var fs = File.OpenRead(db); return ((List<UserManager.User>)new BinaryFormatter().Deserialize(fs))[0].trainings; }
        string file = Level();
        int builds = 0;
        GameObject admin = null;
        LevelEditorOnLoaded editor = null;
        // Scene 1's builder counts its runs: the load needs one build and the replay a second.
        EngineHost.RegisterScene(1, "Editor", () =>
        {
            builds++;
            Graph(StartNode());
            Make("Player");
            admin = Make("AdminPanel");
            // hideFromUser lists the admin panel, which must stay active only for access other
            // than User.
            editor = Add<LevelEditorOnLoaded>("Editor", e => { e.hideFromUser = new[] { admin }; e.AutoStartStages = true; });
        });
        var menu = Add<MenuLoadScene>("Menu", m => m.dialogPrefab = Make("Dialog").AddComponent<pb_FileDialog>());
        menu.OpenLoadPanel();
        pb_ModalWindow.instance.content.GetComponent<pb_FileDialog>().Choose(file);

        // The auto-started one-node scenario must finish and be recorded as a training within 30
        // steps.
        Assert.True(EngineHost.RunUntil(() => Trainings().Count == 1, 30));
        Assert.Equal((1, "stage1", "stage1.json"), (builds, pb_Scene.instance.currentLevelName, Trainings()[0].Name));
        Assert.Equal(new Vector3(1, 2, 3), Crate().transform.localPosition);
        Assert.Equal(access != UT.User, admin.activeSelf);

        editor.StartCoroutine(editor.Replay());
        Assert.True(EngineHost.RunUntil(() => Trainings().Count == 2, 60));
        // The replay built the scene a second time, yet pb_Scene's root holds one child, so the
        // level objects were replaced, not added to.
        Assert.Equal((2, 1), (builds, pb_Scene.instance.transform.childCount));
    }

    [Fact]
    public void WebGLMenuLoadsOnlyAJsonLevel()
    {
        string file = Level();
        File.Copy(file, file + ".txt");
        int builds = 0;
        EngineHost.RegisterScene(1, "Editor", () => { builds++; Graph(null); Make("Editor", null, typeof(LevelEditorOnLoaded)); });
        var dialog = Make("Selector").AddComponent<pb_FileDialog>();
        Add<MenuLoadSceneWebGL>("Menu", m => m.selectorWindow = dialog).OpenLoadPanel();

        // A file ending in .txt is refused: five steps pass with no scene build, and only the
        // .json file then loads.
        dialog.Choose(file + ".txt");
        EngineHost.Step(5);
        Assert.Equal(0, builds);
        dialog.Choose(file);
        Assert.True(EngineHost.RunUntil(() => builds == 1 && Crate() != null, 30));
    }

    // An older tableSettings.ini: the first n of its 19 lines (0: no file).
    [Theory]
    [InlineData(19)]
    [InlineData(12)]
    [InlineData(0)]
    public void TableSettingsLoadTheirLeadingFieldsAndSaveOnDeselection(int n)
    {
        string ini = Path.Combine(DataPath, "tableSettings.ini");
        if (n > 0) File.WriteAllText(ini, string.Join("\n", "1 0 2 0 90 0 False 0.5 1 0 0 45 0 3 1 3 0 180 0".Split(' ').Take(n)));
        var player = Make("Player").transform;
        var top = Make("Top", Make("Visual", player).transform, typeof(MeshRenderer));
        var menu = Make("Menu");
        var table = Add<TablePositionSetter>("Table", t => (t.irisVisual, t.startButton, t.replayPoi, t.quizPanel, t.visualToggle, t.hide)
            = (top.transform.parent, Make("Start", player), Make("Replay", player), Make("Quiz").transform, Make("Toggle").AddComponent<Toggle>(), new[] { menu }));
        EngineHost.Step(20);

        Assert.Equal(n > 5 ? new Vector3(1, 0, 2) : Vector3.zero, player.position);
        Assert.Equal(n < 7, top.activeSelf);
        Assert.Equal(n > 12 ? new Vector3(0.5f, 1, 0) : Vector3.zero, table.replayPoi.transform.localPosition);
        Assert.Equal(n > 18 ? new Vector3(3, 1, 3) : Vector3.zero, table.quizPanel.position);
        // SetPosition hides the menus in hide. Clearing the GILES selection brings them back and
        // writes a full 19-line file, whose first line is the player's new x written as 5.00000.
        table.SetPosition();
        Assert.False(menu.activeSelf);
        player.position = new Vector3(5, 0, 0);
        pb_Selection.Clear();
        Assert.True(menu.activeSelf);
        Assert.Equal((19, "5.00000"), (File.ReadAllLines(ini).Length, File.ReadLines(ini).First()));
    }

    [Fact]
    public void EditorToolsDriveTheGilesSelectionAndScene()
    {
        var popup = Add<PopupManager>("Popup", p => (p.titleUi, p.textUi, p.popupWindow) = (Make("T").AddComponent<Text>(), Make("X").AddComponent<Text>(), Make("W")));
        Make("Texts").AddComponent<Localization_SOURCE>();
        var poi = Make("POI");
        Make("Anchor", poi.transform);
        poi.SetActive(false);
        var spawner = Add<SpawningPOI>("Spawner", s => s.POIPrefab = poi);
        spawner.gameObject.AddComponent<pb_PrefabBrowserItemButton>();
        EngineHost.Step();
        // Spawn arms the spawner: a popup asks for the point to be placed, and the new POI is
        // selected with its Anchor child as SpawnParent.
        spawner.Spawn();
        EngineHost.Step();
        Assert.True(spawner.NextSpawnIsPOI);
        Assert.StartsWith("Place the new point of interest", popup.textUi.text);
        Assert.Same(pb_Selection.activeGameObject.transform.GetChild(0), spawner.SpawnParent);
        var entry = Make("Entry", null, typeof(pb_PrefabBrowserItemButton)).GetComponent<pb_PrefabBrowserItemButton>();
        entry.asset = Make("Pump");
        // The next browser item is instantiated under that anchor, and the flag clears, so one
        // item follows each Spawn.
        entry.Instantiate();
        Assert.Same(spawner.SpawnParent, pb_Selection.activeGameObject.transform.parent);
        Assert.False(spawner.NextSpawnIsPOI);

        var wrench = Make("Wrench");
        var tools = Add<ToolPositioner>("Tools", t => t.tools = new[] { wrench });
        tools.EditToolPositions();
        Assert.Null(pb_Selection.activeGameObject);
        wrench.transform.position = Vector3.one;
        // The wrench position is taken into the level, and loading the saved level puts it back at
        // (1, 1, 1) after it was moved.
        tools.EditToolPositions();
        string level = pb_Scene.SaveLevel();
        wrench.transform.position = Vector3.zero;
        pb_Scene.LoadLevel(level, true);
        Assert.Equal(Vector3.one, wrench.transform.position);

        Make("Env", null, typeof(EnviromentEditorToggle)).GetComponent<EnviromentEditorToggle>().ToggleEdit();
        Assert.True(pb_Scene.instance.editingEnvironment);

        var stages = Make("StageButton", null, typeof(Button), typeof(pb_StageManagerButton)).GetComponent<pb_StageManagerButton>();
        var window = stages.window = Make("Stages").AddComponent<CanvasGroup>();
        window.alpha = 0;
        var button = stages.GetComponent<Button>();
        // The first toggle shows and enables the window and makes the button opaque. The second
        // hides it and dims the button to 0.2 alpha.
        stages.ToggleWindow();
        Assert.Equal((1f, true, 1f), (window.alpha, window.blocksRaycasts, button.colors.normalColor.a));
        stages.ToggleWindow();
        Assert.Equal((0f, false, 0.2f), (window.alpha, window.interactable, button.colors.normalColor.a));
    }

    static HashHolder[] Twins()
    {
        var parent = Make("Table").transform;
        // Two objects with the same name under the same parent, which must still hash differently.
        return new[] { 1, 2 }.Select(_ => Make("Bolt", parent, typeof(HashHolder)).GetComponent<HashHolder>()).ToArray();
    }

    [Fact]
    public void HashesAreStableUniqueAndFindTheirObjects()
    {
        var twins = Twins();
        var hm = HashingManager.instance;
        string a = twins[0].Hash, b = twins[1].Hash;
        Assert.Matches("^[0-9A-F]{64}$", a);
        Assert.NotEqual(a, b);
        Assert.Equal(a, hm.GetHash4GameObject(twins[0].gameObject, true));
        Assert.Same(twins[1].gameObject, hm.GetGOFromHash(b));
        // A hash loaded from a level also finds its object, beside the computed one.
        twins[0].oldLoadedHash = "SAVED";
        Assert.Same(twins[0].gameObject, hm.GetGOFromHash("SAVED"));

        EngineHost.Reset();
        // After a full reset, the same two objects built in the same order get the same two
        // hashes.
        Assert.Equal(new[] { a, b }, Twins().Select(t => t.Hash));
    }

    [Fact]
    public void RemoteDataPlacesPartsAndTheirTargetsByHash()
    {
        var part = Make("Part", Make("Model").transform, typeof(Positioner), typeof(JSONPositioner));
        string hash = part.GetComponent<JSONPositioner>().Hash;
        // The single-quoted scene JSON gives Part a local position, rotation, final pose and
        // tolerances, matched to it by hash. Missing axes read as 0, so localPos becomes (1, 2,
        // 0).
        Add<LoadRemoteData>("Remote", r => r.sceneJson = "{'hash':'root','children':[{'hash':'" + hash + "','localPos':{'x':1,'y':2},'transform':{'rotation':{'w':1}},"
            + "'finalpos':{'x':4},'finalrot':{'y':90},'tolp':0.05,'tolr':5,'children':[]}]}");
        EngineHost.Step(40);

        Assert.Equal(new Vector3(1, 2, 0), part.transform.localPosition);
        var pos = part.GetComponent<Positioner>();
        Assert.Equal((new Vector3(4, 0, 0), new Vector3(0, 90, 0), 0.05f, 5f), (pos.FinalPosition, pos.FinalRotation, pos.TolerancePos, pos.ToleranceRot));
    }

    // A prefab browser item showing its asset's picture.
    static DragAndDropItem Item(GameObject asset)
    {
        var item = Make("Item", null, typeof(DragAndDropItem), typeof(pb_PrefabBrowserItemButton));
        item.GetComponent<pb_PrefabBrowserItemButton>().asset = asset;
        // The item's image copies the asset's texture, or null when the asset has no RawImage.
        Make("Img", item.transform, typeof(RawImage)).GetComponent<RawImage>().texture = asset.GetComponent<RawImage>()?.texture;
        return item.GetComponent<DragAndDropItem>();
    }

    [Fact]
    public void DroppedPictureSetsThePanoramaAndALevelRestoresIt()
    {
        Make("Drop", null, typeof(FileDragAndDrop));
        var pano = Add<PanoramaManager>("Pano", p => p.PreviewImage = Make("Preview").AddComponent<RawImage>());
        pano.gameObject.AddComponent<MeshRenderer>();
        var ar = Add<PanoramaAR>("AR", a => (a.onAr, a.onPanorama) = (new(), new()));
        ar.onPanorama.AddListener(() => pano.SetRotation(90));
        EngineHost.Step();
        var tex = new Texture2D(4, 2);
        // The picture must sit under the "uploaded objects" folder, which is searched for among
        // inactive objects too.
        var sky = Make("sky.png", GameObject.FindObjectsOfType<Transform>(true).First(t => t.name == "uploaded objects"), typeof(RawImage));
        sky.GetComponent<RawImage>().texture = tex;
        var cell = Make("Cell", null, typeof(DragAndDropCell), typeof(OnDraggedEvent)).GetComponent<DragAndDropCell>();

        Assert.False(cell.Drop(Item(sky)));
        // The drop put the texture on the panorama's material and on its preview.
        Assert.Equal((tex, tex), (pano.GetComponent<MeshRenderer>().material.mainTexture, pano.PreviewImage.texture));
        // Entering AR leaves SavedRotation at 0. Leaving it fires onPanorama, which this test
        // wired to set the rotation to 90 before saving.
        ar.OnValueChanged(true);
        Assert.Equal(0f, pano.SavedRotation);
        ar.OnValueChanged(false);
        string level = pb_Scene.SaveLevel();
        pano.ClearImage();
        pano.SetRotation(0);
        pb_Scene.LoadLevel(level, true);
        EngineHost.Step(3);
        // Loading restores both the 90° rotation and the picture after they were cleared.
        Assert.Equal(90f, pano.transform.eulerAngles.y, 3);
        Assert.Same(tex, pano.PreviewImage.texture);
    }

    static ConveyorBeltManager Belt()
    {
        var belt = Add<ConveyorBeltManager>("Belt", b =>
        {
            var c = b.gameObject.AddComponent<BoxCollider>();
            (c.isTrigger, c.size) = (true, new Vector3(10, 1, 10));
            (b.conveyorBelt, b.BeltStart, b.BeltEnd, b.speed, b.SpeedFalloff) = (Make("BeltMesh"), Make("BeltStart"), Make("BeltEnd"), 1, 0.5f);
        });
        belt.gameObject.AddComponent<MeshRenderer>();
        return belt;
    }

    [Fact]
    public void BeltCarriesTouchingBodiesStopsGoesAndRestoresItsSettings()
    {
        var belt = Belt();
        var box = Make("Box", null, typeof(Rigidbody), typeof(BoxCollider));
        box.GetComponent<Rigidbody>().isKinematic = true;
        EngineHost.Step();
        belt.SetStopInterval("1,5");
        belt.SetStopTime("1");
        belt.started = true;
        // Steps the given frames and returns the box's z, tracing how far the belt has carried it.
        float Z(int frames) { EngineHost.Step(frames); return box.transform.position.z; }

        // The box moves during the first 60 frames, rests across a later 30, then moves on by more
        // than 0.3.
        Assert.InRange(Z(60), 0.5f, 1f);
        float stopped = Z(60);
        Assert.Equal(stopped, Z(30));
        Assert.True(Z(90) > stopped + 0.3f);

        belt.conveyorBelt.SetActive(true);
        belt.BeltUsageChanged();
        belt.SetBeltLength(2);
        string level = pb_Scene.SaveLevel();
        belt.SetBeltLength(1);
        belt.SetStopTime("3");
        belt.conveyorBelt.SetActive(false);
        // Belt visibility, length 2 and stop time 1 come back from the level after being changed.
        pb_Scene.LoadLevel(level, true);
        Assert.Equal((true, 2f, 1f), (belt.conveyorBelt.activeSelf, belt.BeltLength, belt.StopTime));
        Assert.Equal(10.085f, belt.BeltEnd.transform.localPosition.z, 4);
    }

    [Fact]
    public void BeltResumesAtItsLoadedSpeedAndAfterAZeroStopTime()
    {
        var belt = Belt();
        EngineHost.Step();
        belt.SetStopInterval("0,5");
        belt.SetStopTime("0,5");
        belt.SetSpeed(2);
        string level = pb_Scene.SaveLevel();
        belt.SetSpeed(1);
        pb_Scene.LoadLevel(level, true);
        belt.started = true;
        // One cycle: speed reaches 0 within 60 steps, then returns to the loaded 2 (not the 1 set
        // before loading) within 90 more.
        bool StopsAndGoes() => EngineHost.RunUntil(() => belt.speed == 0, 60) && EngineHost.RunUntil(() => belt.speed == 2, 90);

        Assert.True(StopsAndGoes());
        // With a stop time of 0, the belt must still start again.
        belt.SetStopTime("0");
        Assert.True(StopsAndGoes());
    }

    [Fact]
    public void DroppedBrowserItemGoesIntoThePreviewOncePerSecond()
    {
        var cell = Make("Cell", null, typeof(DragAndDropCell));
        bool Drop(GameObject a) => cell.GetComponent<DragAndDropCell>().Drop(Item(a));
        var preview = cell.AddComponent<GameObjectPreview>();
        preview.previewImage = Make("Img").AddComponent<RawImage>();
        // The preview starts disabled, and an accepted drop enables it.
        preview.enabled = false;
        var dropped = cell.AddComponent<ObjectDroppedEvent>();
        dropped.NameText = Make("Name").AddComponent<Text>();
        GameObject valve = Make("Valve"), pump = Make("Pump");

        Assert.False(Drop(valve));
        // A drop names the item, hands it to the preview and renders a preview texture.
        Assert.Equal(("Valve", valve, true), (dropped.NameText.text, preview.asset, preview.enabled));
        Assert.NotNull(preview.previewImage.texture);
        EngineHost.Step(30);
        // A drop 30 steps after the first is ignored; after 40 more steps the same drop goes
        // through.
        Drop(pump);
        Assert.Equal("Valve", dropped.NameText.text);
        EngineHost.Step(40);
        Drop(pump);
        Assert.Equal(("Pump", pump), (dropped.NameText.text, preview.asset));
    }
}
