/*
 * Extends the SteamVR Throwable so a held object can use a separate left-hand attachment offset,
 * fire a second event a set time after pickup, be dropped or reattached from code, and be switched
 * off briefly after a forced drop. Start records the spawn pose and hooks DelayedPickup onto
 * onPickUp; Update and ResetPosition return the object to that pose when it falls below y = -10.
 * The enabled flag gates attaching, hover begin and hover updates. savedHand, recorded in
 * OnAttachedToHand, is the hand that ForceDrop and ForceAttach act on. Hovering can also be driven
 * without a hand through GazePickupHelper's right hand.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

/// <summary>
/// A <see cref="Throwable"/> object that have a delayed event after pickup, a odd attachment offset and can be auto disabled-enabled on drop
/// </summary>
public class ThrowableCanDisable : Throwable
{
    /// <summary>
    /// The attachment offset for the left-hand controller
    /// </summary>
    public Transform attachmentOffsetLeft;
    /// <summary>
    /// Holds the inspector's attachmentOffset so HandHoverUpdate and ForceAttach can switch back
    /// from the left-hand offset.
    /// </summary>
    private Transform backupAttachmentOffset;
    /// <summary>
    /// The delay in seconds
    /// </summary>
    public float delayEventSeconds = 1f;

    /// <summary>
    /// Spawn pose captured in Start; ResetPosition and Lerp return the object to it.
    /// </summary>
    [ReadOnly][SerializeField] private Vector3 startPos;
    private Quaternion startRot;

    [SerializeField]
    internal Hand savedHand = null;

    public UnityEvent DelayedOnPickUp;

    /// <summary>
    /// When true, ForceDrop disables the component and DelayedEnable turns it back on after 0.6
    /// seconds.
    /// </summary>
    public bool autoDisableEnableOnDrop;

    public Valve.VR.SteamVR_Action_Boolean forceDropWithController;

    /// <summary>
    /// Set to Time.time on each hover update while the component is enabled.
    /// </summary>
    [HideInInspector]
    public float pickedUpTime = 0;

    public Vector3 handRotate;
    /// <summary>
    /// Set true by a hand-less hover begin and false by a hand-less hover end.
    /// </summary>
    internal bool hoveringRN;

    protected void Start()
    {
        backupAttachmentOffset = attachmentOffset;

        startPos = transform.position;
        startRot = transform.rotation;
        if (onPickUp == null)
        {
            onPickUp = new UnityEvent();
        }
        // Each pickup starts DelayedPickupEvent, which invokes DelayedOnPickUp after
        // delayEventSeconds.
        onPickUp.AddListener(DelayedPickup);
    }
    public bool IsAttachedToHand()
    {
        return interactable.attachedToHand;
    }
    private void Update()
    {
        if (transform.position.y < -10)
            ResetPosition();
    }
    [Button]
    public void ResetPosition()
    {
        Rigidbody rig = GetComponent<Rigidbody>();
        rig.isKinematic = true;
        rig.isKinematic = false;

        transform.position = startPos;
        transform.rotation = startRot;

        ControllerToIris objectFinder = FindObjectOfType<ControllerToIris>();
        // The start position is shifted by ControllerToIris's lateRepositionOffset, the same
        // target that Lerp uses.
        transform.position -= objectFinder.lateRepositionOffset;
    }
    private void DelayedPickup()
    {
        StartCoroutine(DelayedPickupEvent());
    }
    private IEnumerator DelayedPickupEvent()
    {
        yield return new WaitForSeconds(delayEventSeconds);
        DelayedOnPickUp?.Invoke();
    }
    protected override void OnAttachedToHand(Hand hand)
    {
        if (enabled)
        {
            // While enabled, an object whose name contains "front" refuses to attach as long as
            // either named GameObject exists; that early return also leaves savedHand unchanged.
            if (name.Contains("front"))
            {
                if (GameObject.Find("fake_csavarozas (2)") || GameObject.Find("fake_csavarozas (3)"))
                {
                    return;
                }
            }
        }
        // savedHand is recorded even when disabled, but only an enabled component passes the
        // attach on to Throwable.
        savedHand = hand;
        if (enabled)
            base.OnAttachedToHand(hand);
    }
    [Button]
    public void ForceHoverBegin()
    {
        OnHandHoverBegin(null);
    }
    [Button]
    public void ForceHoverEnd()
    {
        OnHandHoverEnd(null);
    }
    protected override void OnHandHoverBegin(Hand hand)
    {
        if (enabled)
        {
            // A null hand stands for a gaze hover: the message goes to the Interactable with
            // GazePickupHelper's right hand, and hoveringRN records it.
            if (hand == null)
            {
                interactable.SendMessage("OnHandHoverBegin", GazePickupHelper.instance.htRight, SendMessageOptions.DontRequireReceiver);
                hoveringRN = true;
            }
            else
                base.OnHandHoverBegin(hand);
        }
    }
    protected override void OnHandHoverEnd(Hand hand)
    {
        // Unlike hover begin, this runs even when disabled.
        if (hand == null)
        {
            interactable.SendMessage("OnHandHoverEnd", GazePickupHelper.instance.htRight, SendMessageOptions.DontRequireReceiver);
            hoveringRN = false;
        }
        else
            base.OnHandHoverEnd(hand);
    }
    protected override void HandHoverUpdate(Hand hand)
    {
        if (enabled)
        {
            // Picks the offset by whether the hand's name contains "Left", before the base update
            // can attach with it.
            attachmentOffset = hand.name.Contains("Left") ? attachmentOffsetLeft : backupAttachmentOffset;
            pickedUpTime = Time.time;
            base.HandHoverUpdate(hand);
            if (forceDropWithController != null)
            {
                // Holding the force-drop action on this hand drops the object at once.
                if (forceDropWithController.GetState(hand.handType))
                {
                    ForceDrop(false);
                }
            }
        }
        else
        {
            // A disabled component tints the hovering hand red.
            hand.GetComponentInChildren<HandColorer>().ChangeColor(Color.red);
        }
    }

    [CanBeNull]
    public Hand GetHand()
    {
        return savedHand;
    }
    [Button]
    public void ForceDrop()
    {
        ForceDrop(false);
    }

    /// <summary>
    /// Detaches from savedHand; with autoDisableEnableOnDrop the component is off for 0.6 s, and
    /// with returnToStart the object glides home. Any exception from these steps is swallowed.
    /// </summary>
    public void ForceDrop(bool returnToStart = false)
    {
        if (savedHand)
        {
            try
            {
                savedHand.DetachObject(gameObject, true);
                if (autoDisableEnableOnDrop)
                {
                    enabled = false;
                    StartCoroutine(DelayedEnable());
                }
                if (returnToStart)
                {
                    StartCoroutine(Lerp());
                }
            }
            catch (Exception)
            {

            }
        }
    }
    public void ForceAttach()
    {
        if (savedHand)
        {
            try
            {
                // Reselects the offset for the saved hand, then attaches with snapping, parenting
                // and kinematic flags, taking the object from any other hand.
                attachmentOffset = savedHand.name.Contains("Left") ? attachmentOffsetLeft : backupAttachmentOffset;
                savedHand.AttachObject(gameObject, GrabTypes.Grip, Hand.AttachmentFlags.SnapOnAttach | Hand.AttachmentFlags.DetachOthers | Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.TurnOnKinematic, attachmentOffset);
            }
            catch (Exception)
            {

            }
        }
    }
    private IEnumerator Lerp()
    {
        float time = 0;
        var devOffset = Vector3.zero;
        ControllerToIris objectFinder = FindObjectOfType<ControllerToIris>();
        devOffset -= objectFinder.lateRepositionOffset;
        // Each frame lerps from the current pose with factor time/0.5, easing toward the target.
        // With 0.1 s frames, passes run at times 0.1 to 0.6, and the last factor, 1.2, is clamped
        // to 1, landing exactly on the target.
        while (time <= 0.5f)
        {

            time += Time.deltaTime;
            transform.position = Vector3.Lerp(transform.position, startPos + devOffset, time / 0.5f);
            transform.rotation = Quaternion.Lerp(transform.rotation, startRot, time / 0.5f);

            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator DelayedEnable()
    {
        yield return new WaitForSeconds(0.6f);
        enabled = true;
        yield return null;
    }
}
