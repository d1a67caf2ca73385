/*
 * Plays a sound picked from a dropdown when triggered, and fires the first output either at once
 * or when playback stops. Start hooks the player's stop event and fills the dropdown.
 * OnDropdownChanged resolves the picked name to a file. The once flag set by Triggered lets only
 * the stop of a triggered playback fire the output.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GILES.Interface;

/// <summary>
/// Action that plays the selected sound file when triggered
/// </summary>
public class SoundAction : ActionObject, ISerializable
{
    /// <summary>
    /// File selector
    /// </summary>
    public Dropdown selector;

    /// <summary>
    /// Audio player used for playback
    /// </summary>
    public NAudioPlayer player;

    internal string selectedSound;
    internal bool triggerNextOnSoundEnd;
    /// <summary>
    /// Guards Player_SoundStopped so the output fires once per trigger; only Triggered sets it.
    /// </summary>
    private bool once;
    private bool deactivated;

    public override void Start()
    {
        base.Start();
        player.SoundStopped += Player_SoundStopped;

        FillDropdown();
        // The listener is added after FillDropdown, so setting selector.value there does not also
        // run OnDropdownChanged through the event; FillDropdown calls it directly instead.
        selector.onValueChanged.AddListener(OnDropdownChanged);

        //restore toggle state from loaded data
        if (triggerNextOnSoundEnd)
            GetComponentInChildren<Toggle>().isOn = true;
    }

    private void Player_SoundStopped(object sender, EventArgs e)
    {
        // Stops caused by PlayStopPreview or by the StopAudio in OnDropdownChanged arrive with
        // once false and are ignored.
        if (!once) return;
        once = false;
        statusImg.color = Color.red;
        if (triggerNextOnSoundEnd) TriggerNow();
    }

    public void PlayStopPreview()
    {
        if (player.isPlaying)
        {
            player.StopAudio();
        }
        else
        {
            player.PlayAudio();
        }
    }

    private void FillDropdown()
    {
        selector.ClearOptions();
        //fill the selector dropdown with the sounds
        var Sounds = FindObjectOfType<pb_PrefabBrowser>().Sounds.transform;
        var texts = Sounds.GetComponentsInChildren<Text>();

        for (int i = 0; i < texts.Length; i++)
        {
            selector.options.Add(new Dropdown.OptionData(texts[i].text));

        }

        // A saved name that is not among the options selects nothing and leaves the player's file
        // path unchanged; with no saved name the first option is used.
        if (!string.IsNullOrEmpty(selectedSound))
        {
            for (int i = 0; i < selector.options.Count; i++)
            {
                if (selector.options[i].text == selectedSound)
                {
                    selector.value = i;
                    OnDropdownChanged(i);
                    break;
                }
            }
        }
        else
        {
            OnDropdownChanged(0);
        }
    }

    public void OnDropdownChanged(int value)
    {
        //stop before swapping
        player.StopAudio();

        selectedSound = selector.options[value].text;
        // The option text is used as the search pattern, matched in every folder below the
        // streaming assets; selectedSound is set even when the search fails.
        string[] foundFiles = Directory.GetFiles(Application.streamingAssetsPath, selector.options[value].text, SearchOption.AllDirectories);

        // Zero or several matches only log an error, so the player keeps its previous file.
        if (foundFiles.Length == 1)
        {
            player.SetFilePath(foundFiles[0]);
        }
        else
        {
            Debug.LogError("More than one sound file found with the same name! (or zero)");
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        deactivated = true;
    }

    public override void Triggered(string id)
    {
        // Deactivate sets this for good; nothing in this class clears it.
        if (deactivated)
            return;
        once = true;
        base.Triggered(id);
        player.PlayAudio();
        // In end-of-sound mode the output is left to Player_SoundStopped.
        if (triggerNextOnSoundEnd) return;
        TriggerNow();
    }

    public void OnToggleChanged(bool value)
    {
        this.triggerNextOnSoundEnd = value;
    }

    public void TriggerNow()
    {
        
        TriggerOutput(outPuts[0].name);
        statusImg.color = Color.green;
    }
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        info.AddValue("selectedSound", selectedSound, typeof(string));
        info.AddValue("triggerNextOnSoundEnd", triggerNextOnSoundEnd, typeof(bool));
    }

    public SoundAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        selectedSound = (string)info.GetValue("selectedSound", typeof(string));
        // GetBoolean throws when the key is absent, so data without it leaves
        // triggerNextOnSoundEnd false.
        try
        {
            triggerNextOnSoundEnd = info.GetBoolean("triggerNextOnSoundEnd");
        }
        catch (Exception)
        {

        }
    }
}
