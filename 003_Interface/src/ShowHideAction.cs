using System;
using System.Collections;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.UI;
using GILES;
using JetBrains.Annotations;

/// <summary>
/// Action that shows or hides a selected scene object when triggered.
/// </summary>
public class ShowHideAction : ActionObject, ISerializable
{
    public Text title;
    public GameObjectPreview gop;

    internal bool Show;
    
    public string canvasSelectorName = "Canvas_selector";
    //tool canvas
    public Toggle showHideToggle;
    //holds the actual 3d object
    [SerializeField]
    private GameObject selectedGO;

    private GameObject canvasSelector;
    //hash of the selected object read on deserialization
    public string selectedHash = "";

    //toggle callback, sets show or hide mode
    public void OnValueChanged(bool value)
    {
        Show = value;
        // The label shows the toggle's opposite mode: while Show is false it reads "Show".
        title.text = !Show ? Macro.T("Show") : Macro.T("Hide");
    }

    //implements abstract method in action script
    public override void Triggered(string id)
    {
        statusImg.color = Color.green;
        // The object is set active to !Show. The ?. check skips only a true null, not a destroyed
        // Unity object.
        selectedGO?.SetActive(!Show);
    }

    public void SetGameObject(GameObject go)
    {
        if (go == null) return;

        // The preview is reinitialized when it already held an asset and initialized on first use.
        var prevInit = gop.asset != null;
        gop.asset = go;

        if(!gop.enabled)
            gop.enabled = true;


		if (prevInit)
		{
            gop.ReInitialize();
		}
		else
		{
            gop.Initialize();
        }

        selectedGO = go;

        // Expects an ObjectDroppedEvent in the children to show the selected name.
        GetComponentInChildren<ObjectDroppedEvent>().NameText.text = go.name;
    }



    //when going from another scene to game scene, a more handled way of fumbleing the code is needed
    public  IEnumerator SetGameObjectJob(string hash)
	{
        // Waits until the end of the frame so objects from the loaded scene can be found by hash.
        yield return new WaitForEndOfFrame();
         SetGameObject(hash);
        title.text = !Show ? Macro.T("Show") : Macro.T("Hide");
        // Setting isOn fires OnValueChanged when the value changes, which writes Show back with
        // the same value.
        showHideToggle.isOn = Show;
	}

    public override void Deactivate()
    {
        selectedGO = null;
    }

    public void SetGameObject(string hash)
    {
        // An empty hash means nothing was selected, and the current preview is kept.
        if (hash == "")
        {
            return;
        }

        var prevInit = gop.asset != null;
        gop.asset = HashingManager.instance.GetGOFromHash(hash);

        // On an unknown hash the preview asset has already been set to null and selectedGO keeps
        // its old value.
        if(gop.asset == null)
		{
            return;
		}

        if (!gop.enabled)
            gop.enabled = true;


        if (prevInit)
        {
            gop.ReInitialize();
        }
        else
        {
            gop.Initialize();
        }

        selectedGO = gop.asset;

        GetComponentInChildren<ObjectDroppedEvent>().NameText.text = gop.asset.name;
    }

    /// <summary>
    /// sets tool gameobject when clicked
    /// </summary>
    public void SetSelectedGO()
    {
        SetGameObject(pb_Selection.activeGameObject);
        // Puts the canvases back as they were before TriggerSelection and unregisters, so the next
        // selection does not call this twice.
        canvasSelector.GetComponent<Canvas>().enabled = false;
        GetComponentInParent<Canvas>().enabled = true;
        //remove listener
        canvasSelector.GetComponentInChildren<Button>().onClick.RemoveListener(SetSelectedGO);

        pb_Selection.Clear();
    }

    public void TriggerSelection()
    {
        if (!canvasSelector)
        {
            // The lookup is cached after the first success.
            canvasSelector = GameObject.Find(canvasSelectorName);
        }

        if (!canvasSelector)
        {
            Debug.LogError(canvasSelectorName + " not found!");
            return;
        }

        GetComponentInParent<Canvas>().enabled = false;
        //add listener
        canvasSelector.GetComponentInChildren<Button>().onClick.AddListener(SetSelectedGO);
        canvasSelector.GetComponent<Canvas>().enabled = true;
        // Clears the transform tool so the click only selects.
        pb_SelectionHandle.instance.SetTool(Tool.None);
    }

    [CanBeNull]
    /// <summary>
    /// returns the selected gameobject
    /// </summary>
    /// <returns> returns the selected gameobject, or null</returns>
    public GameObject GetGameObject()
    {
        return selectedGO;
    }

    /// <summary>
    /// PB standard on serialization
    /// </summary>
    public new void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);

        info.AddValue("selectedGO", selectedGO, typeof(GameObject));
        info.AddValue("Show", Show, typeof(bool));
        //fails when not in forms and without hash
        try
        {
            // A missing selection or HashHolder throws, and then the hash is simply left out of
            // the data.
            info.AddValue("selectedGOHash", selectedGO.GetComponent<HashHolder>().Hash, typeof(string));
        }
        catch (Exception)
        {

        }
    }

    //calls base constructor
    public ShowHideAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        selectedGO = (GameObject)info.GetValue("selectedGO", typeof(GameObject));
        Show = info.GetBoolean("Show");

        //sometimes network sends it, sometimes we need it sometimes not.
        SerializationInfoEnumerator enums = info.GetEnumerator();
        // The hash entry may be absent, so the entries are scanned for it instead of calling
        // GetString, which would throw.
        while (enums.MoveNext())
        {
            if (enums.Current.Name == "selectedGOHash")
            {
                selectedHash = info.GetString("selectedGOHash");
                break;
            }
        }
    }

}
