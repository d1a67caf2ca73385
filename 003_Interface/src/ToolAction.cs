/*
 * Drives a tool-use step. While authoring, the tool picked in the dropdown is selected and moved,
 * and its pose on release becomes the target; for the grease brush a target object is picked
 * instead, and trigger objects are generated over its mesh. Once the step is Triggered, Update
 * polls each frame until the chosen tool is within the position and rotation tolerances of the
 * target, then fires the first output; the wrench is first snapped to the target and fires later
 * through TorqueWrench's screwedIn event. In Training mode a ghost copy marks the target pose. The
 * target pose, the tool index and the target object's hash are serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GILES;
using JetBrains.Annotations;
using NaughtyAttributes;
using Newtonsoft.Json;
using ThreeDXMLLoader.MonoBehaviours;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

public class ToolAction : ActionObject, ISerializable
{
    /// <summary>
    /// Written to and read from serialization and set by OnSelectionChanged; the tool used
    /// everywhere below comes from drop.value instead.
    /// </summary>
    internal int toolIndex = 0;
    /// <summary>
    /// Values must match the dropdown option indices, because drop.value is cast straight to this
    /// enum.
    /// </summary>
    private enum Tool { Screwdriver = 0, Scanner = 1, Wrench = 2, SeegerPlier = 3, Filctoll = 4, GreaseBrush = 5 };
    public Dropdown drop;
    
    internal Vector3 targetPosition;
    internal Vector3 targetRotation;
    /// <summary>
    /// activated is set by Triggered and cleared on completion; done stays true afterwards, so
    /// Update stops checking.
    /// </summary>
    private bool activated;
    private bool done;

    private GameObject screwdriver;
    private GameObject scanner;
    private GameObject wrench;
    private GameObject seeger_plier;
    private GameObject filctoll;
    private GameObject brush;

    /// <summary>
    /// Pose the tool had before authoring moved it, put back in OnRemovedFromSelection.
    /// </summary>
    private Vector3 currpos;
    private Vector3 currrot;

    /// <summary>
    /// Ghost copy made by ShowHighLight; destroyed when a new one is shown or the step completes.
    /// </summary>
    private GameObject highlightObject;

    /// <summary>
    /// Object whose mesh receives the grease-brush triggers; set from the selection or resolved
    /// from a saved hash.
    /// </summary>
    private GameObject selectedGO = null;

    [SerializeField]
    private GameObject canvasSelector;

    public Material highlightMaterial;

    public override void Start()
    {
        base.Start();
        // Tools are found by scene object name, and GameObject.Find only returns active objects,
        // so they must be active when this runs.
        scanner = GameObject.Find("scanner");
        screwdriver = GameObject.Find("screwdriver");
        wrench = GameObject.Find("torque wrench");
        seeger_plier = GameObject.Find("seeger_plier");
        filctoll = GameObject.Find("filctoll");
        brush = GameObject.Find("brush");
        canvasSelector = GameObject.Find("Canvas_selector");
    }

    /// <summary>
    /// Lets the author record a target pose. The tool's current pose is stored first so it can be
    /// put back once the author releases the tool.
    /// </summary>
    public void SetToolPosition()
    {
        GameObject tool;
        currpos = new Vector3();
        switch ((Tool)drop.value)
        {
            case Tool.Screwdriver:
                tool = screwdriver;
                break;
            case Tool.Scanner:
                tool = scanner;
                break;
            case Tool.Wrench:
                tool = wrench;
                break;
            case Tool.SeegerPlier:
                tool = seeger_plier;
                break;
            case Tool.Filctoll:
                tool = filctoll;
                break;
            case Tool.GreaseBrush:
                // The grease brush has no pose to record: the selector canvas replaces this one,
                // and its button calls OnGreaseTargetSelected.
                GetComponentInParent<Canvas>().enabled = false;
                canvasSelector.GetComponent<Canvas>().enabled = true;
                canvasSelector.GetComponentInChildren<Button>().onClick.AddListener(OnGreaseTargetSelected);
                return;
            default:
                tool = null;
                break;
        }

        // Selects the tool so the author can move it; the Btn_StageMgr click and the listener pair
        // with the second click and the unsubscribe in OnRemovedFromSelection.
        pb_Selection.SetSelection(tool);
        currpos = tool.transform.position;
        currrot = tool.transform.eulerAngles;
        GameObject.Find("Btn_StageMgr").GetComponent<Button>().onClick.Invoke();
        pb_Selection.AddOnRemovedFromSelectionListener(OnRemovedFromSelection);
    }

    private void OnGreaseTargetSelected()
    {
        // Listeners are cleared first so the selector button cannot run this again on a later
        // click.
        canvasSelector.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
        selectedGO = pb_Selection.activeGameObject;
        StartCoroutine(TriggerCollGen());

        GetComponentInParent<Canvas>().enabled = true;
        canvasSelector.GetComponent<Canvas>().enabled = false;
    }

    private void OnRemovedFromSelection(IEnumerable<GameObject> selection)
    {
        foreach (var sel in selection)
        {
            // The brush is not in this list; the pose recorded comes from the dropdown's tool, not
            // necessarily from sel.
            if (sel == screwdriver || sel == scanner || sel == wrench || sel == seeger_plier || sel == filctoll)
            {
                GameObject.Find("Btn_StageMgr").GetComponent<Button>().onClick.Invoke();

                switch ((Tool)drop.value)
                {
                    case Tool.Screwdriver:
                        // The released pose becomes the target, and the tool jumps back to where
                        // it was before authoring.
                        targetPosition = screwdriver.transform.position;
                        targetRotation = screwdriver.transform.eulerAngles;

                        screwdriver.transform.eulerAngles = currrot;
                        screwdriver.transform.position = currpos;
                        break;
                    case Tool.Scanner:
                        targetPosition = scanner.transform.position;
                        targetRotation = scanner.transform.eulerAngles;

                        scanner.transform.eulerAngles = currrot;
                        scanner.transform.position = currpos;
                        break;
                    case Tool.Wrench:
                        targetPosition = wrench.transform.position;
                        targetRotation = wrench.transform.eulerAngles;

                        wrench.transform.eulerAngles = currrot;
                        wrench.transform.position = currpos;
                        break;
                    case Tool.SeegerPlier:
                        targetPosition = seeger_plier.transform.position;
                        targetRotation = seeger_plier.transform.eulerAngles;

                        seeger_plier.transform.eulerAngles = currrot;
                        seeger_plier.transform.position = currpos;
                        break;
                    case Tool.Filctoll:
                        targetPosition = filctoll.transform.position;
                        targetRotation = filctoll.transform.eulerAngles;

                        filctoll.transform.eulerAngles = currrot;
                        filctoll.transform.position = currpos;
                        break;
                }

                // Unsubscribing means only the first release after SetToolPosition records a
                // target.
                pb_Selection.instance.OnRemovedFromSelection -= OnRemovedFromSelection;
            }
        }
    }

    /// <summary>
    /// Per-axis tolerance in world units: 0.05 on x and y, 0.09 on z, and a difference exactly at
    /// the limit still passes. With target (1,1,1), a tool at (1.04,0.97,1.08) passes, while x at
    /// 1.06 fails.
    /// </summary>
    protected bool InGoodPos(Transform t)
    {
        var good = true;

        if (Math.Abs(t.position.x - targetPosition.x) > 0.05f)
        {
            good = false;
        }

        if (Math.Abs(t.position.y - targetPosition.y) > .05f)
        {
            good = false;
        }

        if (Math.Abs(t.position.z - targetPosition.z) > 0.09f)
        {
            good = false;
        }

        return good;
    }

    protected bool InGoodRot(Transform t)
    {
        // The direct angle between the two rotations is tried first; anything under 25 degrees is
        // enough.
        if (Quaternion.Angle(t.rotation, Quaternion.Euler(targetRotation)) < 25f)
        {
            return true;
        }

        // The fallback compares Euler angles axis by axis after Clamp0360. A difference under 25
        // or over 335 counts, so 350 against 10 (difference 340) matches across the wrap.
        byte matchedAxes = 0;

        // Old detection method ALL axis
        if (Math.Abs(Clamp0360(t.eulerAngles.x) - Clamp0360(targetRotation.x)) < 25f ||
            Math.Abs(Clamp0360(t.eulerAngles.x) - Clamp0360(targetRotation.x)) > 335f)
        {
            matchedAxes++;
        }

        if (Math.Abs(Clamp0360(t.eulerAngles.y) - Clamp0360(targetRotation.y)) < 25f ||
            Math.Abs(Clamp0360(t.eulerAngles.y) - Clamp0360(targetRotation.y)) > 335f)
        {
            matchedAxes++;
        }

        if (Math.Abs(Clamp0360(t.eulerAngles.z) - Clamp0360(targetRotation.z)) < 25f ||
            Math.Abs(Clamp0360(t.eulerAngles.z) - Clamp0360(targetRotation.z)) > 335f)
        {
            matchedAxes++;
        }

        // Two matching axes out of three are enough.
        if (matchedAxes >= 2)
        {
            return true;
        }

        // alt versions
        matchedAxes = 0;
        if (Math.Abs(Math.Abs(Clamp0360(t.eulerAngles.x) - Clamp0360(targetRotation.x)) - 180f) < 25f)
        {
            matchedAxes++;
        }

        if (Math.Abs(Math.Abs(Clamp0360(t.eulerAngles.y) - Clamp0360(targetRotation.y)) - 180f) < 25f)
        {
            matchedAxes++;
        }

        if (Math.Abs(Math.Abs(Clamp0360(t.eulerAngles.z) - Clamp0360(targetRotation.z)) - 180f) < 25f)
        {
            matchedAxes++;
        }

        if (matchedAxes >= 2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps any angle into [0, 360). Examples: 370 gives 370-2*360 = -350, then +360 = 10; -30
    /// gives -30-0 = -30, then 330; 360 gives 0.
    /// </summary>
    public static float Clamp0360(float eulerAngles)
    {
        var result = eulerAngles - Mathf.CeilToInt(eulerAngles / 360f) * 360f;
        if (result < 0)
        {
            result += 360f;
        }

        return result;
    }

    private void Update()
    {
        base.Update();
        // Nothing to check before Triggered starts the step or after it has finished.
        if (!activated || done)
        {
            return;
        }

        GameObject tool;
        switch ((Tool)drop.value)
        {
            case Tool.Screwdriver:
                tool = screwdriver;
                break;
            case Tool.Scanner:
                tool = scanner;
                break;
            case Tool.Wrench:
                tool = wrench;
                break;
            case Tool.SeegerPlier:
                tool = seeger_plier;
                break;
            case Tool.Filctoll:
                tool = filctoll;
                break;
            // The grease brush completes through its generated triggers calling TriggerOutput, not
            // through pose polling.
            case Tool.GreaseBrush:
                return;
            default:
                tool = null;
                break;
        }
        
        var t = tool.transform;

        // Each failed check returns early, so the test reruns next frame until the tool is in
        // place.
        if (InGoodPos(t) == false)
        {
            return;
        }
       
        // The wrench only needs the right position, because its rotation is forced to the target
        // below.
        if (!InGoodRot(t) && drop.value != (int)Tool.Wrench)
        {
            return;
        }

        if (drop.value == (int) Tool.Wrench)
        {
            var w = wrench.transform;
            // The wrench is snapped onto the target and handed to TorqueWrench; the output fires
            // later from TriggerNext when screwedIn is raised.
            w.eulerAngles = targetRotation;
            w.position = targetPosition;
            TorqueWrench.instance.StartMoving();
            TorqueWrench.instance.screwedIn.AddListener(TriggerNext);
            activated = false;
            done = true;
        }
        else
        {
            if (drop.value == (int)Tool.Screwdriver)
            {
                screwdriver.GetComponent<AudioSource>()?.Play();
            }

            if (drop.value == (int)Tool.SeegerPlier)
            {
                // When SeegerHelper refuses, returning keeps activated true, so the check repeats
                // next frame and the ghost stays.
                if (!SeegerHelper.instance.Trigger())
                {
                    return;
                }
            }

            TriggerOutput(outPuts[0].name);
            activated = false;
            done = true;
        }

        // Reached on both completion paths, removing the hint.
        Destroy(highlightObject);
    }

    /// <summary>
    /// Shows a ghost copy of the tool at the target pose as a hint, only in Training mode.
    /// </summary>
    private IEnumerator ShowHighLight()
    {
        // Any earlier ghost is removed before the mode check, so outside Training no ghost
        // remains.
        if (highlightObject)
        {
            Destroy(highlightObject);
        }

        if (MiscLogicManager.instance.mode != MiscLogicManager.CurrentMode.Training)
        {
            yield break;
        }

        yield return new WaitForEndOfFrame();

        GameObject tool;
        switch ((Tool)drop.value)
        {
            case Tool.Screwdriver:
                tool = screwdriver;
                break;
            case Tool.Scanner:
                tool = scanner;
                break;
            case Tool.Wrench:
                tool = wrench;
                break;
            case Tool.SeegerPlier:
                tool = seeger_plier;
                break;
            case Tool.Filctoll:
                tool = filctoll;
                break;
            case Tool.GreaseBrush:
                yield break;
            default:
                tool = null;
                break;
        }

        // Clones the chosen tool at the target pose, with no parent.
        highlightObject = Instantiate(tool, targetPosition, Quaternion.Euler(targetRotation), null);
        highlightObject.transform.position = targetPosition;
        highlightObject.transform.eulerAngles = targetRotation;
        // Removes the clone's TorqueWrench, SeegerHelper, ThrowableCanDisable, Interactable,
        // Rigidbody and one Collider, so it behaves as a marker only.
        Destroy(highlightObject.GetComponent<TorqueWrench>());
        Destroy(highlightObject.GetComponent<SeegerHelper>());
        Destroy(highlightObject.GetComponent<ThrowableCanDisable>());
        Destroy(highlightObject.GetComponent<Interactable>());
        Destroy(highlightObject.GetComponent<Rigidbody>());
        Destroy(highlightObject.GetComponent<Collider>());

        // Destroy removes components at the end of the frame, so after this wait the ghost is free
        // of them and its pose is set once more.
        yield return new WaitForEndOfFrame();

        highlightObject.transform.SetPositionAndRotation(targetPosition, Quaternion.Euler(targetRotation));
        highlightObject.transform.position = targetPosition;
        highlightObject.transform.eulerAngles = targetRotation;

        MatChange(highlightObject);
    }

    /// <summary>
    /// Every material slot on each child MeshRenderer gets highlightMaterial while the slot count
    /// is kept; a renderer with 3 materials gets 3 copies.
    /// </summary>
    private void MatChange(GameObject go)
    {
        foreach (var meshR in go.GetComponentsInChildren<MeshRenderer>())
        {
            var mats = new List<Material>();
            for (var index = 0; index < meshR.materials.Length; index++)
            {
                mats.Add(highlightMaterial);
            }

            meshR.materials = mats.ToArray();
        }
    }

    /// <summary>
    /// Removes itself, so a single screwedIn event fires the output once.
    /// </summary>
    private void TriggerNext()
    {
        TorqueWrench.instance.screwedIn.RemoveListener(TriggerNext);
        TriggerOutput(outPuts[0].name);
    }

    public void OnSelectionChanged(int value)
    {
        toolIndex = value;
    }

    /// <summary>
    /// NaughtyAttributes shows this as an inspector button that starts the step with an empty id.
    /// </summary>
    [Button()]
    private void Teszt()
    {
        Triggered("");
    }

    /// <summary>
    /// Trigger objects from TriggerEventGenerator, kept inactive until Triggered enables them for
    /// the grease brush.
    /// </summary>
    private GameObject[] generatedTriggers;
    private IEnumerator TriggerCollGen()
    {
        // The first MeshRenderer under selectedGO, itself included, is the surface used.
        GameObject target = selectedGO.GetComponentInChildren<MeshRenderer>().gameObject;

        // A temporary MeshCollider supplies the bounds for rescaling and is destroyed at the end.
        MeshCollider mc = target.AddComponent<MeshCollider>();

        Vector3 origScale = target.transform.localScale;
        Vector3 origPos = target.transform.position;

        // Moves the mesh to between 999 and 1998 on each axis, using a random factor from 1 to 2.
        target.transform.position = Vector3.one * 999f * (UnityEngine.Random.value + 1f);
        // Rescales so the smallest bounds axis comes out near 0.25: a smallest axis of 0.02 gives
        // ×50 and then ×0.25, which is ×12.5 overall.
        target.transform.localScale *= 1f / Macro.SmallestAxis(mc.bounds.size);
        target.transform.localScale *= 0.25f;


        yield return new WaitForEndOfFrame();

        TriggerEventGenerator tg = target.AddComponent<TriggerEventGenerator>();
        // The parameterless TriggerOutput below completes the step when a generated trigger fires.
        tg.OnTrigger.AddListener(TriggerOutput);
        
        generatedTriggers = tg.GenerateThreadLocking();
        // The original scale and position are restored once generation has run.
        target.transform.localScale = origScale;
        target.transform.position = origPos;
        
        foreach (var go in generatedTriggers)
        {
            go.SetActive(false);
        }

        Destroy(mc);
    }

    /// <summary>
    /// Also sets done, so Update stops polling.
    /// </summary>
    private void TriggerOutput()
    {
        TriggerOutput(outPuts[0].name);
        activated = false;
        done = true;
    }

    public override void Triggered(string id)
    {
        base.Triggered(id);
        activated = true;

        StartCoroutine(ShowHighLight());

        // For the grease brush, switches on the triggers that were deactivated after generation.
        if (drop.value == (int) Tool.GreaseBrush)
        {
            foreach (var go in generatedTriggers)
            {
                go.SetActive(true);
            }
        }
    }

    public string selectedHash = "";
    /// <summary>
    /// Keeps the first hash given in selectedHash, then waits at each end of frame until
    /// LoadingManager reports loading finished before resolving it.
    /// </summary>
    public IEnumerator SetGameObjectJob(string hash)
    {
        if (selectedHash == "")
        {
            selectedHash = hash;
        }

        yield return new WaitForEndOfFrame();
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        SetGameObject(hash);
    }

    public void SetGameObject(string hash)
    {
        // An empty hash means there is no target object.
        if (hash == "")
        {
            return;
        }
        selectedGO = HashingManager.instance.GetGOFromHash(hash);

        // Only a resolved object gets triggers; an unknown hash leaves nothing generated.
        if (selectedGO)
        {
            StartCoroutine(TriggerCollGen());
        }
    }

    // The special constructor is needed for deserialization
    public ToolAction(SerializationInfo info, StreamingContext context) : base(info, context)
    {
        // Read unconditionally; a missing entry makes GetValue throw and deserialization fail.
        toolIndex = (int)info.GetValue("toolIndex", typeof(int));
        targetPosition = (Vector3)info.GetValue("targetPosition", typeof(Vector3));
        targetRotation = (Vector3)info.GetValue("targetRotation", typeof(Vector3));
        try
        {
            // Optional entries are found by scanning, so data without them still loads; the hash
            // is kept for SetGameObjectJob.
            var entries = info.GetEnumerator();
            while (entries.MoveNext())
            {
                var entry = entries.Current;
                if (entry.Name == "selectedGO")
                {
                    selectedGO = (GameObject) info.GetValue("selectedGO", typeof(GameObject));
                }

                if (entry.Name == "selectedGOHash")
                {
                    selectedHash = info.GetString("selectedGOHash");
                }
                    
            }
        }
        catch (Exception e)
        {
        }
    }

    public new void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue("toolIndex", toolIndex, typeof(int));
        info.AddValue("targetPosition", targetPosition, typeof(Vector3));
        info.AddValue("targetRotation", targetRotation, typeof(Vector3));
        info.AddValue("selectedGO", selectedGO, typeof(GameObject));
        try
        {
            // When selectedGO is null or has no HashHolder, the exception is swallowed and the
            // hash entry is left out, which the constructor tolerates.
            info.AddValue("selectedGOHash", selectedGO.GetComponent<HashHolder>().Hash, typeof(string));
        }
        catch (Exception e)
        {
        }
    }
}
