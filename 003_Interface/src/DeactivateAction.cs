using System;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Triggers deactivation of all connected ActionObjects where this Action is the Input.
/// </summary>
public class DeactivateAction : ActionObject, ISerializable
{
    public override void Triggered(string id)
    {
        base.Triggered(id);
        DisableNext();
    }

    /// <summary>
    /// Called by the Editor Button. Triggers the Deactivation of all ActionObject where this Action is the Input.
    /// </summary>
    [Button]
    public void DisableNext()
    {
        // Only connections from the first output are looked up. GetOutput returns null when there
        // are no outputs.
        Connection[] conns = Controller.Instance.GetConnectionsByEndPointId(GetOutput());
        Debug.Log($"Disabler Triggered! Nodes to disable: {conns.Length}");
        foreach (Connection conn in conns)
        {
            // Each connection's toId is an input ID, which is mapped back to the action that owns
            // it before that action is deactivated.
            Controller.Instance.GetActionByInOut(conn.toId).Deactivate();
        }
    }

    /// <summary>
    /// Gets the first input connection of this ActionObject.
    /// </summary>
    /// <returns></returns>
    [CanBeNull]
    public string GetInput()
    {
        try
        {
            // Takes the first key in the dictionary's enumeration order. An empty inIDs makes the
            // index throw, and the catch turns that into null.
            return inIDs.Keys.ToList()[0];
        }
        catch (Exception)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Gets the first output connection of this ActionObject.
    /// </summary>
    /// <returns></returns>
    [CanBeNull]
    public string GetOutput()
    {
        try
        {
            return outIDs.Keys.ToList()[0];
        }
        catch (Exception)
        {
            return null;
        }
    }

    public DeactivateAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
