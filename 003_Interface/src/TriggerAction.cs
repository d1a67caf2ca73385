/*
 * An action that spawns a trigger volume from a prefab under "SpawnPoint" and registers itself
 * with the volume's TriggerActionHelper. While authoring, the volume is selected and placed, and
 * its local pose is stored when it is deselected. Triggered applies that pose and activates the
 * volume; TriggerNow fires the first output, turns the status image green and hides the volume
 * again. The pose, the visibility flag and the once flag are serialized.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Policy;
using GILES;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class TriggerAction : ActionObject, ISerializable
{
    public GameObject triggerPrefab;
    protected GameObject triggerGo;
    bool triggerDone;
    /// <summary>
    /// Once mode by default: TriggerNow fires only the first time.
    /// </summary>
    internal bool triggerOnce = true;
    public Toggle visuals;
    public Toggle once;
    internal bool showVisuals = false;

    /// <summary>
    /// A zero vector is read as "not set" below, so a stored value of exactly (0,0,0) is never
    /// applied and the object keeps its current one.
    /// </summary>
    public Vector3 triggerPosition;
    public Vector3 triggerRotation;
    public Vector3 triggerScale;

    // Start is called before the first frame update
    public override void Start()
    {
        base.Start();
        // Skipped when OverrideTriggerObject supplied the object before Start; then no prefab is
        // spawned and no selection listener is registered here.
        if (!triggerGo)
        {
            // Spawned as a child of "SpawnPoint", so the stored values are local to it.
            triggerGo = Instantiate(triggerPrefab, GameObject.Find("SpawnPoint").transform);
            triggerGo.GetComponent<TriggerActionHelper>().SetTAParent(this);
            pb_Selection.AddOnRemovedFromSelectionListener(OnRemovedFromSelection);
        }
    }

    public void OnValueChanged(bool value)
    {
        showVisuals = value;
    }

    public void OnValueChangedOnce(bool value)
    {
        triggerOnce = value;
    }

    /// <summary>
    /// Applies the stored pose, mirrors showVisuals and triggerOnce into the toggles when they
    /// exist, rebinds the parent and hides the volume until Triggered.
    /// </summary>
    public void SetTriggerTransformNow()
    {
        if (triggerPosition != new Vector3())
            triggerGo.transform.localPosition = triggerPosition;
        if (triggerRotation != new Vector3())
            triggerGo.transform.localEulerAngles = triggerRotation;
        if (triggerScale != new Vector3())
            triggerGo.transform.localScale = triggerScale;

        if (visuals)
        {
            visuals.isOn = showVisuals;
        }

        if (once)
        {
            once.isOn = triggerOnce;
        }

        triggerGo.GetComponent<TriggerActionHelper>().SetTAParent(this);
        triggerGo.SetActive(false);
    }

    /// <summary>
    /// When the volume is deselected, it is hidden, Btn_StageMgr is clicked and the author's
    /// placement is captured as the stored local pose.
    /// </summary>
    private void OnRemovedFromSelection(System.Collections.Generic.IEnumerable<GameObject> selection)
    {
        if (!triggerGo)
        {
            return;
        }

        foreach (var sel in selection)
        {
            if (sel == triggerGo)
            {
                triggerGo.SetActive(false);

                GameObject.Find("Btn_StageMgr").GetComponent<Button>().onClick.Invoke();

                triggerPosition = triggerGo.transform.localPosition;
                triggerRotation = triggerGo.transform.localEulerAngles;
                triggerScale = triggerGo.transform.localScale;
            }
        }
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);
        if (triggerPosition != new Vector3())
        {
            triggerGo.transform.localPosition = triggerPosition;
        }

        if (triggerRotation != new Vector3())
        {
            triggerGo.transform.localEulerAngles = triggerRotation;
        }

        if (triggerScale != new Vector3())
        {
            triggerGo.transform.localScale = triggerScale;
        }

        // The renderer is hidden when visuals are off; SelectTrigger turns it back on for editing.
        if (!showVisuals)
        {
            triggerGo.GetComponent<MeshRenderer>().enabled = false;
        }

        triggerGo.SetActive(true);
    }

    public override void Deactivate()
    {
        Debug.Log("Trigger deactivated!");
        triggerGo.SetActive(false);
    }

    public override void Remove()
    {
        Destroy(triggerGo);
        pb_Selection.instance.OnRemovedFromSelection -= OnRemovedFromSelection;
        base.Remove();
    }

    public void TriggerNow()
    {
        // With once on, later calls do nothing; with it off, every call fires. Both paths hide the
        // volume, so it fires again only after Triggered reactivates it.
        if (triggerOnce)
        {
            if (!triggerDone)
            {
                TriggerOutput(outPuts[0].name);
                statusImg.color = Color.green;
                triggerDone = true;
                triggerGo.SetActive(false);
            }
        }
        else
        {
            TriggerOutput(outPuts[0].name);
            statusImg.color = Color.green;
            triggerGo.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the volume with its renderer and selects it for placement; releasing it runs
    /// OnRemovedFromSelection.
    /// </summary>
    public void SelectTrigger()
    {
        triggerGo.SetActive(true);
        triggerGo.GetComponent<MeshRenderer>().enabled = true;

        pb_Selection.SetSelection(triggerGo);
        GameObject.Find("Btn_StageMgr").GetComponent<Button>().onClick.Invoke();
    }

    public GameObject GetTriggerGO()
    {
        return triggerGo;
    }

    public void OverrideTriggerObject(GameObject o)
    {
        triggerGo = o;
        triggerGo.GetComponent<TriggerActionHelper>().SetTAParent(this);
    }

    /// <summary>
    /// Returns the first key of inIDs, or null when there is none; any exception, such as an empty
    /// key list, yields null.
    /// </summary>
    [CanBeNull]
    public string GetInput()
    {
        try
        {
            return inIDs.Keys.ToList()[0];
        }
        catch (Exception)
        {
            return null;
        }
    }

    public TriggerAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        triggerPosition = (Vector3)info.GetValue("triggerPosition", typeof(Vector3));
        triggerRotation = (Vector3)info.GetValue("triggerRotation", typeof(Vector3));
        triggerScale = (Vector3)info.GetValue("triggerScale", typeof(Vector3));

        // Both flags share one try: if showVisuals is missing, triggerOnce is not read and keeps
        // its default of true.
        try
        {
            showVisuals = info.GetBoolean("showVisuals");
            triggerOnce = info.GetBoolean("triggerOnce");
        }
        catch (Exception e)
        {
        }
    }

    public new void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // The pose comes from the live object rather than the stored fields, so triggerGo must
        // exist when saving.
        info.AddValue("triggerPosition", triggerGo.transform.localPosition, typeof(Vector3));
        info.AddValue("triggerRotation", triggerGo.transform.localEulerAngles, typeof(Vector3));
        info.AddValue("triggerScale", triggerGo.transform.localScale, typeof(Vector3));

        info.AddValue("showVisuals", showVisuals, typeof(bool));
        info.AddValue("triggerOnce", triggerOnce, typeof(bool));
    }
}
