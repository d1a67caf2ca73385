/*
 * Singleton that measures how often hand tracking sees at least one hand. While collecting, a
 * coroutine samples every 0.5 s of real time, adding true if either tracked hand exists, and
 * GetPercent returns the share of true samples. Sampling pauses while collectData is off, and it
 * never starts if a StartStageOnLoad object existed at Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ViveHandTracking;

public class HandStatistics : GILES.pb_MonoBehaviourSingleton<HandStatistics>
{
    readonly List<bool> data = new List<bool>();
    bool collectData;
    bool isEditor;
    void Start()
    {
        isEditor = FindObjectOfType<StartStageOnLoad>() != null;
        StartCoroutine(DataCollector());
    }

    /// <summary>
    /// Ratio in 0..1, e.g. 3 tracked of 4 samples gives 0.75; with no samples it is 0.
    /// </summary>
    public float GetPercent()
    {
        return data.Where(x => x == true).Count() / (float)Mathf.Max(1, data.Count);
    }
    /// <summary>
    /// purge defaults to true, so stopping discards the samples unless false is passed.
    /// </summary>
    public void StopCollecting(bool purge = true)
    {
        collectData = false;
        if (purge)
            data.Clear();
    }

    public void StartCollecting(bool clear = true)
    {
        if (clear)
            data.Clear();
        collectData = true;
    }

    IEnumerator DataCollector()
    {
        while (true)
        {
            while (!collectData)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            while (isEditor)
            {
                yield return new WaitForSecondsRealtime(0.1f);
            }
            var left = GestureProvider.LeftHand;
            var right = GestureProvider.RightHand;
            if ((left != null) || (right != null))
            {
                data.Add(true);
            }
            else
            {
                data.Add(false);
            }
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }
}
