using System;
using System.Collections;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements the Triggered Method. Waits for the seconds in the input, then triggers.
/// </summary>
public class CountdownAction : ActionObject, ISerializable
{
    /// <summary>
    /// The input field for setting the countdown time in seconds.
    /// </summary>
    public InputField time;
    /// <summary>
    /// The countdown time in seconds inside a HideInInspector.
    /// </summary>
    [HideInInspector]
    public float countdown;

    private void Awake()
    {
        // The action name is the runtime type name, so a subclass reports its own name rather than
        // CountdownAction.
        action = GetType().Name;
    }

    public override void Start()
    {
        base.Start();
        // A countdown of zero counts as unset and leaves the input field text as it is.
        if (countdown != 0)
        {
            time.text = countdown.ToString();
        }
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);
        // The coroutine runs up to its first yield here, so it reads time.text before countdown is
        // updated on the next line.
        StartCoroutine(Timer());
        countdown = float.Parse(time.text);
    }

    /// <summary>
    /// Function for starting the countdown
    /// </summary>
    private IEnumerator Timer()
    {
        Debug.Log("Waiting for " + time.text + " seconds");
        yield return new WaitForSeconds( float.Parse(time.text));
        Debug.Log("next...");
        // Only the first output fires once the wait has elapsed.
        TriggerOutput(outPuts[0].name);
    }

    /// <summary>
    /// Called when input field has been changed. Checks if value is a float and sets it.
    /// </summary>
    /// <param name="value"></param>
    public void InputEnded(string value)
    {
        try
        {
            countdown = float.Parse(time.text);
        }
        catch (Exception)
        {
            // Text that does not parse as a float is replaced by "0", and countdown keeps its
            // previous value.
            time.text = "0";
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Stored as a float under "time". The constructor reads it back with GetSingle.
        info.AddValue("time",float.Parse(time.text));
    }

    public CountdownAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        countdown = info.GetSingle("time");
        try
        {
            if (time)
            {
                time.text = countdown.ToString();
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
