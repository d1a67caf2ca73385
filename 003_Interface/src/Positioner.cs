using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(ThrowableCanDisable))]
public class Positioner : MonoBehaviour
{
    public float TolerancePos = 0.1f;
    public float ToleranceRot = 25f;

    internal Vector3 startPosition, startRotation;

    public Vector3 FinalPosition, FinalRotation, FinalForward, FinalRight, FinalUp;
    public bool isScrew;

    internal GameObject NewParent;
    internal bool Reparent;
    public int ActiveInStage;

    public UnityEvent InGoodPosition;
    ThrowableCanDisable tcd;
    Interactable inter;
    /// <summary>
    /// Once set, Update skips all checks, so the snap happens at most once.
    /// </summary>
    bool _finished = false;
    private void Start()
    {
        tcd = GetComponent<ThrowableCanDisable>();
        inter = GetComponent<Interactable>();
        // Grabbing is switched on when the stage equal to ActiveInStage is announced; nothing here
        // switches it off again.
        StageManager.instance.OnStageChanged += Instance_OnStageChanged;
    }

    private void Instance_OnStageChanged(int stage)
    {
        if(stage == ActiveInStage)
        {
            inter.enabled = true;
            tcd.enabled = true;
        }
    }

    void Update()
    {
        if (_finished)
        {
            return;
        }

        // Compares the angle between the rotations, so the same rotation written as 359° and -1°
        // counts as close.
        if (Vector3.Distance(transform.position, FinalPosition) < TolerancePos && Quaternion.Angle(transform.rotation, Quaternion.Euler(FinalRotation)) < ToleranceRot)
        {
            tcd.enabled = false;
            // A part that is not held (thrown, or put there by RestoreFinalPos) has no hand to leave.
            if (inter.attachedToHand)
                inter.attachedToHand.DetachObject(gameObject);
            inter.highlightOnHover = false;
            inter.enabled = false;
            _finished = true;
            StartCoroutine(LerpPlace());
        }
    }

    IEnumerator LerpPlace()
    {

        float time = 0.0f;
        while (time <= 0.5f)
        {
            time += Time.deltaTime;

            // Eases from the current pose toward the final one with a fraction growing to about 1
            // over half a second, one step per frame.
            transform.position = Vector3.LerpUnclamped(transform.position, FinalPosition, time / 0.5f);
            transform.rotation = Quaternion.LerpUnclamped(transform.rotation, Quaternion.Euler(FinalRotation), time / 0.5f);

            yield return null;
        }
        // Reparent and NewParent are internal, so only code in this assembly can request the
        // reparenting.
        if (Reparent && NewParent)
        {
         transform.parent = NewParent.transform;
        }
        InGoodPosition.Invoke();
    }

    /// <summary>
    /// Rotations are stored as Euler angles, and the Restore methods write them back the same way.
    /// </summary>
    internal void SaveStartPos()
    {
        startPosition = transform.position;
        startRotation = transform.eulerAngles;
    }

    /// <summary>
    /// The forward, right and up axes are recorded together with the final pose.
    /// </summary>
    internal void SaveFinalPos()
    {
        FinalPosition = transform.position;
        FinalRotation = transform.eulerAngles;

        FinalForward = transform.forward;
        FinalRight = transform.right;
        FinalUp = transform.up;
    }

    internal void RestoreStartPos()
    {
        transform.position = startPosition;
        transform.eulerAngles = startRotation;
    }
    internal void RestoreFinalPos()
    {
        transform.position = FinalPosition;
        transform.eulerAngles = FinalRotation;
    }
}
