using System.Collections;
using System.Diagnostics;
using System.Text;
using GILES.Interface;
using StandIns;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// J09: NetworkManager's coroutines against the CMS stand-in on a free loopback port, frame by frame.
public class CmsClientTests : EngineTest
{
    /// <summary>
    /// Each test gets its own data folder, deleted in Dispose.
    /// </summary>
    readonly string cmsData = Directory.CreateTempSubdirectory("cms").FullName;
    readonly CmsServer cms;
    readonly CmsServer.User admin;
    NetworkManager net;

    public CmsClientTests()
    {
        cms = CmsServer.Start(0, cmsData);
        admin = cms.AddUser("admin@cms.test", "Admin", "secret", 1);
        // Clears login cookies so no token from an earlier test reaches the new manager.
        HttpCookie.SetCookie("token", "");
        HttpCookie.SetCookie("userId", "");
        net = NewManager();
    }

    NetworkManager NewManager()
    {
        var nm = Make("NetworkManager", null, typeof(NetworkManager)).GetComponent<NetworkManager>();
        nm.url = cms.Url;
        return nm;
    }

    /// <summary>
    /// Steps the engine for up to 20 s. On failure, the engine log becomes the assert message. The
    /// sleep gives the server thread time to answer.
    /// </summary>
    static void Until(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 20000)
        {
            EngineHost.Step();
            Thread.Sleep(1);
        }
        Assert.True(done(), string.Join("\n", EngineHost.Log));
    }

    /// <summary>
    /// Yielding the job waits for it as a nested coroutine, so end runs only once the job is
    /// finished.
    /// </summary>
    static IEnumerator Then(IEnumerator job, Action end)
    {
        yield return job;
        end();
    }

    void Run(IEnumerator job)
    {
        bool done = false;
        net.StartCoroutine(Then(job, () => done = true));
        Until(() => done);
    }

    UserManager.WSLogin LogIn(string email = "admin@cms.test", string password = "secret")
    {
        UserManager.WSLogin login = default;
        Run(net.Login(email, password, l => login = l, e => throw new Exception(e)));
        return login;
    }

    NetworkManager.WSCourse NewCourse(string name)
    {
        NetworkManager.WSCourse course = default;
        Run(net.CreateCurse(name, c => course = c, e => throw new Exception(e)));
        return course;
    }

    NetworkManager.WSFile[] Files()
    {
        NetworkManager.WSFile[] files = null;
        Run(net.GetAllFilesForThisCourse(f => files = f.files, e => throw new Exception(e)));
        return files;
    }

    void Upload(string name, string data) =>
        Run(net.UploadFileToCurrent(Encoding.UTF8.GetBytes(data), name, () => { }, () => throw new Exception(name)));

    // The editor scene's file loader, loading window and popup; returns the loader's "uploaded objects" parent.
    Transform EditorScene(out PopupManager popup)
    {
        Make("FileDragAndDrop", null, typeof(FileDragAndDrop));
        popup = Make("PopupManager", null, typeof(PopupManager)).GetComponent<PopupManager>();
        popup.titleUi = Make("Title", popup.transform, typeof(Text)).GetComponent<Text>();
        popup.textUi = Make("Text", popup.transform, typeof(Text)).GetComponent<Text>();
        popup.popupWindow = Make("Window", popup.transform);
        popup.popupWindow.SetActive(false);
        var loading = Make("LoadingManager", null, typeof(LoadingManager)).GetComponent<LoadingManager>();
        loading.onCompleated = new UnityEvent();
        loading.onDelayedCompleated = new UnityEvent();
        EngineHost.Step();
        return SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "uploaded objects").transform;
    }

    [Fact]
    public void LoginKeepsTokenInCookieQrLoginsAndWrongPasswordFails()
    {
        var login = LogIn();
        Assert.Equal("Admin", login.user.group.name);
        // The cookie keeps the space after "Bearer" URL-encoded as %20.
        Assert.Equal("Bearer%20" + login.accessToken, HttpCookie.GetCookie("token"));
        Assert.Equal(admin.id.ToString(), HttpCookie.GetCookie("userId"));

        string failure = null;
        Run(net.Login("admin@cms.test", "wrong", l => throw new Exception("accepted"), e => failure = e));
        Assert.Contains("401", failure);

        var worker = cms.AddUser("worker@cms.test", "Worker", "pw", 3);
        UserManager.WSLogin qr = default;
        Run(net.LoginWithQR(worker.qrcode, l => qr = l, e => throw new Exception(e)));
        Assert.Equal("worker@cms.test", qr.user.email);
        Assert.Equal("Bearer%20" + qr.accessToken, HttpCookie.GetCookie("token"));
    }

    [Fact]
    public void ALaterLoginKeepsItsTokenThroughGetUserById()
    {
        LogIn();
        NewCourse("Welding");
        var worker = cms.AddUser("worker@cms.test", "Worker", "pw", 3);
        LogIn("worker@cms.test", "pw");

        Run(net.GetUserById(worker.id, u => { }, e => throw new Exception(e)));
        NetworkManager.WSCourses mine = default;
        Run(net.GetMyCurses(c => mine = c));
        Assert.Empty(mine.courses);
    }

    [Fact]
    public void TokenFromCookieServesAFreshManager()
    {
        LogIn();
        Object.DestroyImmediate(net.gameObject);
        // A fresh manager has no state of its own, so the user lookup must use the token from the
        // cookie.
        net = NewManager();

        UserManager.WSUser user = default;
        Run(net.GetUserById(admin.id, u => user = u, e => throw new Exception(e)));
        Assert.Equal("admin@cms.test", user.email);
    }

    [Fact]
    public void UsersAddedListedAndFetchedById()
    {
        LogIn();
        UserManager.WSUser added = default;
        Run(net.AddUser("new@cms.test", "New", 2, u => added = u));
        // Group id 2 is named "Maintainer" and group 1 "Admin".
        Assert.Equal("Maintainer", added.group.name);

        UserManager.WSUsers all = default;
        Run(net.GetAllUserWOAdmin(u => all = u));
        // The admin is left out of this list.
        Assert.Equal(new[] { "new@cms.test" }, all.users.Select(u => u.email));

        UserManager.WSUser byId = default;
        Run(net.GetUserById(added.id, u => byId = u, e => throw new Exception(e)));
        Assert.Equal("New", byId.name);
    }

    [Fact]
    public void CourseSavedCompressedReadBackSharedAndDeleted()
    {
        LogIn();
        var course = NewCourse("Welding");
        // Non-ASCII text plus 500 repeated entries make the level compress smaller, which the
        // length check below relies on.
        string level = "{\"objects\":[\"árvíztűrő\"," + string.Join(",", Enumerable.Repeat("1", 500)) + "]}";
        NetworkManager.WSCourse saved = default;
        Run(net.SaveCourse(course.id, level, c => saved = c));
        Assert.Equal(level, saved.data);

        NetworkManager.WSCourses mine = default;
        Run(net.GetMyCurses(c => mine = c));
        Assert.True(mine.courses.Single().data.Length < level.Length);
        // The cache hands the data back decompressed.
        Assert.Equal(level, net.GetDataFromCourseNameInCache("Welding"));

        NetworkManager.WSCourse byId = default;
        Run(net.GetCurseByID(course.id, c => byId = c));
        Assert.Equal(level, byId.data);
        Run(net.SaveCourse2(course.id, "{\"plain\":1}", c => { }));
        Run(net.GetMyCurses(c => mine = c));
        // SaveCourse2 stores the data as given, and the cache returns it unchanged.
        Assert.Equal("{\"plain\":1}", net.GetDataFromIdInCache(course.id.ToString()));

        var a = cms.AddUser("a@cms.test", "A", "pa", 3);
        var b = cms.AddUser("b@cms.test", "B", "pb", 3);
        bool added = false;
        Run(net.AddUsersToCourse(new[] { a.id, b.id }, course.id, () => added = true));
        Assert.True(added);
        LogIn("b@cms.test", "pb");
        Run(net.GetMyCurses(c => mine = c));
        Assert.Equal("Welding", mine.courses.Single().name);

        LogIn();
        bool deleted = false;
        Run(net.DeleteCurseByID(course.id, () => deleted = true));
        Run(net.GetMyCurses(c => mine = c));
        Assert.True(deleted);
        Assert.Empty(mine.courses);
    }

    [Fact]
    public void NewCourseHelperCreatesCourseAndLoadsEditor()
    {
        LogIn();
        bool editorLoaded = false;
        EngineHost.RegisterScene(1, "Editor", () => editorLoaded = true);
        var go = Make("NewCourse", null, typeof(NewCourseHelper), typeof(CanvasGroup));
        var helper = go.GetComponent<NewCourseHelper>();
        helper.coureName = Make("Name", go.transform, typeof(InputField)).GetComponent<InputField>();
        helper.ok = Make("Ok", go.transform, typeof(Button)).GetComponent<Button>();
        helper.cg = go.GetComponent<CanvasGroup>();

        // A name the CMS refuses: the window takes a new try.
        helper.OkClicked();
        Until(() => helper.ok.enabled && helper.cg.interactable);
        helper.coureName.text = "Assembly";
        helper.OkClicked();
        Until(() => editorLoaded);

        Assert.Equal("Assembly", net.selectedLevel.name);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void FilesUploadedListedDownloadedAndDeleted()
    {
        LogIn();
        net.selectedLevel = NewCourse("Files");
        byte[] png = { 137, 80, 78, 71, 1, 2, 3 };
        bool uploaded = false;
        Run(net.UploadFileToCurrent(png, "part.png", () => uploaded = true, () => throw new Exception("upload")));
        Assert.True(uploaded);

        var file = Files().Single();
        Assert.Equal("part.png", file.fileName);
        // A file's URL is the server URL + "uploads/" + its saved name.
        Assert.Equal(cms.Url + "uploads/" + file.fileSavedName, net.WSFileToUrl(file));
        byte[] got = null;
        Run(net.GetFile(file.fileSavedName, bytes => got = bytes));
        Assert.Equal(png, got);

        bool deleted = false;
        Run(net.DeleteFileByName("part.png", () => deleted = true));
        Assert.True(deleted);
        Assert.Empty(Files());
    }

    [Fact]
    public void UploadLevelObjectsSyncsSceneFiles()
    {
        LogIn();
        net.selectedLevel = NewCourse("Level");
        foreach (var (name, data) in new[] { ("kept.png", "old png"), ("help.hlp", "old help"), ("globalTags.gtag", "old tags") })
            Upload(name, data);
        var before = Files();
        var parent = EditorScene(out var popup);
        GlobalTagManager.instance.Save("new.png", new List<string> { "steel" });
        // Files match by name only: the C:\ path replaces help.hlp, and kept.png keeps its old id
        // and content instead of being sent again.
        foreach (var (name, data) in new[] { ("kept.png", "new png"), (@"C:\parts\help.hlp", "new help"), ("new.png", "new") })
        {
            var f = Make(name, parent, typeof(UploadedFile)).GetComponent<UploadedFile>();
            f.fileName = name;
            f.modelData = Encoding.UTF8.GetBytes(data);
        }

        var uploader = Make("Uploader", null, typeof(UploadLevelObjects)).GetComponent<UploadLevelObjects>();
        bool finished = false;
        uploader.onUploaded.AddListener(() => finished = true);
        Run(uploader.UploadAllFiles());

        var after = Files();
        string Content(string name)
        {
            string text = null;
            Run(net.GetFile(after.Single(f => f.fileName == name).fileSavedName, b => text = Encoding.UTF8.GetString(b)));
            return text;
        }
        Assert.Equal(new[] { "globalTags.gtag", "help.hlp", "kept.png", "new.png" }, after.Select(f => f.fileName).OrderBy(n => n, StringComparer.Ordinal));
        Assert.Equal(before.Single(f => f.fileName == "kept.png").id, after.Single(f => f.fileName == "kept.png").id);
        Assert.Equal("old png", Content("kept.png"));
        Assert.Equal("new help", Content("help.hlp"));
        // globalTags.gtag on the server is replaced with the current tag data.
        Assert.Equal(Encoding.UTF8.GetString(GlobalTagManager.instance.GetData()), Content("globalTags.gtag"));
        Assert.True(popup.popupWindow.activeSelf);
        Assert.Equal("Save Successful", popup.titleUi.text);
        Assert.True(finished);
    }

    [Fact]
    public void UploadLevelObjectsReportsAFailedSave()
    {
        LogIn();
        net.selectedLevel = NewCourse("Level");
        Make("Localization", null, typeof(Localization_SOURCE));
        var parent = EditorScene(out var popup);
        var f = Make("new.png", parent, typeof(UploadedFile)).GetComponent<UploadedFile>();
        (f.fileName, f.modelData) = ("new.png", new byte[] { 1 });
        // With the server stopped the save fails, which must give the "Upload error" popup.
        cms.Stop();

        Run(Make("Uploader", null, typeof(UploadLevelObjects)).GetComponent<UploadLevelObjects>().UploadAllFiles());
        Assert.Equal("Upload error", popup.titleUi.text);
    }

    [Fact]
    public void CourseFilesLoadIntoEditorFromServerOrDisk()
    {
        LogIn();
        net.selectedLevel = NewCourse("Open");
        GlobalTagManager.instance.Save("a.qiz", new List<string> { "exam" });
        Upload("globalTags.gtag", Encoding.UTF8.GetString(GlobalTagManager.instance.GetData()));
        // Local tags are emptied, so the "exam" tag can only come from the uploaded gtag file.
        GlobalTagManager.instance.LoadData(new byte[0]);
        Upload("a.qiz", "server a");
        Upload("b.qiz", "server b");
        var parent = EditorScene(out _);
        var browser = Make("PrefabBrowser", null, typeof(pb_PrefabBrowser), typeof(Scrollbar)).GetComponent<pb_PrefabBrowser>();
        browser.scrollbar = browser.GetComponent<Scrollbar>();
        Object.FindObjectOfType<FileDragAndDrop>().prefabBrowser = browser;
        EngineHost.Step();
        // The editor's own first load must end before the course load starts.
        Until(() => !LoadingManager.instance.isLoading);
        // A file on disk named B.qiz still stands in for the server's b.qiz, while a.qiz is
        // downloaded and written to disk.
        File.WriteAllText(Path.Combine(StreamingPath, "quizes", "B.qiz"), "disk b");

        bool loaded = false;
        Run(net.LoadAllFilesForThisCourse(() => loaded = true, e => throw new Exception(e)));

        var scene = parent.GetComponentsInChildren<UploadedFile>(true).ToDictionary(f => f.fileName, f => Encoding.UTF8.GetString(f.modelData));
        Assert.True(loaded);
        Assert.Equal(new Dictionary<string, string> { ["a.qiz"] = "server a", ["b.qiz"] = "disk b" }, scene);
        Assert.Equal("exam", GlobalTagManager.instance.GetTags("a.qiz")[0]);
        Assert.Equal("server a", File.ReadAllText(Path.Combine(StreamingPath, "quizes", "a.qiz")));
    }

    [Theory]
    [InlineData("", "demo/")]
    [InlineData("cms/", "cms/")]
    public void WebGLPageAndCookiesChooseUrl(string baseUrlCookie, string expected)
    {
        Object.DestroyImmediate(net.gameObject);
        Application.absoluteURL = "https://vr.example/Demo/index.html";
        var go = Make("NetworkManager");
        // The object stays inactive until demoUrl is set, so the manager only sees the URL once it
        // wakes.
        go.SetActive(false);
        net = go.AddComponent<NetworkManager>();
        net.demoUrl = cms.Url + "demo/";
        go.SetActive(true);
        HttpCookie.SetCookie("baseURL", baseUrlCookie == "" ? "" : cms.Url + baseUrlCookie);
        HttpCookie.SetCookie("modelURL", "uploads/model.stl");
        Make("RuntimeTriLibLoader", null, typeof(RuntimeTriLibLoader));
        Make("Loader", null, typeof(WebGLModelLoader));
        EngineHost.Step();
        // Clears the cookie so it does not carry over into later tests.
        HttpCookie.SetCookie("baseURL", "");
        Assert.Equal(cms.Url + expected, net.url);
    }

    public override void Dispose()
    {
        // The server is stopped before its data folder is deleted.
        cms.Stop();
        base.Dispose();
        Directory.Delete(cmsData, true);
    }
}
