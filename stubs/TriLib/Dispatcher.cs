// Stand-in for TriLib 1's Dispatcher: actions queued from any thread run on the main thread in Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TriLib
{
    public class Dispatcher : MonoBehaviour
    {
        static Dispatcher instance;
        static readonly Queue<Action> queue = new Queue<Action>();

        public static void CheckInstance()
        {
            if (!instance)
            {
                GameObject holder = new GameObject("Dispatcher");
                DontDestroyOnLoad(holder);
                instance = holder.AddComponent<Dispatcher>();
            }
        }

        public static void InvokeAsync(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }

        void Update()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        return;
                    }
                    action = queue.Dequeue();
                }
                action();
            }
        }
    }
}
