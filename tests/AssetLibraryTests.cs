using System.Reflection;
using B83.Win32;
using GILES;
using GILES.Interface;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.EngineHost;
using static UnityEngine.Object;

// J10-J12 in the editor scene: asset library, models, help and quiz files, popups.
public class AssetLibraryTests : EngineTest
{
    pb_PrefabBrowser browser;
    PopupManager popup;
    YesNoPopupManager yesNo;
    const string Stl = "solid s\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid s\n";

    static T Add<T>(string n, Transform p = null) where T : Component => Make(n, p, typeof(T)).GetComponent<T>();
    static void Set(object o, string f, object v) => o.GetType().GetField(f, (BindingFlags)52).SetValue(o, v);
    static T Get<T>(object o, string f) => (T)o.GetType().GetField(f, (BindingFlags)52).GetValue(o);
    static pb_PrefabBrowserItemButton[] Items(GameObject g) => g.GetComponentsInChildren<pb_PrefabBrowserItemButton>();
    static string[] Names(GameObject g) => Items(g).Select(b => b.asset.name).ToArray();
    static byte[] Bytes(string s) => System.Text.Encoding.UTF8.GetBytes(s);
    static string B64(string s) => Convert.ToBase64String(Bytes(s));
    static void Choose(string f) => pb_ModalWindow.instance.content.GetComponent<pb_FileDialog>().Choose(f);

    /// <summary>
    /// Builds the editor scene's managers, then gives them 30 frames to start before a test acts on
    /// them.
    /// </summary>
    void Editor()
    {
        Add<Localization_SOURCE>("Texts");
        popup = Add<PopupManager>("Popup");
        (popup.titleUi, popup.textUi, popup.popupWindow) = (Add<Text>("T"), Add<Text>("X"), Make("W"));
        yesNo = Add<YesNoPopupManager>("YesNo");
        // The field name picks the type: names ending in "Ui" get a Text, yesButton and noButton
        // get a Button, popupWindow a plain object.
        foreach (var f in "titleUi textUi yesButton noButton popupWindow".Split())
            Set(yesNo, f, f.EndsWith("Ui") ? Add<Text>(f) : f.EndsWith("n") ? Add<Button>(f) : Make(f));
        var loading = Add<LoadingManager>("Loading");
        (loading.onTimeOut, loading.onCompleated, loading.onDelayedCompleated) = (new(), new(), new());
        Add<ReferenceSaver>("ReferenceHelpUI");
        Make("RuntimeTriLibLoader", null, typeof(RuntimeTriLibLoader), typeof(RuntimeCADLoader));
        // This Cube shows up in the Unknown panel, next to the dropped Chair.
        RegisterResource("Level Editor Prefabs/Cube", Make("Cube"));
        Add<FileDragAndDrop>("Files").prefabBrowser = browser = Add<pb_PrefabBrowser>("Browser");
        foreach (var p in "Models Videos Pictures Sounds Helps Unknown".Split())
            Set(browser, p, Make(p, browser.transform, typeof(RectTransform)));
        browser.PrefabBrowserDeleteButton = Make("Delete", null, typeof(ResourceDeleter));
        browser.scrollbar = Add<Scrollbar>("Bar");
        Step(30);
    }

    // Dropped files, named as Windows names them: "in\name" and "in/name" are one file here too.
    void Drop(params (string name, string data)[] files)
    {
        string dir = Directory.CreateDirectory(DataPath + "/in").FullName;
        foreach (var f in files) File.WriteAllText(dir + "/" + f.name, f.data);
        UnityDragAndDropHook.Drop(files.Select(f => File.CreateSymbolicLink(dir + "\\" + f.name, dir + "/" + f.name).FullName).ToList(), new POINT(9, 9));
        Step(120);
    }

    /// <summary>
    /// Relative paths are sorted so the asserts do not depend on the file system's listing order.
    /// </summary>
    string Stored() => string.Join(" ", Directory.GetFiles(StreamingPath, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(StreamingPath, f)).Order());

    string[] Search(string v)
    {
        browser.SearchFilter(v);
        // The filter needs a few frames to rebuild the item list.
        Step(3);
        return Names(browser.gameObject);
    }

    [Fact]
    public void DroppedFilesLandInStreamingAssetsAndPanels()
    {
        Editor();
        // Switched off and on again, the loader still takes each drop once.
        FileDragAndDrop.instance.enabled = false;
        FileDragAndDrop.instance.enabled = true;
        // The tag file below keys its tags by this full path, and the Pictures item must report
        // the same path.
        string picture = StreamingPath + "/pictures/photo.png";
        // The gtag line is base64(path);base64(tags), so photo.png carries the tag "Beach" and
        // Search("beach") finds it by tag, not by name.
        Drop(("t.gtag", B64(picture) + ";" + B64("Beach\n") + "\n"), ("photo.png", "p"), ("clip.mp4", "v"), ("beep.wav", "s"), ("box.stl", Stl),
            ("note.hlp", "1:0:0:1:0:0:1:1:\nHi"), ("q.qiz", "q"));
        // The asset bundle's content names a prefab, which gives the Chair item; doc.xyz has no
        // panel and raises the popup checked below.
        Drop(("c.assetbundle", "Assets/Chair.prefab"), ("doc.xyz", "x"));
        // The gtag, assetbundle and xyz files are not stored; the quiz goes to the "quizes"
        // folder.
        Assert.Equal("helps/note.hlp models/box.stl pictures/photo.png quizes/q.qiz sounds/beep.wav videos/clip.mp4", Stored());
        // Panels are read in a fixed order: Pictures, Videos, Helps, then Unknown with Cube before
        // Chair.
        Assert.Equal("photo.png clip.mp4 note.hlp Cube Chair", string.Join(" ", new[] { browser.Pictures, browser.Videos, browser.Helps, browser.Unknown }.SelectMany(Names)));
        var model = Items(browser.Models).Single().asset;
        Assert.True(model.GetComponent<MeshCollider>().convex && model.GetComponent<RenameObject>() && model.GetComponent<TagCloud>());
        Assert.Equal(new[] { picture, StreamingPath + "/helps/note.hlp" }, new[] { browser.Pictures, browser.Helps }.Select(p => Items(p)[0].fullFilePath));
        Assert.Equal(("Unsupported file", true), (popup.titleUi.text, popup.popupWindow.activeSelf));
        Assert.Equal(new[] { "photo.png" }, Search("beach"));
        // Search ignores case: "CLIP" matches clip.mp4.
        Assert.Equal(new[] { "clip.mp4" }, Search("CLIP"));
    }

    [Fact]
    public void TagsPersistAndDeletedAssetsGo()
    {
        Editor();
        Drop(("photo.png", "p"));
        var props = Add<PropertiesHelper>("Props");
        (props.propertiesWindow, props.tagCloud, props.inputPrefab) = (Make("Window"), Make("Tags"), Make("Input", null, typeof(TagInput)));
        // AddNew becomes a child of the tag cloud, because that is the parent of the Label made
        // under it.
        props.addnewButton = Make("AddNew", Make("Label", props.tagCloud.transform).transform.parent);
        Add<Text>("Name", (props.tagPrefab = Make("Tag", null, typeof(LayoutElement), typeof(RemoveTagButton))).transform);
        (props.preview, props.fileName, props.fileType) = (Add<pb_PrefabBrowserItemButton>("Preview"), Add<Text>("Name"), Add<Text>("Type"));
        props.preview.previewImg = Add<RawImage>("Image");
        Items(browser.Pictures)[0].onClick.Invoke();
        foreach (var tag in new[] { "sunset", "sea" })
        {
            props.AddNewTag();
            props.tagCloud.GetComponentInChildren<TagInput>().OnEndEdit(tag);
            Step();
        }
        // Removing "sea" must update both the .tag file and the global tag manager.
        props.tagCloud.GetComponentsInChildren<RemoveTagButton>().Single(t => t.name == "sea").RemoveThis();
        Assert.Equal(new[] { "sunset" }, File.ReadAllLines(StreamingPath + "/pictures/photo.png.tag"));
        Assert.Equal(new[] { "sunset" }, GlobalTagManager.instance.GetTags(StreamingPath + "/pictures/photo.png"));

        EngineHost.Reset();
        (Application.persistentDataPath, Application.streamingAssetsPath) = (DataPath, StreamingPath);
        Editor();
        Drop(("clip.mp4", "v"));
        FileDragAndDrop.instance.OnFileData(new byte[1], "pic.png", "");
        // The tag survived the reset and is found by search; the asset name ends with the stored
        // path.
        Assert.EndsWith("/pictures/photo.png", Search("sunset").Single());
        // An empty filter lists every item again, so both files can be found for deletion.
        Search("");
        foreach (var name in new[] { "photo.png", "pic.png" })
        {
            Items(browser.gameObject).Single(b => b.asset.name.EndsWith(name)).GetComponentInChildren<ResourceDeleter>().Delete();
            Assert.StartsWith("Do you really", Get<Text>(yesNo, "textUi").text);
            Get<Button>(yesNo, "yesButton").onClick.Invoke();
            Step(3);
            Assert.DoesNotContain(Names(browser.gameObject), e => e.EndsWith(name));
        }
        Drop(("c.assetbundle", "Assets/Chair.prefab"));
        // "c" matches clip.mp4, Cube and Chair regardless of case.
        Assert.Equal(new[] { "clip.mp4", "Cube", "Chair" }, Search("c"));
        // Deleting photo.png leaves its .tag file on disk.
        Assert.Equal("pictures/photo.png.tag videos/clip.mp4", Stored());
    }

    [Fact]
    public void CadLoaderBuildsMeshOrWarnsAndZipperRoundTrips()
    {
        Editor();
        var cad = FindObjectOfType<RuntimeCADLoader>();
        cad.LoadUploadedModel(Bytes(Stl), "box.stl");
        Assert.True(pb_Scene.instance.transform.Find("UploadedModel").GetComponent<Positioner>());
        // A file the loader cannot read gives the "Invalid model" popup instead of a model.
        cad.LoadUploadedModel(new byte[1], "part.step");
        Assert.Equal("Invalid model", popup.titleUi.text);

        string file = DataPath + "/box.stl";
        File.WriteAllText(file, Stl);
        Zipper.instance.Compress(file);
        // The original is deleted so that only Decompress can bring it back.
        File.Delete(file);
        Zipper.instance.Decompress(file + ".zip");
        Assert.Equal(Stl, File.ReadAllText(file));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void ModelEditorSavesOrCancelsVertexEdits(bool save)
    {
        string cms = DataPath + "/cms";
        File.WriteAllText(Directory.CreateDirectory(cms + "/uploads").FullName + "/box.stl", Stl);
        File.WriteAllText(cms + "/state.json", "{\"files\":[{\"id\":1,\"fileName\":\"box.stl\",\"fileSavedName\":\"box.stl\"}],\"nextId\":2}");
        var server = StandIns.CmsServer.Start(0, cms);
        Editor();
        // Course files, as the CMS load hands them on.
        FileDragAndDrop.instance.OnFileData(Bytes(Stl), "box.stl", "");
        FileDragAndDrop.instance.OnFileData(Bytes("1:0:0:1:0:0:1:1:\nHi"), "n.hlp", "");
        Add<NetworkManager>("Net");
        var editor = Add<ModelEditorLogicManager>("ModelEditor");
        var canvases = Add<CanvasManager>("Canvases");
        (canvases.mainCanvas, canvases.otherCanvases) = (Make("Main"), new[] { Make("Editor") });
        var cam = Add<Camera>("Camera");
        cam.tag = "MainCamera";
        // The camera sits above the model and looks straight down, so world points on the y = 0
        // plane map to screen points for the drag.
        cam.transform.SetPositionAndRotation(new Vector3(0.5f, 3, 0.5f), Quaternion.Euler(90, 0, 0));
        HttpCookie.SetCookie("modelURL", "box.stl");
        HttpCookie.SetCookie("baseURL", server.Url);
        Make("Loader").AddComponent<WebGLModelLoader>().modelEditor = true;
        Assert.True(RunUntil(() => { Thread.Sleep(2); return editor.currentModel; }, 5000));
        server.Stop();
        Step(2);
        // Press on vertex 1 at (1, 0, 0), drag it to z = 1.5, then release at z = -1. The asserts
        // expect 1.5, so the releasing frame does not move the vertex.
        foreach (var z in new[] { 0, 1.5f, -1 })
        {
            SetMouse(cam.WorldToScreenPoint(new Vector3(1, 0, z)));
            if (z == 0) PressMouse(0); else if (z < 0) ReleaseMouse(0);
            Step();
        }
        // Clears any .mod file left in the working directory, so the assert reads only what this
        // run wrote.
        File.Delete("box.stl.mod");
        if (save) editor.Save(); else editor.Cancel();
        Step(30);
        Assert.True(!editor.currentModel && canvases.mainCanvas.activeSelf);
        // Save keeps the original and adds an edited clone. Cancel leaves only the original.
        Assert.Equal(save ? "box.stl (1.00, 0.00, 0.00) box.stl(Clone) (1.00, 0.00, 1.50)" : "box.stl (1.00, 0.00, 0.00)",
            string.Join(" ", Items(browser.Models).Select(b => b.asset).Select(m => m.name + " " + m.GetComponent<MeshFilter>().sharedMesh.vertices[1])));
        string mod = File.Exists("box.stl.mod") ? File.ReadAllText("box.stl.mod") : null;
        File.Delete("box.stl.mod");
        // The .mod line is the vertex index, then x;y;z with four decimals.
        Assert.Equal(save ? "1;1.0000;0.0000;1.5000;\n" : null, mod);
    }

    TMP_InputField Field(string text)
    {
        var field = Make("Field", null, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        field.textComponent = Add<TextMeshPro>("Label");
        field.text = text;
        return field;
    }

    [Fact]
    public void HelpFileSavesAndLoadsBackIntoTheField()
    {
        Editor();
        var save = Add<SaveHelpButton>("SaveHelp");
        (save.dialogPrefab, save.inField) = (Add<pb_FileDialog>("Dialog"), Field("Press <b>start</b>"));
        (save.inField.textComponent.color, save.inField.GetComponent<Image>().color) = (new Color(0.5f, 0.25f, 0, 1), new Color(0, 0, 1, 0.5f));
        save.OpenSavePanel();
        Choose("tip");
        Step(30);
        Assert.False(LoadingManager.instance.isLoading);
        // The header holds text colour then background colour as r:g:b:a, e.g. (0.5, 0.25, 0, 1)
        // and (0, 0, 1, 0.5) give "0.5:0.25:0:1:0:0:1:0.5:". Choosing "tip" gets the .hlp
        // extension added.
        Assert.Equal("0.5:0.25:0:1:0:0:1:0.5:\nPress <b>start</b>", File.ReadAllText(StreamingPath + "/tip.hlp"));

        var load = Add<LoadHelpButton>("LoadHelp");
        (load.dialogPrefab, load.inField) = (save.dialogPrefab, Field(""));
        load.OpenLoadPanel();
        Choose("tip.hlp");
        var (a, b) = (save.inField, load.inField);
        Assert.Equal((a.text, a.textComponent.color, a.GetComponent<Image>().color), (b.text, b.textComponent.color, b.GetComponent<Image>().color));
    }

    [Fact]
    public void QuizFileFillsTheQuizUi()
    {
        var quiz = Add<LoadQuizButton>("LoadQuiz");
        quiz.dialogPrefab = Add<pb_FileDialog>("Dialog");
        // Two-letter names (Ta to Td) are the answer toggles; the rest are input fields.
        foreach (var f in "Q A B C D timeout Ta Tb Tc Td".Split()) Set(quiz, f, f.Length == 2 ? Add<Toggle>(f) : Add<InputField>(f));
        (quiz.type = Add<Dropdown>("Type")).options.AddRange(new Dropdown.OptionData[] { new("one"), new("many") });
        // The quiz file is the type index, four True/False answer flags, then base64 lines for the
        // question, four answers and the timeout.
        File.WriteAllText(StreamingPath + "/q.qiz", "1\nFalse\nTrue\nTrue\nFalse\n" + string.Join("\n", new[] { "Which?", "a", "b", "c", "", "20" }.Select(B64)));
        quiz.OpenLoadPanel();
        Choose("q.qiz");
        Assert.Equal((1, false, true, true, false), (quiz.type.value, quiz.Ta.isOn, quiz.Tb.isOn, quiz.Tc.isOn, quiz.Td.isOn));
        // The double space is answer D, which stays empty.
        Assert.Equal("Which? a b c  20", string.Join(" ", new[] { quiz.Q, quiz.A, quiz.B, quiz.C, quiz.D, quiz.timeout }.Select(f => f.text)));
    }

    [Theory, InlineData("b", "Bold"), InlineData("i", "Italic"), InlineData("u", "Underline")]
    public void TextEditorWrapsAndUnwrapsTheSelection(string tag, string button)
    {
        var editor = Add<TextEditorHelper>("TextEditor");
        var field = editor.inField = Field("Hello world");
        (field.selectionStringAnchorPosition, field.selectionStringFocusPosition) = (11, 6);
        editor.SendMessage("BUTTON_" + button);
        Assert.Equal($"Hello <{tag}>world</{tag}>", field.text);
        (field.selectionStringAnchorPosition, field.selectionStringFocusPosition) = (9, 14);
        editor.SendMessage("BUTTON_" + button);
        Assert.Equal("Hello world", field.textComponent.text);
    }

    [Fact]
    public void PopupsShowAnswerAndHide()
    {
        Editor();
        string answer = "";
        yesNo.InvokeOnNo(() => answer += "no");
        Get<Button>(yesNo, "noButton").onClick.Invoke();

        var vr = Add<VRPopupManager>("VRPopup");
        Set(vr, "popupWindow", Make("W"));
        vr.ShowPopup();
        vr.HideAfter(1);
        // Time.time > 1 checks that HideAfter(1) did not hide the window early.
        Assert.True(RunUntil(() => !Get<GameObject>(vr, "popupWindow").activeSelf, 70) && Time.time > 1);

        LoadingManager.instance.onTimeOut.AddListener(() => answer += " timeout");
        Set(LoadingManager.instance, "loadingImg", Add<RectTransform>("Spinner"));
        // The editor's load has ended, so no timeout follows it; each later load that hangs raises one.
        Step(60 * 11);
        LoadingManager.instance.ShowWindow();
        // No timeout has fired after 60*9 steps; 60*2 more raise the first one.
        Step(60 * 9);
        Assert.Equal("no", answer);
        Step(60 * 2);
        LoadingManager.instance.HideWindow();
        // Hiding and showing again restarts the wait, so a second timeout follows.
        LoadingManager.instance.ShowWindow();
        Step(60 * 11);

        var monitor = Add<VRMonitorPopupManager>("Monitor");
        monitor.onMonitorClicked = new();
        monitor.onMonitorClicked.AddListener(() => answer += " click");
        Make("Screen", null, typeof(BoxCollider), typeof(VRMonitorTriggerHelper)).GetComponent<BoxCollider>().isTrigger = true;
        Make("Ball", null, typeof(BoxCollider), typeof(Rigidbody));
        // Ball and Finger both have colliders and rigidbodies, yet only one click is expected: the
        // Finger is the one under a HackedHand.
        Make("Finger", Make("Hand", null, typeof(HackedHand)).transform, typeof(BoxCollider), typeof(Rigidbody));
        Step(5);
        Assert.Equal("no timeout timeout click", answer);
    }
}
