using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Step that welds the object linked to its second input onto the object linked to its first
/// input: triggered through any other input, the part becomes a child of the base and moves with
/// it from then on. Later steps get the welded whole, the base, through GetGameObject.
/// </summary>
public class WeldAction : ActionObject, ISerializable
{
    private Transform part;
    private Transform originalParent;
    private Vector3 originalPosition;
    private Quaternion originalRotation;
    private bool welded;

    public override void Triggered(string id)
    {
        // The two object links only announce their objects.
        if (id == inPuts[0].name || id == inPuts[1].name)
        {
            return;
        }
        base.Triggered(id);
        Reparent();
        TriggerOutput(outPuts[0].name);
        statusImg.color = Color.green;
    }

    public GameObject GetGameObject()
    {
        return GetInputGO(0);
    }

    /// <summary>
    /// Welds the part onto the base, keeping its world pose. Its former parent and local pose are
    /// kept for RestoreWeld.
    /// </summary>
    public void Reparent()
    {
        GameObject baseGO = GetInputGO(0);
        GameObject partGO = GetInputGO(1);
        if (welded || !baseGO || !partGO)
        {
            return;
        }
        part = partGO.transform;
        originalParent = part.parent;
        originalPosition = part.localPosition;
        originalRotation = part.localRotation;
        part.SetParent(baseGO.transform, true);
        welded = true;
    }

    /// <summary>
    /// Undoes Reparent: the part goes back to its former parent and local pose.
    /// </summary>
    public void RestoreWeld()
    {
        if (!welded)
        {
            return;
        }
        part.SetParent(originalParent, false);
        part.localPosition = originalPosition;
        part.localRotation = originalRotation;
        welded = false;
    }

    /// <summary>
    /// The object of the action connected to the input at this index: a GameObjectAction's object
    /// or another weld's base. Null while nothing usable is connected.
    /// </summary>
    private GameObject GetInputGO(int index)
    {
        if (inPuts == null || inPuts.Count <= index || !Controller.Instance.HasConnectionByEndpoint(inPuts[index].name))
        {
            return null;
        }
        var action = Controller.Instance.GetActionByInOut(Controller.Instance.GetConnectionByEndPointId(inPuts[index].name).fromId);
        if (action is GameObjectAction)
        {
            return (action as GameObjectAction).GetGameObject();
        }
        if (action is WeldAction)
        {
            return (action as WeldAction).GetGameObject();
        }
        return null;
    }

    public WeldAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
}
