using System;
using System.Collections.Generic;
using System.Linq;
using GILES;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one user's records in the statistics window: per training name and per quiz name how
/// often it passed and how long it took on average. The window's rows are children named
/// "Username", "Trainings" and "Quizzes" whose second child holds the value Text.
/// </summary>
public class UserStatManager : pb_MonoBehaviourSingleton<UserStatManager>
{
    /// <summary>
    /// The results gathered under one name.
    /// </summary>
    public class Collector
    {
        public string Name;
        public List<bool> successes;
        public List<float> times;

        public void AddTime(float time)
        {
            times.Add(time);
        }

        public void AddSuccess(bool success)
        {
            successes.Add(success);
        }
    }

    public GameObject statWindow;
    /// <summary>
    /// A row: a Text with OpenUserStatWindow, clicked through its Button.
    /// </summary>
    public GameObject userRowPrefab;
    public Transform userRows;

    /// <summary>
    /// One row per CMS user, holding the name the user logs in with, under which UserManager keeps
    /// that user.
    /// </summary>
    public void ShowUsers()
    {
        StartCoroutine(NetworkManager.instance.GetAllUserWOAdmin(list =>
        {
            foreach (var user in list.users)
            {
                Instantiate(userRowPrefab, userRows).GetComponent<Text>().text = user.email;
            }
        }));
    }

    public void ShowStats(UserManager.User user)
    {
        var trainings = new List<Collector>();
        var quizzes = new List<Collector>();
        if (user.trainings != null)
        {
            foreach (var training in user.trainings)
            {
                Collector collector = trainings.Find(c => c.Name == training.Name);
                if (collector == null)
                {
                    collector = new Collector { Name = training.Name, successes = new List<bool>(), times = new List<float>() };
                    trainings.Add(collector);
                }
                collector.AddTime(training.Time);
                collector.AddSuccess(training.Success);
                quizzes.AddQuizList(training.Quizzes);
            }
        }

        statWindow.SetActive(true);
        statWindow.SetText("Username", user.Username);
        statWindow.SetText("Trainings", string.Join("\n", trainings.Select(Describe)));
        statWindow.SetText("Quizzes", string.Join("\n", quizzes.Select(Describe)));
    }

    /// <summary>
    /// For example "Engine: 2/3 passed, average 01:05".
    /// </summary>
    private static string Describe(Collector collector)
    {
        return $"{collector.Name}: {collector.successes.Count(s => s)}/{collector.successes.Count} passed, average "
               + TimeSpan.FromSeconds(collector.times.Average()).ToString(@"mm\:ss");
    }
}
