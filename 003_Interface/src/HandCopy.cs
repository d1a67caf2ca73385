/*
 * Copies bone rotations from one hand rig to another every frame, smoothing the finger bones with
 * a moving average. For each from/to pair, the remapped angles are queued, the queue is trimmed to
 * the last AvgClamp samples and the mean is written to the target bone. Thumb bones are copied
 * without smoothing and with their axes negated, and only the first one also gets thumbOffset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Valve.VR.InteractionSystem;

public class HandCopy : MonoBehaviour
{
    public bool clampFingers;
    /// <summary>
    /// Size of the smoothing window; with 5, each finger shows the mean of its last 5 frames. from
    /// is matched to to, and thumb1 to thumb2, by index.
    /// </summary>
    public int AvgClamp = 5;
    public GameObject[] from;
    public GameObject[] to;
    public GameObject[] thumb1;
    public GameObject[] thumb2;
    List<Queue<Vector3>> fromQueue;
    List<Queue<Vector3>> thumbQueue;
    public Vector3 thumbOffset = new Vector3(90, 0, 0);
    void Start()
    {
        fromQueue = new List<Queue<Vector3>>();
        thumbQueue = new List<Queue<Vector3>>();
        for (int i = 0; i < from.Length; i++)
            fromQueue.Add(new Queue<Vector3>());
        for (int i = 0; i < thumb1.Length; i++)
        {
            thumbQueue.Add(new Queue<Vector3>());
        }
    }

    void Update()
    {
        for (int i = 0;i < from.Length; i++)
        {
            // Axes are remapped (y, z, -x) between the rigs and kept within ±180; with clampFingers,
            // bend is capped at 20 degrees and spread at ±10.
            fromQueue[i].Enqueue(new Vector3(Macro.ClampAngle(from[i].transform.localEulerAngles.y), clampFingers ? Mathf.Min(Macro.ClampAngle(from[i].transform.localEulerAngles.z), 20) : Macro.ClampAngle(from[i].transform.localEulerAngles.z), clampFingers ? Mathf.Min(10, Mathf.Max(-10, Macro.ClampAngle(-from[i].transform.localEulerAngles.x))) : Macro.ClampAngle(-from[i].transform.localEulerAngles.x)));
            // A loop rather than a single dequeue, so lowering AvgClamp at runtime shrinks the
            // queue at once.
            while (fromQueue[i].Count > AvgClamp)
                fromQueue[i].Dequeue();
        }
        for (int i = 0; i < from.Length; i++)
        {
            Vector3 sum = new Vector3();
            foreach (Vector3 item in fromQueue[i])
            {
                sum += item;
            }
            // Averages the ±180 Euler values, so angles jittering around 0 keep a mean near 0.
            sum /= fromQueue[i].Count;
            to[i].transform.localEulerAngles = sum;
        }
        var aver = thumb1[0].transform.localEulerAngles;
        // With the default (90,0,0), the first thumb bone's x rotation is tilted by 90. With
        // clampFingers, the middle axis is held at 0 or below.
        thumb2[0].transform.localEulerAngles = new Vector3(-aver.y, clampFingers ? Mathf.Min(Macro.ClampAngle(-aver.x), 0) : -aver.x, -aver.z) + thumbOffset;
        for (int i = 1; i< thumb1.Length; i++)
        {
            aver = thumb1[i].transform.localEulerAngles;
            thumb2[i].transform.localEulerAngles = new Vector3(-aver.y, clampFingers ? Mathf.Min(Macro.ClampAngle(-aver.x), 0) : -aver.x, -aver.z);
        }
    }
}
