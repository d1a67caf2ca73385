/*
 * Drives an asset properties window. OpenAsset fills the preview, name and extension from a
 * browser button and rebuilds the tag cloud from the asset's TagCloud. AddTag, RemoveTag and
 * AddNewTag edit that cloud and save changes through the TagCloud. The first child of the cloud is
 * never cleared, and the add button is moved last after each insertion.
 */
using GILES;
using GILES.Interface;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Helper class for anything related to properties and tags on assets
/// </summary>
public class PropertiesHelper : pb_MonoBehaviourSingleton<PropertiesHelper>
{
    public GameObject propertiesWindow;
    public GameObject tagCloud;
    public GameObject tagPrefab;
    public GameObject addnewButton;
    public GameObject inputPrefab;
    public pb_PrefabBrowserItemButton preview;
    public Text fileName, fileType;
    private pb_PrefabBrowserItemButton cached;
    internal void OpenAsset(pb_PrefabBrowserItemButton sender)
    {
        propertiesWindow.SetActive(true);
        // Only the most recently opened button is kept; its forceRender is cleared before the new
        // sender replaces it.
        if (cached)
            cached.forceRender = false;
        cached = sender;
        preview.asset = sender.asset;
        preview.previewImg.texture = sender.previewComponent.texture;
        preview.previewImg.gameObject.SetActive(preview.previewImg.texture != null);
        fileName.text = sender.asset.name;
        // Keeps the text after the last dot, so "chair.fbx" gives "fbx". A name with no dot yields
        // the whole name, since LastIndexOf returns -1.
        fileType.text = sender.asset.name.Remove(0, sender.asset.name.LastIndexOf(".") + 1);
        CleanTagCloud();
        var tags = preview.asset.GetComponent<TagCloud>();
        tags?.TryLoad();
        if (tags != null)
            foreach (var t in tags.tags)
            {
                AddTag(t);
            }
    }

    public void Close()
    {
        cached.forceRender = false;
    }
    private void CleanTagCloud()
    {
        // Destroy is deferred until the frame ends, so indexes stay stable during the loop. With
        // five children, indexes 1 to 3 are removed and the first and last remain.
        for (int i = 0; i < tagCloud.transform.childCount-2; i++)
        {
            Destroy(tagCloud.transform.GetChild(i + 1).gameObject);
        }
    }
    internal float GetTextWidth(Text t)
    {
        var generator = new TextGenerator(); // The generator makes the calcs.
        var rectTransform = t.rectTransform;
        var settings = t.GetGenerationSettings(rectTransform.rect.size);
        return generator.GetPreferredWidth(t.text, settings);
    }
    internal void AddTag(string tagName, bool isNew = false)
    {
        if (string.IsNullOrEmpty(tagName) || string.IsNullOrWhiteSpace(tagName))
            return;
        var tag = Instantiate(tagPrefab, tagCloud.transform);
        tag.name = tagName;
        var lable = tag.GetComponentInChildren<Text>();
        lable.text = tagName;
        var tagSize = tag.GetComponent<LayoutElement>();
        tagSize.preferredHeight = 30;
        tagSize.preferredWidth = GetTextWidth(lable) + 10 + 25;
        // Only calls with isNew write back, as TagInput's do; tags loaded in OpenAsset are only
        // displayed.
        if (isNew)
        {
            var tags = preview.asset.GetComponent<TagCloud>();
            tags.tags.Add(tagName);
            tags.Save();
        }
        addnewButton.transform.SetAsLastSibling();
    }
    public void RemoveTag(string tagName)
    {
        // Removes only the first matching entry and saves; the on-screen tag is left for the
        // caller to destroy.
        var tags = preview.asset.GetComponent<TagCloud>();
        tags.tags.Remove(tagName);
        tags.Save();
    }
    public void AddNewTag()
    {
        Instantiate(inputPrefab, tagCloud.transform);
        addnewButton.transform.SetAsLastSibling();
    }
}
