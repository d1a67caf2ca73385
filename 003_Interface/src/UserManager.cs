using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using GILES;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the local users and their training records in Application.persistentDataPath/Database.bin
/// (a BinaryFormatter List of User, the file ConsoleApp1 prints), checks the licence at start and
/// logs users in. The record structs must keep their names and field layout for ConsoleApp1.
/// </summary>
public class UserManager : pb_MonoBehaviourSingleton<UserManager>
{
    [Serializable]
    public struct VRAction
    {
        public float timeSpent;
        public string actionType;
    }
    [Serializable]
    public struct Quiz
    {
        public string Name;
        public float Time;
        public bool Success;
    }
    [Serializable]
    public struct Training
    {
        public int Type;
        public string Name;
        public float Time;
        public bool Success;
        public float HandTrackingPercent;

        public List<VRAction> Actions;
        public List<Quiz> Quizzes;
    }

    [Serializable]
    public enum UserType
    {
        Admin = 1, Maintainer, User
    }
    [Serializable]
    public struct User
    {
        public string Username;
        public string PasswordHash;
        public UserType Access;
        public List<Training> trainings;
    }

    /// <summary>
    /// CMS replies, read with JsonUtility.
    /// </summary>
    [Serializable]
    public struct WSLogin
    {
        public string accessToken;
        public WSUser user;
    }
    [Serializable]
    public struct WSUser
    {
        public int id;
        public string name;
        public string email;
        public WSGroup group;
    }
    [Serializable]
    public struct WSGroup
    {
        public string name;
    }
    [Serializable]
    public struct WSUsers
    {
        public WSUser[] users;
    }

    public GameObject licenseWindow;
    public GameObject loginWindow;
    public InputField usernameInput;
    public InputField passwordInput;

    private List<User> users = new List<User>();

    private static string DatabasePath
    {
        get { return Path.Combine(Application.persistentDataPath, "Database.bin"); }
    }

    protected override void Awake()
    {
        base.Awake();
        if (File.Exists(DatabasePath))
        {
            using (FileStream fs = File.OpenRead(DatabasePath))
            {
                users = (List<User>) new BinaryFormatter().Deserialize(fs);
            }
        }
    }

    /// <summary>
    /// A licence saved by LoadLicenseButton is checked again at every start; without a valid one
    /// the licence window stays up and no login is offered.
    /// </summary>
    void Start()
    {
        string licensePath = Path.Combine(Application.persistentDataPath, "License.bin");
        if (File.Exists(licensePath) && CheckLicense(File.ReadAllBytes(licensePath)))
        {
            AfterSuccessfulLicenseCheck();
        }
        else if (licenseWindow)
        {
            licenseWindow.SetActive(true);
        }
        VoiceTTS.Initialize();
    }

    /// <summary>
    /// No licence format or issuing key is part of the project, so no file is accepted.
    /// </summary>
    public bool CheckLicense(byte[] license)
    {
        return false;
    }

    public void AfterSuccessfulLicenseCheck()
    {
        if (licenseWindow)
        {
            licenseWindow.SetActive(false);
        }
        if (loginWindow)
        {
            loginWindow.SetActive(true);
        }
    }

    /// <summary>
    /// Called by the login window's button. A known user with the right password becomes
    /// SavedUser.currentUser. Any other name and password go to the CMS: the user it accepts is kept
    /// in the database under the name it logged in with and becomes SavedUser.currentUser; a
    /// refusal, or no CMS, is shown with a popup.
    /// </summary>
    public void Login()
    {
        string username = usernameInput.text;
        string password = passwordInput.text;
        string hash = HashPassword(password);
        int index = users.FindIndex(u => u.Username == username && u.PasswordHash == hash);
        passwordInput.text = "";
        if (index >= 0)
        {
            LoggedIn(users[index]);
            return;
        }
        StartCoroutine(NetworkManager.instance.Login(username, password, login =>
        {
            SavedUser.instance.wsUser = login.user;
            int known = users.FindIndex(u => u.Username == username);
            User user = known < 0 ? new User { Username = username } : users[known];
            user.PasswordHash = hash;
            user.Access = (UserType) Enum.Parse(typeof(UserType), login.user.group.name);
            if (known < 0)
            {
                users.Add(user);
            }
            else
            {
                users[known] = user;
            }
            Save();
            LoggedIn(user);
        }, error => PopupManager.instance.ShowPopup("LOGIN_FAILED", "LOGIN_FAILED_TEXT")));
    }

    /// <summary>
    /// The admin also gets the CMS users' statistics rows.
    /// </summary>
    private void LoggedIn(User user)
    {
        SavedUser.instance.currentUser = user;
        if (loginWindow)
        {
            loginWindow.SetActive(false);
        }
        if (user.Access == UserType.Admin)
        {
            UserStatManager.instance.ShowUsers();
        }
    }

    /// <summary>
    /// Returns the user with this name, or an empty User when there is none.
    /// </summary>
    public User GetUserByName(string username)
    {
        return users.Find(u => u.Username == username);
    }

    /// <summary>
    /// Replaces the stored user of the same name and writes the database.
    /// </summary>
    public void UpdateUser(User user)
    {
        int index = users.FindIndex(u => u.Username == user.Username);
        if (index < 0)
        {
            return;
        }
        users[index] = user;
        Save();
    }

    private void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (FileStream fs = File.Create(DatabasePath))
        {
            new BinaryFormatter().Serialize(fs, users);
        }
    }

    /// <summary>
    /// SHA-256 of the UTF-8 password, as lower-case hex.
    /// </summary>
    private static string HashPassword(string password)
    {
        using (SHA256 sha = SHA256.Create())
        {
            return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }
    }
}
