using System;
using System.Collections;
using System.Runtime.Serialization;
using GILES;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Step that fires once the trainee, after the trigger, has looked at the selected object for
/// timeToWatch seconds in total. The object is picked through the GILES selection and saved by its
/// hash.
/// </summary>
public class CheckAction : ActionObject, ISerializable
{
    public Text nameText;
    public InputField timeInput;
    public string canvasSelectorName = "Canvas_selector";
    public string selectedHash = "";
    [HideInInspector]
    public float timeToWatch;

    private GameObject selectedGO;
    private GameObject canvasSelector;
    private bool activated;
    private float watched;

    public override void Triggered(string id)
    {
        base.Triggered(id);
        activated = true;
        watched = 0;
    }

    private void Update()
    {
        base.Update();
        if (!activated || !selectedGO || !GazePickupHelper.instance)
        {
            return;
        }

        // The gaze counts on the object itself or on any of its parts.
        GameObject target = GazePickupHelper.instance.target;
        if (!target || !target.transform.IsChildOf(selectedGO.transform))
        {
            return;
        }

        watched += Time.deltaTime;
        if (watched >= timeToWatch)
        {
            activated = false;
            TriggerOutput(outPuts[0].name);
            statusImg.color = Color.green;
        }
    }

    /// <summary>
    /// Called from the input field. Text that does not parse keeps the previous time.
    /// </summary>
    public void InputEnded(string value)
    {
        try
        {
            timeToWatch = Macro.StoF(value);
        }
        catch (Exception)
        {
            timeInput.text = timeToWatch.ToString();
        }
    }

    /// <summary>
    /// Waits until loading has finished, because the hash lookup needs the loaded objects.
    /// </summary>
    public IEnumerator SetGameObjectJob(string hash)
    {
        if (string.IsNullOrEmpty(selectedHash))
        {
            selectedHash = hash;
        }

        yield return new WaitForEndOfFrame();
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!string.IsNullOrEmpty(hash))
        {
            SetGameObject(HashingManager.instance.GetGOFromHash(hash));
        }
        timeInput.text = timeToWatch.ToString();
    }

    public void SetGameObject(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        selectedGO = go;
        nameText.text = go.name;
    }

    /// <summary>
    /// Shows the selection tool; SetSelectedGO takes the picked object and puts the canvases back.
    /// </summary>
    public void TriggerSelection()
    {
        if (!canvasSelector)
        {
            canvasSelector = GameObject.Find(canvasSelectorName);
        }
        if (!canvasSelector)
        {
            Debug.LogError($"{canvasSelectorName} not found!");
            return;
        }

        GetComponentInParent<Canvas>().enabled = false;
        canvasSelector.GetComponentInChildren<Button>().onClick.AddListener(SetSelectedGO);
        canvasSelector.GetComponent<Canvas>().enabled = true;

        pb_SelectionHandle.instance.SetTool(Tool.None);
    }

    public void SetSelectedGO()
    {
        SetGameObject(pb_Selection.activeGameObject);

        canvasSelector.GetComponent<Canvas>().enabled = false;
        GetComponentInParent<Canvas>().enabled = true;
        canvasSelector.GetComponentInChildren<Button>().onClick.RemoveListener(SetSelectedGO);

        pb_Selection.Clear();
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("timeToWatch", timeToWatch, typeof(float));
        // The hash of the selected object wins over the one loaded with the node.
        HashHolder holder = selectedGO ? selectedGO.GetComponent<HashHolder>() : null;
        info.AddValue("selectedGOHash", holder ? holder.Hash : selectedHash, typeof(string));
    }

    public CheckAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        timeToWatch = info.GetSingle("timeToWatch");
        selectedHash = info.GetString("selectedGOHash");
    }
}
