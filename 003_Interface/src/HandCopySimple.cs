/*
 * Copies the local rotations of the from objects onto the to objects with the same index, smoothed
 * as a moving average of the last AvgClamp samples. Position can be copied too. Each from index
 * has its own sample queue, created in Awake. The to array therefore needs an entry for every
 * non-null from entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HandCopySimple : MonoBehaviour 
{
    public int[] dontClamp;
    public bool copyPosition = false;
    public GameObject[] from;
    public GameObject[] to;

    public bool clampFingers = true;
    public int AvgClamp = 8;
    List<Queue<Vector3>> fromQueue;

    void Awake()
    {
        fromQueue = new List<Queue<Vector3>>();
        for (int i = 0; i < from.Length; i++)
        {
            fromQueue.Add(new Queue<Vector3>());
        }
    }

    /// <summary>
    /// Takes one sample per object, like the first loop of Update, but writes nothing to the
    /// targets, so each call adds one more entry to the next average.
    /// </summary>
    public void AddFrame()
    {
        for (int i = 0; i < from.Length; i++)
        {
            if (from[i])
            {
                var euler = from[i].transform.localEulerAngles;
                fromQueue[i].Enqueue(Macro.ClampAngle(new Vector3(euler.x, euler.y, euler.z)));
                // Keeps only the newest AvgClamp samples; with AvgClamp 8, the ninth sample drops
                // the oldest.
                while (fromQueue[i].Count > AvgClamp)
                {
                    fromQueue[i].Dequeue();
                }
            }
        }
    }

	void Update ()
    {
        for (int i = 0; i < from.Length; i++)
        {
            if (from[i])
            {
                var euler = from[i].transform.localEulerAngles;
                fromQueue[i].Enqueue(Macro.ClampAngle(new Vector3(euler.x, euler.y, euler.z)));
                while (fromQueue[i].Count > AvgClamp)
                {
                    fromQueue[i].Dequeue();
                }
            }
        }

        for (int i = 0; i < from.Length; i++)
        {
            if (from[i]) 
            {
                Vector3 avg = new Vector3();
                foreach (var x in fromQueue[i])
                {
                    avg += x;
                }
                // Count is at least one because a sample was just enqueued for this index.
                // Components are averaged separately, e.g. x samples 10, 20 and 30 give 20.
                avg /= fromQueue[i].Count;

                to[i].transform.localEulerAngles = avg; 
                if (copyPosition) 
                {
                    to[i].transform.localPosition = from[i].transform.localPosition;
                }
            }
        }

        // Runs after the averaging, so these indices end up with the raw, unsmoothed rotation.
        foreach (int i in dontClamp)
        {
            to[i].transform.localEulerAngles = from[i].transform.localEulerAngles;
        }
    }
}
