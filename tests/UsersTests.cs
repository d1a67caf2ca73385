/*
 * Tests logging in against a local CMS server, the local user database written on login, and the
 * statistics window. Scene builds the popup, localisation, network and login objects and then
 * calls AfterSuccessfulLicenseCheck directly. Login fills in the fields and waits for either a
 * current user or an open popup. Play records one level through SavedUser and HandStatistics. Each
 * test gets its own CMS with an empty temp folder, which Dispose stops.
 */
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using StandIns;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UsersTests : EngineTest
{
    /// <summary>
    /// Started in a field initialiser, so each test, run on a new instance by xUnit, gets its own
    /// server and folder.
    /// </summary>
    readonly CmsServer cms = CmsServer.Start(0, Directory.CreateTempSubdirectory("cms").FullName);

    /// <summary>The CMS holds the users (password: name + "pw"); builds the login scene behind the licence window, its NetworkManager pointed at the CMS.</summary>
    internal static UserManager Scene(CmsServer cms, params string[] names)
    {
        foreach (var n in names)
            cms.AddUser(n, n, n + "pw", n == "admin" ? 1 : 3);
        var popup = Make("PopupManager", null, typeof(PopupManager)).GetComponent<PopupManager>();
        popup.popupWindow = Make("Popup");
        popup.titleUi = Make("Title", popup.popupWindow.transform, typeof(Text)).GetComponent<Text>();
        popup.textUi = Make("Text", popup.popupWindow.transform, typeof(Text)).GetComponent<Text>();
        popup.popupWindow.SetActive(false);
        Make("Localization", null, typeof(Localization_SOURCE));
        Make("NetworkManager", null, typeof(NetworkManager)).GetComponent<NetworkManager>().url = cms.Url;
        var users = Make("UserManager", null, typeof(UserManager)).GetComponent<UserManager>();
        users.loginWindow = Make("LoginWindow");
        users.usernameInput = Make("Username", users.loginWindow.transform, typeof(InputField)).GetComponent<InputField>();
        users.passwordInput = Make("Password", users.loginWindow.transform, typeof(InputField)).GetComponent<InputField>();
        Make("SavedUser", null, typeof(SavedUser));
        EngineHost.Step();
        // Called directly, so the login window opens without any licence check running.
        users.AfterSuccessfulLicenseCheck();
        return users;
    }

    /// <summary>Logs in through the login window and waits for the CMS's answer where one is asked.</summary>
    internal static void Login(UserManager users, string name, string password)
    {
        // Clearing the user first keeps a user left over from an earlier login from satisfying the
        // wait below.
        SavedUser.instance.currentUser = null;
        users.usernameInput.text = name;
        users.passwordInput.text = password;
        users.Login();
        // Either a user is set, on success, or the popup is shown, as on a failed login; 5000
        // frames with 2 ms sleeps leave time for the HTTP reply.
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(2); return SavedUser.instance.currentUser != null || PopupManager.instance.popupWindow.activeSelf; }, 5000));
        EngineHost.Step();
    }

    /// <summary>One level as StartAction, the nodes and FinishAction record it; the level name is set as MenuLoadScene sets it.</summary>
    internal static void Play(string level, Action during, bool success, float time)
    {
        typeof(SavedUser).GetField("levelName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SavedUser.instance, level);
        SavedUser.instance.LevelStarted();
        HandStatistics.instance.StartCollecting(true);
        during?.Invoke();
        SavedUser.instance.LevelFinished(success, time, HandStatistics.instance.GetPercent());
    }

    List<UserManager.User> Stored()
    {
        using var fs = File.OpenRead(Path.Combine(DataPath, "Database.bin"));
        // Reads Database.bin from the data folder with BinaryFormatter, and the list holds one
        // entry per stored user.
        return (List<UserManager.User>)new BinaryFormatter().Deserialize(fs);
    }

    [Fact]
    public void ANewUserLogsInThroughTheCmsIsRecordedAndLogsInAgainWithoutIt()
    {
        var users = Scene(cms, "anna");
        Login(users, "anna", "annapw");
        Assert.Equal(("anna", UserManager.UserType.User, "anna"), (SavedUser.instance.currentUser?.Username, SavedUser.instance.currentUser?.Access, SavedUser.instance.wsUser?.email));
        Assert.False(users.loginWindow.activeSelf);
        Play("Engine", null, true, 10f);

        // With the CMS stopped and the engine reset on the same data folder, login can only use
        // the local Database.bin. The wrong password "bellapw" shows the "Login failed" popup, the
        // right one succeeds, and the stored user keeps the single training from Play above.
        cms.Stop();
        EngineHost.Reset();
        Application.persistentDataPath = DataPath;
        users = Scene(cms);
        Login(users, "anna", "bellapw");
        Assert.Equal((null, "Login failed"), (SavedUser.instance.currentUser?.Username, PopupManager.instance.titleUi.text));
        Login(users, "anna", "annapw");
        Assert.Equal("anna", SavedUser.instance.currentUser?.Username);
        Assert.Equal(1, Stored().Single().trainings.Count);
    }

    [Fact]
    public void StatsWindowShowsTrainingsAndMergesQuizzesOfTheOpenedUser()
    {
        var users = Scene(cms, "anna", "admin");
        Login(users, "anna", "annapw");
        // A retried quiz is answered twice in one training.
        Play("Engine", () =>
        {
            SavedUser.instance.QuizAnswered(false, "q1", 20f);
            SavedUser.instance.QuizAnswered(true, "q1", 10f);
        }, true, 65f);
        Play("Engine", () =>
        {
            SavedUser.instance.QuizAnswered(true, "q1", 30f);
            SavedUser.instance.QuizAnswered(true, "q2", 5f);
        }, false, 55f);

        var stats = Make("UserStatManager", null, typeof(UserStatManager)).GetComponent<UserStatManager>();
        stats.statWindow = Make("StatWindow");
        foreach (var row in new[] { "Username", "Trainings", "Quizzes" })
        {
            var r = Make(row, stats.statWindow.transform);
            Make("Label", r.transform, typeof(Text));
            Make("Value", r.transform, typeof(Text));
        }
        stats.statWindow.SetActive(false);
        stats.userRows = Make("UserList").transform;
        stats.userRowPrefab = Make("UserRow", null, typeof(Text), typeof(Button), typeof(OpenUserStatWindow));
        stats.userRowPrefab.GetComponent<Button>().onClick.AddPersistentListener(stats.userRowPrefab.GetComponent<OpenUserStatWindow>(), "Clicked");
        Login(users, "admin", "adminpw");
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(2); return stats.userRows.childCount > 0; }, 5000));
        var entry = stats.userRows.GetChild(0);
        // Only anna is listed, not admin, although both users exist on the CMS.
        Assert.Equal((1, "anna"), (stats.userRows.childCount, entry.GetComponent<Text>().text));
        entry.GetComponent<Button>().onClick.Invoke();
        EngineHost.Step();

        // The second child of each row is its Value text.
        string Value(string row) => stats.statWindow.transform.Find(row).GetChild(1).GetComponent<Text>().text;
        Assert.True(stats.statWindow.activeSelf);
        Assert.Equal("anna", Value("Username"));
        // Trainings traced: one passed at 65 s and one failed at 55 s, giving 1/2 passed and an
        // average of (65 + 55) / 2 = 60 s, shown as 01:00.
        Assert.Equal("Engine: 1/2 passed, average 01:00", Value("Trainings"));
        // For q1 the answers are false 20, true 10 and true 30, giving 2/3 passed and (20 + 10 +
        // 30) / 3 = 20 s. For q2 there is one passed answer of 5 s.
        Assert.Equal("q1: 2/3 passed, average 00:20\nq2: 1/1 passed, average 00:05", Value("Quizzes"));
    }

    public override void Dispose()
    {
        cms.Stop();
        base.Dispose();
    }
}
