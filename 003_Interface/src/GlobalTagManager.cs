using System;
using System.Collections.Generic;
using GILES;

/// <summary>
/// Keeps one newline-joined tag string per file name.
/// </summary>
public class GlobalTagManager : pb_MonoBehaviourSingleton<GlobalTagManager>
{	
   private readonly Dictionary<string, string> globalTags = new Dictionary<string, string>();
    
    // Method to add or modify a tag for a file
    public void Save(string fileName, List<string> tags)
    {
        var tagString = "";
        foreach (var tag in tags)
        {
		    // Each tag gets a trailing newline, so a tag containing '\n' reads back as several.
		    tagString += $"{tag}\n";
	    }
        if (globalTags.ContainsKey(fileName))
        {
            globalTags[fileName] = tagString;
        }
        else
        {
            globalTags.Add(fileName, tagString);
        }
    }

    // Method to retrieve tags for a specific file
    public string[] GetTags(string fileName)
    {
        // An unknown file gives an empty array, never null.
        var tags = new string[]{};
        if (globalTags.ContainsKey(fileName))
        {
	        // "a\nb\n" reads back as ["a", "b"]; the empty piece after each tag's newline is dropped.
	        tags = globalTags[fileName].Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
        return tags;
    }

    // Save data method
    public byte[] GetData()
    {
	    string data = "";
	    foreach (KeyValuePair<string, string> pair in globalTags)
	    {
		    // Base64 uses neither ';' nor '\n', so names and tags containing them cannot break the
		    // line format.
		    data += $"{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pair.Key))};{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pair.Value))}\n";
	    }

	    return System.Text.Encoding.UTF8.GetBytes(data);
    }

    // Load data method
    public void LoadData(byte[] data)
    {
	    // Loading replaces all tags. A duplicate file name in the data makes Add throw, leaving a
	    // partial load.
	    globalTags.Clear();
	    var deserializedData = System.Text.Encoding.UTF8.GetString(data);
	    var splitString = deserializedData.Split('\n');
	    foreach (var cur in splitString)
	    {
		    // Skips the empty piece after the final newline.
		    if (!string.IsNullOrEmpty(cur))
		    {
			    var curArr = cur.Split(';');
			    globalTags.Add(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(curArr[0])), System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(curArr[1])));
		    }
	    }
    }
}
