using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;


using System;
using System.Threading;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

public class LUAScriptingManager : MonoBehaviour {
	public static LUAScriptingManager instance;


    private static readonly object LockObject = new object();
    /// <summary>
    /// Work posted from any thread. Update drains it on the main thread, where Unity objects may be
    /// used.
    /// </summary>
    private static readonly Queue<Action> Actions = new Queue<Action>();

    void Start()
    {
       instance = this;
    }

    [ButtonAttribute]
    private void Teszt()
    {
        var script = NewScript();


        script.DoString(scriptCode);
    }

    [ButtonAttribute]
    private void Teszt2()
    {
        // The script runs on its own thread. InvokeAsync is the way to hand Unity work back to the
        // main thread.
        var th = new Thread(() =>
        {
            var script = NewScript();


            script.DoString(scriptCode);
        });
        th.Start();
    }

    private void SetPos(GameObject o, float x, float y, float z)
    {
        SetPos(o, new Vector3(x, y, z));
    }

    private void SetPos(GameObject o, Vector3 p)
    {
        o.transform.position = p;
    }


    private Vector3 NewVector3(float x, float y, float z)
    {
        return new Vector3(x, y, z);
    }


    public Script NewScript()
    {
        // Each call builds a fresh Lua state, so globals are not shared between scripts.
        var script = new Script();

        // to prevent unprotected lua access to unity object internals:

        UserData.RegisterType<GameObject>(InteropAccessMode.Reflection);
        UserData.RegisterType<Vector3>(InteropAccessMode.Reflection);
        UserData.RegisterType<Transform>(InteropAccessMode.Reflection);
        UserData.RegisterType<UnityEngine.UI.Text>(InteropAccessMode.Reflection);

        // editor/physics instantiation utilities (could also write your own)

        script.Globals["findGO"] = (Func<string, GameObject>)GameObject.Find;

        script.Globals["spawn"] = (Func<GameObject, GameObject>)GameObject.Instantiate;
        script.Globals["destroy"] = (Action<UnityEngine.Object>)GameObject.Destroy;

        // positional utilities (could also write your own)

        // to prevent endless loop, we use their own constructor so they don't end up in this callstack
        script.Globals["Vector3"] = (Func<float, float, float, Vector3>)NewVector3;
        script.Globals["setPos"] = (Action<GameObject, Vector3>)SetPos;

        // logging utility

        script.Globals["debugLog"] = (Action<string>)Debug.Log;

        // speech utilities

        script.Globals["speak"] = (Action<string, string>)VoiceTTS.Speak;
        // sleep blocks whichever thread calls it. On the main thread that stalls the whole frame.
        script.Globals["sleep"] = (Action<int>)System.Threading.Thread.Sleep;

        return script;
    }

    /// <summary>
    /// Locks the queue and adds the action to the queue
    /// </summary>
    /// <param name="action">Action that will be executed from the main thread.</param>
    public static void InvokeAsync(Action action)
    {
        lock (LockObject)
        {
            Actions.Enqueue(action);
        }
    }

    void Update()
    {
        lock (LockObject)
        {
            // if we hanve any lua execution queued
            while (Actions.Count > 0)
            {
                // we execute them
                var action = Actions.Dequeue();
                // Actions run while the lock is held. An action that calls InvokeAsync re-enters
                // the same lock, which C# allows on the same thread. Other threads wait until the
                // queue is empty.
                action.Invoke();
            }
        }
    }

    // simple parse tests
    string scriptCode =
    @"    
				debugLog('szia')
				-- sleep(2500)
				debugLog('mizu')
				-- speak('szia, mizu?', 'hu-HU')
				-- cube = findGO('CUBE')
				-- cube.transform.position = Vector3(0,2,0)
				-- return 'ok'";
}
