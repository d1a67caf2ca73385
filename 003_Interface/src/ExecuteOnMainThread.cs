/*
 * Lets code on other threads queue actions that run on Unity's main thread in Update, and runs an
 * action after a delay with a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

public class ExecuteOnMainThread : GILES.pb_MonoBehaviourSingleton<ExecuteOnMainThread>
{
    public readonly ConcurrentQueue<Action> RunOnMainThread = new ConcurrentQueue<Action>();

    void Update()
    {
        if (!RunOnMainThread.IsEmpty)
        {
            // Drains every queued action, including ones added during the drain. An action that
            // throws stops the rest until the next frame.
            while (RunOnMainThread.TryDequeue(out var action))
            {
                action.Invoke();
            }
        }
    }

    public void DelayedAction(Action action, float time)
    {
        StartCoroutine(DelayAction(action,time));
    }
    IEnumerator DelayAction(Action action, float time)
    {
        yield return new WaitForSeconds(time);
        action.Invoke();
    }

}
