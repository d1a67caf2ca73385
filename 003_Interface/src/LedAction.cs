using System.Runtime.Serialization;
using GILES;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Step that lights the station LED chosen in its dropdown (the others go off) and passes on at
/// once.
/// </summary>
public class LedAction : ActionObject, ISerializable
{
    /// <summary>
    /// The option index is the LED index of TorvonoLedManager.
    /// </summary>
    public Dropdown drop;
    [HideInInspector]
    public int ledIndex;

    public void OnSelectionChanged(int value)
    {
        ledIndex = value;
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);
        TorvonoLedManager.instance.SetLedGreen(ledIndex);
        TriggerOutput(outPuts[0].name);
        statusImg.color = Color.green;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("ledIndex", ledIndex, typeof(int));
    }

    public LedAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        ledIndex = info.GetInt32("ledIndex");
    }
}
