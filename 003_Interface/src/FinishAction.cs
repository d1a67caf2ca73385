using System;
using System.Globalization;
using System.Runtime.Serialization;
using GILES;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ActionObject for handling Finishing a level.
/// </summary>
public class FinishAction : ActionObject, ISerializable
{
    /// <summary>
    /// Did the user fail the Task? Can be set from outside the Class or in the editor via the Toggle.
    /// </summary>
    [HorizontalLine(2, EColor.Gray)]
    public bool Failed;
    /// <summary>
    /// Does this Finish-Action have a Fail-Timer? Can be set from outside the Class or in the editor via the Toggle.
    /// </summary>
    public bool FailAfter;
    /// <summary>
    /// How long since StartTimer was called. Will be saved and written to the resultsFile at the end of the Level.
    /// </summary>
    public float Timer;
    /// <summary>
    /// Is the Timer currently counting?
    /// </summary>
    public bool IsCounting;
    /// <summary>
    /// Should this Finish-Action always count as Failed at the End of the Level.
    /// </summary>
    internal bool AlwaysFail;

    /// <summary>
    /// Current time the level is running for.
    /// </summary>
    public Text currTime;
    /// <summary>
    /// Toggle for checking if the Action should automatically fail, no matter the time. Only for testing purposes (Editor).
    /// </summary>
    public Toggle alwaysFailToggle;
    /// <summary>
    /// Input for setting the time at which the level should fail. 
    /// </summary>
    public InputField inputTime;
    /// <summary>
    /// Time after which the level should fail.
    /// </summary>
    [SerializeField]
    internal float failTime;
    
    /// <summary>
    /// Called when the value of the Fail-Toggle is changed. Can be called form outside or via the editor.
    /// </summary>
    /// <param name="value">If the toggle is on.</param>
    public void OnValueChanged(bool value)
    {
        FailAfter = value;
    }
    /// <summary>
    /// Called when the value of the AlwaysFail-Toggle is changed. Can be called form outside or via the editor.
    /// </summary>
    /// <param name="value">If the toggle is on.</param>
    public void OnAlwaysFailChanged(bool value)
    {
        AlwaysFail = value;
    }
    
    /// <summary>
    /// Called to start measuring the time taken. Used for the statistics.
    /// </summary>
    public void StartTimer()
    {
        // Clears the failure flag and elapsed time so every run starts from zero.
        Failed = false;
        Timer = 0;
        IsCounting = true;
    }
    
    public override void Start()
    {
        base.Start();
        // set Toggle to the same as the Value from before the Editor starts, so the level doesn't change.
        alwaysFailToggle.isOn = AlwaysFail;
    }

    private void Update()
    {
        // Timer only advances while counting. Once stopped, the display keeps showing the last
        // value.
        if (IsCounting)
        {
            Timer += Time.deltaTime;
        }
        
        // Update Time Display
        currTime.text = Mathf.FloorToInt(Timer / 60).ToString("D2") + ":" + (Timer % 60).ToString("00.00").Replace(',', '.');

        // check for timeout. Only if the level isn't already Failed.
        if (!Failed && FailAfter && Timer > failTime)
        {
            // Failed is set first so a timeout is reported only once per run. A later Triggered
            // call then takes the failure output without reporting again.
            Failed = true;

            MiscLogicManager.instance.LevelFailed(Timer);
            SavedUser.instance.LevelFinished(false, Timer, HandStatistics.instance.GetPercent());
        }
    }

    /// <summary>
    /// Gets triggered when another actionObject calls it.
    /// Activates the end of of the Level, and saves the results in the trace file.
    /// </summary>
    /// <param name="id"></param>
    public override void Triggered(string id)
    {
        // Triggers before StartTimer, or after the level has ended, are ignored. The loop below
        // stops every finish action, so only the first one to be triggered ends the level.
        if (!IsCounting)
        {
            return;
        }

        // The failure or AlwaysFail path uses output 1 and success uses output 0, so outPuts needs
        // at least two entries.
        base.Triggered(id);

        // trigger the correct output
        TriggerOutput(AlwaysFail || Failed ? outPuts[1].name : outPuts[0].name);

        // A timeout failure was already reported in Update, so only success or AlwaysFail are
        // recorded here.
        if (!Failed && !AlwaysFail)
        {
            MiscLogicManager.instance.LevelEnded(Timer);
           
            // save the finish of the level in SavedUser
            SavedUser.instance.LevelFinished(true, Timer, HandStatistics.instance.GetPercent());
        }
        // save failure of the level in SavedUser if the AlwaysFail toggle is active. Used for testing purposes only (Editor).
        else if (AlwaysFail)
        {
            // AlwaysFail reports LevelEnded rather than LevelFailed, but records the result as not
            // passed.
            MiscLogicManager.instance.LevelEnded(Timer);

            SavedUser.instance.LevelFinished(false, Timer, HandStatistics.instance.GetPercent());
        }

        IsCounting = false;

        // clear the replay
        ReplayLogic.instance.StageStarted = false;

        // stop tracking the hands
        HandStatistics.instance.StopCollecting(true);

        // stop all finish actions just to be sure
        foreach (FinishAction finish in FindObjectsOfType<FinishAction>())
        {
            finish.IsCounting = false;
        }
    }

    /// <summary>
    /// Called from the InputField when used. Checks input for correctness and sets failTime accordingly.
    /// </summary>
    /// <param name="input">Inputfield value</param>
    public void InputEnded(string input)
    {
        // An empty field sets failTime to 0. With FailAfter on, the level then fails on the first
        // frame that advances Timer.
        if (input == "")
        {
            failTime = 0;
            return;
        }
        NumberFormatInfo formatInfo = CultureInfo.CurrentCulture.NumberFormat;
        // Both ',' and '.' become the current culture's number decimal separator so float.Parse
        // accepts either form. For example, "1.5" and "1,5" both give 1.5.
        input = input.Replace(',', formatInfo.NumberDecimalSeparator[0]);
        input = input.Replace('.', formatInfo.NumberDecimalSeparator[0]);
        
        inputTime.text = input;
        if (input.Contains(":"))
        {
            // Minutes:seconds form, e.g. "2:30" gives 150. The minutes part must be an integer.
            string[] split = input.Split(':');
            if (int.TryParse(split[0], out int minutes) && float.TryParse(split[1], out float seconds))
            {
                failTime = minutes * 60 + seconds;
            }
        }
        else if (float.TryParse(input, out float seconds))
        {
            failTime = seconds;
        }

        // Reformats as mm:ss.ss, e.g. 95.5 gives "01:35.50"; text that does not parse keeps the
        // previous failTime and shows it. Update shows currTime in the same format.
        inputTime.text = Mathf.FloorToInt(failTime / 60).ToString("D2") + ":" + (failTime % 60).ToString("00.00").Replace(',', '.');
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // These keys must match the names read back in the constructor.
        info.AddValue("FailAfter", FailAfter, typeof(bool));
        info.AddValue("AlwaysFail", AlwaysFail, typeof(bool));
        info.AddValue("failTime", failTime, typeof(float));
    }

    public FinishAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        FailAfter = info.GetBoolean("FailAfter");
        failTime = info.GetSingle("failTime");
        try
        {
            // Read inside a try so data saved without this entry still loads, leaving AlwaysFail
            // false.
            AlwaysFail = info.GetBoolean("AlwaysFail");
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
