using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UsersTests : EngineTest
{
    /// <summary>Seeds Database.bin with the users (password: name + "pw") and builds the login scene behind the licence window.</summary>
    internal static UserManager Scene(string dataPath, params string[] names)
    {
        using (var fs = File.Create(Path.Combine(dataPath, "Database.bin")))
            new BinaryFormatter().Serialize(fs, names.Select(n => new UserManager.User { Username = n, Access = UserManager.UserType.User,
                PasswordHash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(n + "pw"))) }).ToList());
        var popup = Make("PopupManager", null, typeof(PopupManager)).GetComponent<PopupManager>();
        popup.popupWindow = Make("Popup");
        popup.titleUi = Make("Title", popup.popupWindow.transform, typeof(Text)).GetComponent<Text>();
        popup.textUi = Make("Text", popup.popupWindow.transform, typeof(Text)).GetComponent<Text>();
        popup.popupWindow.SetActive(false);
        Make("Localization", null, typeof(Localization_SOURCE));
        var users = Make("UserManager", null, typeof(UserManager)).GetComponent<UserManager>();
        users.loginWindow = Make("LoginWindow");
        users.usernameInput = Make("Username", users.loginWindow.transform, typeof(InputField)).GetComponent<InputField>();
        users.passwordInput = Make("Password", users.loginWindow.transform, typeof(InputField)).GetComponent<InputField>();
        Make("SavedUser", null, typeof(SavedUser));
        EngineHost.Step();
        users.AfterSuccessfulLicenseCheck();
        return users;
    }

    internal static void Login(UserManager users, string name, string password)
    {
        users.usernameInput.text = name;
        users.passwordInput.text = password;
        users.Login();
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

    [Theory]
    [InlineData("anna", "annapw", true)]
    [InlineData("anna", "bellapw", false)]
    [InlineData("nobody", "annapw", false)]
    public void LoginAcceptsOnlyAKnownNameWithItsPasswordAndRecordsOnlyThen(string name, string password, bool accepted)
    {
        var users = Scene(DataPath, "anna", "bella");
        Login(users, name, password);

        Assert.Equal(accepted ? "anna" : null, SavedUser.instance.currentUser?.Username);
        Assert.Equal(!accepted, users.loginWindow.activeSelf);
        Assert.Equal(accepted ? "" : "Login failed", PopupManager.instance.titleUi.text);

        Play("Engine", null, true, 10f);
        List<UserManager.User> stored;
        using (var fs = File.OpenRead(Path.Combine(DataPath, "Database.bin")))
            stored = (List<UserManager.User>)new BinaryFormatter().Deserialize(fs);
        Assert.Equal(accepted ? 1 : 0, stored.Single(u => u.Username == "anna").trainings?.Count ?? 0);
    }

    [Fact]
    public void StatsWindowShowsTrainingsAndMergesQuizzesOfTheOpenedUser()
    {
        var users = Scene(DataPath, "anna", "bella");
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
        var open = Make("UserRow", null, typeof(Text), typeof(OpenUserStatWindow));
        open.GetComponent<Text>().text = "anna";
        open.GetComponent<OpenUserStatWindow>().Clicked();
        EngineHost.Step();

        string Value(string row) => stats.statWindow.transform.Find(row).GetChild(1).GetComponent<Text>().text;
        Assert.True(stats.statWindow.activeSelf);
        Assert.Equal("anna", Value("Username"));
        Assert.Equal("Engine: 1/2 passed, average 01:00", Value("Trainings"));
        Assert.Equal("q1: 2/3 passed, average 00:20\nq2: 1/1 passed, average 00:05", Value("Quizzes"));
    }
}
