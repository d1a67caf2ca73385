/*
 * Keeps the signed-in user and the session flags across scene loads and records training progress
 * into that user's stored record. LevelStarted appends a new training entry named after levelName.
 * LevelFinished, ActionCompleted and QuizAnswered then edit the last entry, so LevelStarted must
 * be called first. Each method looks the user up by name in UserManager, edits the returned value
 * and passes it to UpdateUser. Each does nothing when no user is set.
 */
using GILES;
using NaughtyAttributes;
using TriLib;
using UnityEngine;

public class SavedUser : pb_MonoBehaviourSingleton<SavedUser>
{
    /// <summary>
    /// Null means no user is signed in, which makes every recording method below a no-op.
    /// </summary>
    public UserManager.User? currentUser = null;
    public UserManager.WSUser? wsUser = null;
    public bool isTutorial = false;
    public bool isEditor = true;
    public byte handTracking = 0; // 0 nothing, 1 Full, 2 Partial

    void Start()
    {
        DontDestroyOnLoad(this);
    }

    public void SetEditorBool(bool value)
    {
        isEditor = value;
    }

    public void SetTutorialBool(bool value)
    {
        isTutorial = value;
    }

    internal int TrainingType;

    internal string levelName;
    public void LevelStarted()
    {
        if (currentUser.HasValue)
        {
            UserManager.User u = UserManager.instance.GetUserByName(currentUser.Value.Username);
            // A user with no history gets a list before the first entry is added.
            if (u.trainings == null)
            {
                u.trainings = new System.Collections.Generic.List<UserManager.Training>();
            }
            // New entries start as unsuccessful with time 0 until LevelFinished overwrites them.
            u.trainings.Add(new UserManager.Training()
            {
                Name = levelName,
                Success = false,
                Time = 0f
            });
            UserManager.instance.UpdateUser(u);
        }
    }

    public void LevelFinished(bool success, float time, float handTrackingPercent = -1f)
    {
        if (currentUser.HasValue)
        {
            UserManager.User u = UserManager.instance.GetUserByName(currentUser.Value.Username);
            // Requires an earlier LevelStarted, as this indexes the last training entry.
            var currentTraining = u.trainings[u.trainings.Count - 1];
            currentTraining.Time = time;
            currentTraining.Success = success;
            // -1 is the default when no hand-tracking percentage is given.
            currentTraining.HandTrackingPercent = handTrackingPercent;
            // The edited entry is stored back at the same index, so the change reaches the list
            // whether the entry was copied or referenced.
            u.trainings[u.trainings.Count - 1] = currentTraining;
            UserManager.instance.UpdateUser(u);
        }
    }

    public void ActionCompleted(string type, float time)
    {
        if (currentUser.HasValue)
        {
            UserManager.User u = UserManager.instance.GetUserByName(currentUser.Value.Username);
            UserManager.Training currentTraining = u.trainings[u.trainings.Count - 1];
            if (currentTraining.Actions == null)
            {
                // The action list is created on the first recorded action of a training.
                currentTraining.Actions = new System.Collections.Generic.List<UserManager.VRAction>();
            }
            currentTraining.Actions.Add(new UserManager.VRAction()
            {
                timeSpent = time,
                actionType = type
            });
            u.trainings[u.trainings.Count - 1] = currentTraining;
            UserManager.instance.UpdateUser(u);
        }
    }

    public void QuizAnswered(bool success, string quizName, float quizTime)
    {
        if (currentUser.HasValue)
        {
            UserManager.User u = UserManager.instance.GetUserByName(currentUser.Value.Username);
            UserManager.Training currentTraining = u.trainings[u.trainings.Count - 1];
            // Quizzes are appended to the latest training, which again assumes LevelStarted ran
            // first.
            if (currentTraining.Quizzes == null)
            {
                currentTraining.Quizzes = new System.Collections.Generic.List<UserManager.Quiz>();
            }
            currentTraining.Quizzes.Add(new UserManager.Quiz()
            {
                Name = quizName,
                Success = success,
                Time = quizTime
            });
            u.trainings[u.trainings.Count - 1] = currentTraining;
            UserManager.instance.UpdateUser(u);
        }
    }
}
