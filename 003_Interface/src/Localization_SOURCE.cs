using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Localization source: the texts of Localization.json (key to English text, embedded in the
/// assembly). At start it writes the text of every Localization_KEY into the Text beside it.
/// </summary>
public class Localization_SOURCE : MonoBehaviour
{
    public static Localization_SOURCE Instance { get; private set; }

    private Dictionary<string, string> texts;

    void Awake()
    {
        Instance = this;
        using (Stream stream = typeof(Localization_SOURCE).Assembly.GetManifestResourceStream("Localization.json"))
        using (StreamReader reader = new StreamReader(stream))
        {
            texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
        }
    }

    void Start()
    {
        foreach (Localization_KEY key in FindObjectsOfType<Localization_KEY>())
        {
            Text text = key.GetComponent<Text>();
            if (text)
            {
                text.text = TranslateText(key.KeyID);
            }
        }
    }

    /// <summary>
    /// Unknown keys come back unchanged, so callers may pass plain text as well.
    /// </summary>
    public string TranslateText(string key)
    {
        string text;
        return key != null && texts.TryGetValue(key, out text) ? text : key;
    }
}
