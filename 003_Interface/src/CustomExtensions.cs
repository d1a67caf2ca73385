using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension helpers for ui texts and quiz statistics
/// </summary>
public static class CustomExtensions
{
    /// <summary>
    /// Sets the text component on the second child of the named child
    /// </summary>
    internal static void SetText(this GameObject go, string childName, string value)
    {
        // Assumes the named child exists and its second child carries a Text; a missing child or
        // component throws instead of being skipped.
        go.transform.Find(childName).GetChild(1).GetComponent<Text>().text = value;
    }

    /// <summary>
    /// Merges quiz results into the collectors, quizzes with an unknown name get a new collector
    /// </summary>
    internal static void AddQuizList(this List<UserStatManager.Collector> collectors, List<UserManager.Quiz> value)
    {
        // An empty or null input list leaves the collectors untouched.
        if (value == null || collectors == null || value.Count == 0)
            return;

        foreach (var collector in collectors)
        {
            foreach (var quiz in value)
            {
                if (collector.Name == quiz.Name)
                {
                    collector.AddTime(quiz.Time);
                    collector.AddSuccess(quiz.Success);
                }
            }
        }

        foreach (var quiz in value)
        {
            // Runs after the merge loop, so a name already merged above is not added twice; a new
            // name's collector takes every quiz of that name.
            if (collectors.All(x => x.Name != quiz.Name))
            {
                collectors.Add(new UserStatManager.Collector
                {
                    Name = quiz.Name,
                    successes = value.Where(q => q.Name == quiz.Name).Select(q => q.Success).ToList(),
                    times = value.Where(q => q.Name == quiz.Name).Select(q => q.Time).ToList()
                });
            }
        }
    }
}
