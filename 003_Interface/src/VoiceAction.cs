/*
 * A node action that speaks its text with text-to-speech in a chosen language when triggered, then
 * passes the trigger on through its first output. At Start, the language dropdown is filled from
 * VoiceTTS.InstalledLanguages and a saved choice is restored. The text and the language are saved
 * and restored through ISerializable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization;

public class VoiceAction : ActionObject, ISerializable
{
    private bool once = true;

    public Dropdown selector;
    public InputField inputField;

    internal string selectedLanguage;
    internal string textToSpeak;

    /// <summary>
    /// Reads the "lang" and "textToSpeak" keys that GetObjectData writes.
    /// </summary>
    public VoiceAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        selectedLanguage = (string) info.GetValue("lang", typeof(string));
        textToSpeak = info.GetString("textToSpeak");
    }

    private bool deactivated = false;

    public override void Start()
    {
        base.Start();

        // Restored text is shown only when an input field is assigned.
        if (!string.IsNullOrEmpty(textToSpeak) && inputField)
        {
            inputField.text = textToSpeak;
        }

        FillDropdown();

        selector.onValueChanged.AddListener(OnDropdownChanged);
    }


    private void FillDropdown()
    {
        // Clear all previous options
        selector.ClearOptions();

        var languages = VoiceTTS.InstalledLanguages();
        // With no installed languages the dropdown stays empty and selectedLanguage keeps its
        // value.
        if (languages.Length == 0)
        {
            return;
        }

        foreach (var lang in languages)
        {
            selector.options.Add(new Dropdown.OptionData(lang));
        }

        // A saved language missing from the list leaves the dropdown value unchanged, but
        // selectedLanguage keeps the saved name.
        if (!string.IsNullOrEmpty(selectedLanguage))
        {
            for (var i = 0; i < selector.options.Count; i++)
            {
                if (selector.options[i].text != selectedLanguage) continue;
                selector.value = i;
                // Called directly because FillDropdown runs before Start adds the onValueChanged
                // listener.
                OnDropdownChanged(i);
                break;
            }
        }
        else
        {
            // With nothing saved, the first installed language is chosen. Both lines set the same
            // name.
            OnDropdownChanged(0);
            selectedLanguage = languages[0];
        }
    }

    /// <summary>
    /// Finishing an edit stores the text and speaks it at once.
    /// </summary>
    public void OnTextEditFinished(string value)
    {
        textToSpeak = value;
        VoiceTTS.Speak(textToSpeak, selectedLanguage);
    }

    public void OnDropdownChanged(int value)
    {
        selectedLanguage = selector.options[value].text;
    }

    public override void Deactivate()
    {
        base.Deactivate();
        deactivated = true;
    }

    public override void Triggered(string id)
    {
        if(deactivated) return;
        // Set to true just before the check, so TriggerNow runs on every trigger that passes the
        // deactivated check.
        once = true;
        base.Triggered(id);
        VoiceTTS.Speak(textToSpeak, selectedLanguage);
        if (once)
        {
            once = false;
            TriggerNow();
        }
    }

    /// <summary>
    /// Fires the first output and turns the status image green. This requires at least one output.
    /// </summary>
    public void TriggerNow()
    {
        TriggerOutput(outPuts[0].name);
        statusImg.color = Color.green;
    }

    /// <summary>
    /// The key names must match the ones the serialization constructor reads.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("lang", selectedLanguage, typeof(string));
        info.AddValue("textToSpeak", textToSpeak, typeof(string));
    }
}
