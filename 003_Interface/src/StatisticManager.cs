/*
 * Accumulates per-name statistics for stages and quizzes in two dictionaries. Each call records
 * one attempt, its time and whether it succeeded, and a name's first call creates its entry with
 * counts of one. For either record, successes plus failures equal the total count, and the time
 * list holds one entry per call.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatisticManager : MonoBehaviour
{
    public class StageStats
    {
        public string stageName;
        public uint timesStarted;
        public uint completed;
        public uint failed;
        public List<float> stageTimes = new List<float>();
    }
    public class QuizStat
    {
        public string quizName;
        public uint allTrys;
        public uint goodTrys;
        public uint badTrys;
        public List<float> quizTimes = new List<float>();
    }
    #region Singleton
    public static StatisticManager instance;
    void Awake()
    {
        // Each Awake overwrites instance, so the last component to wake is the one reached through
        // it.
        instance = this;
    }
    #endregion

    readonly Dictionary<string, StageStats> stageCompleteTime = new Dictionary<string, StageStats>();
    /// <summary>
    /// A null stage name throws ArgumentNullException from the dictionary.
    /// </summary>
    public void FinishedStage(string stage, float time, bool success)
    {
        //check if already exists
        if (stageCompleteTime.ContainsKey(stage))
        {
            stageCompleteTime[stage].stageTimes.Add(time);
            // timesStarted grows on every finish call rather than on a start, so it always equals
            // stageTimes.Count.
            stageCompleteTime[stage].timesStarted += 1;
            if (success)
            {
                stageCompleteTime[stage].completed += 1;
            }
            else
            {
                stageCompleteTime[stage].failed += 1;
            }
        }
        else
        {
            // For a first call with success false: timesStarted 1, completed 0, failed 1, and one
            // time recorded.
            StageStats _stageStats = new StageStats { stageName = stage, timesStarted = 1, completed = success == true ? (uint) 1 : 0, failed = success == false ? (uint)1 : 0 };
            _stageStats.stageTimes.Add(time);
            stageCompleteTime.Add(stage,_stageStats);
        }
    }

    readonly Dictionary<string, QuizStat> quizStats = new Dictionary<string, QuizStat>();
    public void QuizAnswered(string quiz, float time, bool success)
    {
        if (quizStats.ContainsKey(quiz))
        {
            quizStats[quiz].allTrys += 1;
            if (success)
            {
                quizStats[quiz].goodTrys +=1;
            }
            else
            {
                quizStats[quiz].badTrys +=1;
            }
            quizStats[quiz].quizTimes.Add(time);
        }
        else
        {
            QuizStat _quizStat = new QuizStat { quizName = quiz, allTrys = 1, goodTrys = success == true ? (uint)1 : 0, badTrys = success == false ? (uint)1 : 0 };
            _quizStat.quizTimes.Add(time);
            quizStats.Add(quiz,_quizStat);
        }
    }
}
