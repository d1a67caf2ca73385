using GILES;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class TagCloud : MonoBehaviour
{
    public List<string> tags = new List<string>();
    public string filePath;

    public void Save()
    {
        // Writes one tag per line to filePath plus ".tag", and hands the tags to GlobalTagManager
        // under the key TryLoad reads back.
        File.WriteAllLines(filePath + ".tag", tags);
        GlobalTagManager.instance.Save(filePath, tags);
    }
    public bool SearchHelp(string value)
    {
        // An empty list triggers a reload, so untagged assets retry on every search.
        if (tags.Count == 0)
            TryLoad();
        foreach (var tag in tags)
        {
            // Substring match ignoring case: the browser's search hands in a lower-cased value.
            if (tag.ToLower().Contains(value))
                return true;
        }
        return false;
    }
    public void Load()
    {
        tags = File.ReadAllLines(filePath + ".tag").ToList();
    }
    public void TryLoad()
    {
        try
        {
            Load();
        }
        catch (Exception)
        {
            tags = GlobalTagManager.instance.GetTags(filePath).ToList();
        }
    }
}
