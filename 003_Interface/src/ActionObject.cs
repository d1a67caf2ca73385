using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GILES;
using TypeReferences;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every node of the scenario graph. Its ports are GameObjects whose names are their ids;
/// the node reacts to Controller.OnTrigger for its own inputs and fires its outputs through the
/// Controller. A node counts as running from its first trigger while a level runs until it fires
/// an output.
/// </summary>
public class ActionObject : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Type name of the step, recorded with the training's actions.
    /// </summary>
    public string action;
    public Image statusImg;
    public List<GameObject> inPuts;
    public List<GameObject> outPuts;
    /// <summary>
    /// Node types whose outputs may connect here. Empty means any type.
    /// </summary>
    public List<ClassTypeReference> acceptInputTypes;
    [HideInInspector] public Dictionary<string, GameObject> inIDs;
    [HideInInspector] public Dictionary<string, GameObject> outIDs;

    private bool running;
    private float startTime;

    /// <summary>
    /// The restore calls Start before the engine does, so ports that already have ids keep them and
    /// the node subscribes only once.
    /// </summary>
    public virtual void Start()
    {
        if (string.IsNullOrEmpty(action))
        {
            action = GetType().Name;
        }
        if (inIDs == null)
        {
            inIDs = NamePorts(inPuts);
        }
        if (outIDs == null)
        {
            outIDs = NamePorts(outPuts);
        }
        Controller.Instance.OnTrigger -= OnControllerTrigger;
        Controller.Instance.OnTrigger += OnControllerTrigger;
    }

    private static Dictionary<string, GameObject> NamePorts(List<GameObject> ports)
    {
        var ids = new Dictionary<string, GameObject>();
        if (ports != null)
        {
            foreach (var port in ports)
            {
                port.name = Guid.NewGuid().ToString();
                ids.Add(port.name, port);
            }
        }
        return ids;
    }

    private void OnControllerTrigger(string id)
    {
        if (inIDs != null && inIDs.ContainsKey(id))
        {
            Triggered(id);
        }
    }

    private void OnDestroy()
    {
        if (Controller.Instance)
        {
            Controller.Instance.OnTrigger -= OnControllerTrigger;
        }
    }

    protected void Update()
    {
    }

    public virtual void Triggered(string id)
    {
        if (!running && LevelRuns())
        {
            running = true;
            startTime = Time.time;
            if (HandHintSystem.instance)
            {
                HandHintSystem.instance.ActionStarted(this);
            }
        }
        if (statusImg)
        {
            statusImg.color = Color.yellow;
        }
    }

    /// <summary>
    /// Ends the running step and fires the output. The step's time is written to the training only
    /// while a level runs, that is while a FinishAction counts.
    /// </summary>
    public void TriggerOutput(string outputId)
    {
        if (running)
        {
            StopRunning();
            if (LevelRuns())
            {
                SavedUser.instance.ActionCompleted(action, Time.time - startTime);
            }
        }
        Controller.Instance.Trigger(outputId);
    }

    private static bool LevelRuns()
    {
        return FindObjectsOfType<FinishAction>().Any(f => f.IsCounting);
    }

    private void StopRunning()
    {
        running = false;
        if (HandHintSystem.instance)
        {
            HandHintSystem.instance.ActionFinished(this);
        }
    }

    public virtual void InputAdded(string id)
    {
    }

    /// <summary>
    /// Stops the step: its timers end and it no longer updates.
    /// </summary>
    public virtual void Deactivate()
    {
        StopAllCoroutines();
        enabled = false;
        if (running)
        {
            StopRunning();
        }
        if (statusImg)
        {
            statusImg.color = Color.gray;
        }
    }

    public virtual void Reset()
    {
        running = false;
        if (statusImg)
        {
            statusImg.color = Color.white;
        }
    }

    /// <summary>
    /// Called by the node's Remove button. The Controller removes its connections and the node.
    /// </summary>
    public virtual void Remove()
    {
        Controller.Instance.RemoveAction(gameObject.name);
    }

    public List<string> GetInputs()
    {
        return inIDs == null ? new List<string>() : inIDs.Keys.ToList();
    }

    public List<string> GetOutputs()
    {
        return outIDs == null ? new List<string>() : outIDs.Keys.ToList();
    }

    public GameObject GetInput(string id)
    {
        return inIDs[id];
    }

    public GameObject GetOutput(string id)
    {
        return outIDs[id];
    }

    /// <summary>
    /// Gives the port a new id. The port joins inPuts unless it is already there, since a node may
    /// hand in the list it fills itself.
    /// </summary>
    public void AddInput(GameObject input)
    {
        input.name = Guid.NewGuid().ToString();
        inIDs.Add(input.name, input);
        if (inPuts == null)
        {
            inPuts = new List<GameObject>();
        }
        if (!inPuts.Contains(input))
        {
            inPuts.Add(input);
        }
    }

    /// <summary>
    /// Removes the port with its connections and lines, from inIDs and from inPuts.
    /// </summary>
    public void RemoveInput(string id)
    {
        while (Controller.Instance.HasConnectionByEndpoint(id))
        {
            Controller.Instance.RemoveConnectionByEndPointId(id);
        }
        GameObject input = inIDs[id];
        inIDs.Remove(id);
        inPuts.Remove(input);
        Destroy(input);
    }

    public bool LimitInputTypes()
    {
        return acceptInputTypes != null && acceptInputTypes.Count > 0;
    }

    public List<Type> GetAcceptedInputTypes()
    {
        return acceptInputTypes.Select(t => t.Type).ToList();
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("name", gameObject.name, typeof(string));
        info.AddValue("acceptInputTypes", acceptInputTypes, typeof(List<ClassTypeReference>));
        info.AddValue("inIDs", inIDs, typeof(Dictionary<string, GameObject>));
        info.AddValue("outIDs", outIDs, typeof(Dictionary<string, GameObject>));
        info.AddValue("localPos", transform.localPosition, typeof(Vector3));
    }

    /// <summary>
    /// Keeps the saved port ids, which the restore maps onto the new node's ports.
    /// </summary>
    public ActionObject(SerializationInfo info, StreamingContext context)
    {
        acceptInputTypes = (List<ClassTypeReference>) info.GetValue("acceptInputTypes", typeof(List<ClassTypeReference>));
        inIDs = (Dictionary<string, GameObject>) info.GetValue("inIDs", typeof(Dictionary<string, GameObject>));
        outIDs = (Dictionary<string, GameObject>) info.GetValue("outIDs", typeof(Dictionary<string, GameObject>));
    }
}
