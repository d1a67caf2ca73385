/*
 * Extends the SteamVR Interaction System hand so that grabbing follows pose validity and
 * hand-gesture tracking instead of controller input actions. Start clears the input actions and
 * waits until isPoseValid is true before it builds the render model. It then records the resting
 * rotations that later attach and detach calls restore. Update counts down the grab cooldown held
 * in timeout, and it drops the held object when the hand comes back near the object's pickup
 * position, or on a Five gesture when dropFive is set. AttachObject and DetachObject share
 * objectStart/objectRot and the HandExchange/exchangeSuccess flags to coordinate a handover with
 * otherHand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using UnityEngine.Events;
using ViveHandTracking;
using System;
using System.Linq;

public class HackedHand : Hand {
    /// <summary>
    /// Start polls this once per frame and builds the render model only after it becomes true.
    /// </summary>
    public bool isPoseValid = true;
    /// <summary>
    /// Seconds left in the grab cooldown; while it is positive, GetGrabStarting reports None and
    /// IsGrabbingWithType reports false. DetachObject sets it to 1 when it releases an object this
    /// hand held, and AttachObject sets it to 0.
    /// </summary>
    public float timeout;
    /// <summary>
    /// When set, a released object is put back at the pose it had when grabbed, unless otherHand is
    /// in the middle of taking it over.
    /// </summary>
    public bool returnItem = true;
    /// <summary>
    /// Invoked after a detach only if the object was found in this hand's attachedObjects.
    /// </summary>
    public UnityEvent onDetachObject;
    public UnityEvent onAttachObject;
    public Transform forceAttachPosition;
    /// <summary>
    /// Enables the flyIn countdown in Update; AttachObject sets flyIn to 1 and DetachObject clears
    /// it.
    /// </summary>
    public bool flyInHand = false;
    public bool dropFive;
    float flyIn;
    /// <summary>
    /// World position of the object when it was first grabbed. The default zero vector means no
    /// pickup pose is recorded, so an object grabbed at exactly the origin counts as having none.
    /// </summary>
    Vector3 objectStart;
    Quaternion objectRot;
    /// <summary>
    /// Becomes true once the hand is more than 0.2 units from objectStart, and it arms the
    /// return-to-start drop in Update.
    /// </summary>
    bool leftSpawn;
    /// <summary>
    /// Set on this hand while it takes an object that otherHand already holds. The other hand's
    /// DetachObject reads it during the attach, and AttachObject clears it at its end.
    /// </summary>
    public bool HandExchange;
    /// <summary>
    /// Reset to true on every detach; set to false when a handover detach leaves the object with no
    /// parent, which the receiving hand's AttachObject then checks.
    /// </summary>
    public bool exchangeSuccess = true;
    /// <summary>
    /// Resting local Euler angles of the HandAnimHelper object and of objectAttachmentPoint,
    /// captured in Start. Each handRotate offset is added to these fixed bases, so the offsets of
    /// successive grabs do not stack.
    /// </summary>
    Vector3 originalRotation;
    Vector3 attachOriginalRotation;
    public GameObject handHudLed;
    /// <summary>
    /// Nulling the four input actions cuts the hand off from SteamVR action input, so grab state
    /// comes only from the overrides below. A 32-slot buffer is also allocated for overlap queries.
    /// With noSteamVRFallbackCamera set, the coroutine ends before any model is built or any
    /// rotation is recorded.
    /// </summary>
    protected override IEnumerator Start() {
        this.grabPinchAction = null;
        this.grabGripAction = null;
        this.hapticAction = null;
        this.uiInteractAction = null;
        this.overlappingColliders = new Collider[32];
        if (noSteamVRFallbackCamera) {
            yield break;
        }
        // Waits one frame per pass until isPoseValid is true, so InitController runs exactly once.
        while (true) {
            if (isPoseValid) {
                InitController();
                break;
            }
            else {
                yield return null;
            }
        }
        // The rotations captured after this call are the bases that AttachObject and DetachObject
        // restore.
        HideController(true);
        if (GetComponentInChildren<HandAnimHelper>()) {
            originalRotation = GetComponentInChildren<HandAnimHelper>().gameObject.transform.localEulerAngles;
        }
        if (objectAttachmentPoint)
            attachOriginalRotation = objectAttachmentPoint.localEulerAngles;
    }
    /// <summary>
    /// Rebuilds the render model by destroying every existing model and instantiating
    /// renderModelPrefab as a child at zero local offset, with this object's layer, tag and the
    /// prefab's scale. If a model existed before, its skeletal range of motion is carried over to
    /// the new one with a 0.1 blend. It then broadcasts SetInputSource with handType to this object
    /// and its children.
    /// </summary>
    protected void InitController() {
        bool prevmodel = mainRenderModel != null;
        var prevmodelRange = EVRSkeletalMotionRange.WithController;
        if (prevmodel)
            prevmodelRange = mainRenderModel.GetSkeletonRangeOfMotion;

        foreach (var model in renderModels) if (model != null)  Destroy(model.gameObject);

        renderModels.Clear();
        if (renderModelPrefab) {
            var modelObj = Instantiate(renderModelPrefab);
            modelObj.layer = this.gameObject.layer;
            modelObj.tag = this.gameObject.tag;
            modelObj.transform.parent = this.transform;
            modelObj.transform.localPosition = Vector3.zero;
            modelObj.transform.localRotation = Quaternion.identity;
            modelObj.transform.localScale = renderModelPrefab.transform.localScale;
            mainRenderModel = modelObj.GetComponent<RenderModel>();
            renderModels.Add(mainRenderModel);
        }

        if (prevmodel)
            mainRenderModel.SetSkeletonRangeOfMotion(prevmodelRange, 0.1f);

        BroadcastMessage("SetInputSource", this.handType, SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Runs the base hover and attachment update first, then this hand's cooldown, drop and fly-in
    /// logic.
    /// </summary>
    protected override void Update() {
        base.Update();
        if (timeout > 0) {
            timeout -= Time.deltaTime;
        }
        // objectStart stays at default unless an object was grabbed, so this arms only while
        // something has a recorded pickup point; for example, moving 0.25 units away arms it.
        if (!leftSpawn) {
            if (objectStart != default && Vector3.Distance(objectStart, transform.position) > 0.2f) {
                leftSpawn = true;
            }
        }
        // Returning to within 0.2 units of the pickup point releases the object there. Because
        // leftSpawn starts false on each attach, the hand can stay near the start after grabbing
        // without dropping it.
        if (leftSpawn) {
            if (Vector3.Distance(objectStart, transform.position) < 0.2f) {
                DetachObject(currentAttachedObject);
                leftSpawn = false;
            }
        }
        // Each tracked hand's Five gesture is checked only against the side given by handType, so
        // an open left hand releases only what the left HackedHand holds.
        if (dropFive && currentAttachedObject) {
            if (GestureProvider.Current.engine.State.LeftHand != null && handType == SteamVR_Input_Sources.LeftHand && GestureProvider.Current.engine.State.LeftHand.gesture == GestureType.Five) {
                DetachObject(currentAttachedObject);
            }
            if (GestureProvider.Current.engine.State.RightHand != null && handType == SteamVR_Input_Sources.RightHand && GestureProvider.Current.engine.State.RightHand.gesture == GestureType.Five) {
                DetachObject(currentAttachedObject);
            }
        }
        // flyIn runs down from 1 after an attach and is clamped at 0, with a log line when it
        // finishes.
        if (flyInHand && flyIn > 0) {
            flyIn -= Time.deltaTime;
            if (flyIn < 0) {
                flyIn = 0;
                Debug.Log("flyIn done!");
            }
        }
    }
    /// <summary>
    /// Returns Grip on every call outside the cooldown, whatever explicitType is, and returns None
    /// during the cooldown.
    /// </summary>
    public override GrabTypes GetGrabStarting(GrabTypes explicitType = GrabTypes.None) {
        if (timeout > 0) return GrabTypes.None;
        else return GrabTypes.Grip;
    }
    /// <summary>
    /// Returns true for any type outside the cooldown and false during it.
    /// </summary>
    public override bool IsGrabbingWithType(GrabTypes type) {
        if (timeout > 0) return false;
        else return true;
    }
    /// <summary>
    /// On release: starts a one-second grab cooldown, plays a per-part sound, and, when returnItem
    /// is set and the other hand is not taking it over, puts the object back at its pickup pose.
    /// </summary>
    public override void DetachObject(GameObject objectToDetach, bool restoreOriginalParent = true) {
        // Each detach starts from a finished fly-in and an exchange that is assumed to succeed
        // until the checks after the base call.
        flyIn = 0;
        exchangeSuccess = true;
        // index is -1 when this hand does not hold the object. In that case there is no cooldown,
        // sound or onDetachObject event, but the return to the pickup pose and the state reset
        // below still run.
        var index = attachedObjects.FindIndex(l => l.attachedObject == objectToDetach);
        var comp = objectToDetach.GetComponent<ThrowableCanDisable>();
        var onDetachFromHand = new UnityEvent();
        if (index != -1) {
            timeout = 1;
            // During a handover, the object's onDetachFromHand event is swapped for an empty one
            // around base.DetachObject, and the original is put back after the base call.
            if (otherHand && (otherHand as HackedHand).HandExchange && comp) {
                onDetachFromHand = comp.onDetachFromHand;
                comp.onDetachFromHand = new UnityEvent();
            }
            // The sound is chosen from name substrings, and each matching test plays its own
            // sound.
            if (objectToDetach.name.Contains("Csavar")) {
                FindObjectOfType<PromoHelper>().PlaySound(5);
            }
            if (objectToDetach.name.Contains("oszlop")) {
                FindObjectOfType<PromoHelper>().PlaySound(1);
            }
            if (objectToDetach.name.Contains("base")) {
                FindObjectOfType<PromoHelper>().PlaySound(3);
            }
            if (objectToDetach.name.Contains("topBack")) {
                FindObjectOfType<PromoHelper>().PlaySound(3);
            }
        }
        base.DetachObject(objectToDetach, restoreOriginalParent);
        if (index != -1) {
            if (otherHand && (otherHand as HackedHand).HandExchange) {
                if (comp) {
                    comp.onDetachFromHand = onDetachFromHand;
                }
                // An object left without a parent after a handover detach marks the exchange as
                // failed, and the receiving hand then restores the parent it recorded.
                if (!objectToDetach.transform.parent) {
                    exchangeSuccess = false;
                }    
            }
            onDetachObject.Invoke();
        }
        // The object goes back only when both the position and the rotation are recorded as
        // non-default, and only when otherHand is not taking it over.
        if (returnItem && !(otherHand && (otherHand as HackedHand).HandExchange)) {
            if (objectStart != default) {
                if (objectRot != default) {
                    objectToDetach.transform.position = objectStart;
                    objectToDetach.transform.rotation = objectRot;
                }
            }
        }

        if (GetComponentInChildren<HandAnimHelper>()) {
            GetComponentInChildren<HandAnimHelper>().gameObject.transform.localEulerAngles = originalRotation;
        }


        // Clears the pickup pose so that the next AttachObject records a fresh one.
        objectStart = default;
        objectRot = default;
    }
    bool attachWasNull;
    /// <summary>
    /// Records the pickup pose, ends the cooldown and notes a handover from otherHand. It may then
    /// build a temporary child transform, chosen by object name or OffsetHolder, which
    /// base.AttachObject uses as attachmentOffset and which is destroyed afterwards. After the base
    /// call it repairs the handover's parent, fires onAttachObject, starts flyIn and applies the
    /// object's handRotate to the hand pose.
    /// </summary>
    public override void AttachObject(GameObject objectToAttach, GrabTypes grabbedWithType, AttachmentFlags flags = defaultAttachmentFlags, Transform attachmentOffset = null) {
        Transform preGenerated = null;
        var comp = objectToAttach.GetComponent<ThrowableCanDisable>();
        leftSpawn = false;
        // The pose is captured only when neither value is recorded, so attaching again before a
        // detach keeps the first pickup pose.
        if (objectStart == default) {
            if (objectRot.Equals(default(Quaternion))) {
                objectStart = objectToAttach.transform.position;
                objectRot = objectToAttach.transform.rotation;
            }
        }
        timeout = 0;
        GameObject intParent = null;
        // In a handover, the originalParent of the other hand's first attached entry is kept so
        // that it can be restored if that hand's detach fails.
        if (otherHand && otherHand.ObjectIsAttached(objectToAttach)) {
            HandExchange = true;
            intParent = otherHand.AttachedObjects[0].originalParent;
        }
        // Snaps the object to the attach point. The name-matched parts below then shift it by
        // their offset's local position, added directly to the world position.
        objectToAttach.transform.position = objectAttachmentPoint.position;
        // Name-matched parts get a child transform with a fixed pose, which is also stored on
        // their ThrowableCanDisable and passed on as attachmentOffset.
        if (objectToAttach.name.Contains("base")) {
            preGenerated = new GameObject("AAAAAAAAAAAAAAAAAAAAAAAAAAAAA").transform;
            preGenerated.SetParent(objectToAttach.transform);
            preGenerated.localPosition = new Vector3(0.02461812f, -0.01466621f, -0.005630689f);
            preGenerated.localEulerAngles = new Vector3(11.756f, 90.00001f, 154.636f);
            objectToAttach.GetComponent<ThrowableCanDisable>().attachmentOffset = preGenerated;
            objectToAttach.transform.position = objectAttachmentPoint.position + preGenerated.localPosition;
            attachmentOffset = preGenerated;
            FindObjectOfType<PromoHelper>().PlaySound(2);
        }
        if (objectToAttach.name.Contains("Csavar")) {
            FindObjectOfType<PromoHelper>().PlaySound(4);
        }
        if (objectToAttach.name.Contains("oszlop")) {
            FindObjectOfType<PromoHelper>().PlaySound(0);
        }
        if (objectToAttach.name.Contains("topBack")) {
            preGenerated = new GameObject("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBB").transform;
            preGenerated.SetParent(objectToAttach.transform);
            preGenerated.localPosition = new Vector3(-0.0169f, 0.05416852f, 0.01653552f);
            preGenerated.localEulerAngles = new Vector3(0, -90.00001f, -22.991f);
            objectToAttach.GetComponent<ThrowableCanDisable>().attachmentOffset = preGenerated;
            objectToAttach.transform.position = objectAttachmentPoint.position + preGenerated.localPosition;
            attachmentOffset = preGenerated;
            FindObjectOfType<PromoHelper>().PlaySound(6);
        }
        if (objectToAttach.name.Contains("front")) {
            preGenerated = new GameObject("CCCCCCCCC").transform;
            preGenerated.SetParent(objectToAttach.transform);
            preGenerated.localPosition = new Vector3(0, 0, 0);
            preGenerated.localEulerAngles = new Vector3(0, -90.00001f, -43);
            objectToAttach.GetComponent<ThrowableCanDisable>().attachmentOffset = preGenerated;
            objectToAttach.transform.position = objectAttachmentPoint.position + preGenerated.localPosition;
            attachmentOffset = preGenerated;
            FindObjectOfType<PromoHelper>().PlaySound(6);
        }

        // An OffsetHolder with a non-default offset or rotation replaces any name-based offset
        // child, destroying the earlier one. Only its non-default parts are applied, and the rest
        // stay at zero or identity relative to the object.
        var offSetter = objectToAttach.GetComponent<OffsetHolder>();
        if (offSetter) {
            if (offSetter.Offset != default || offSetter.Rotation != default) {
                if (preGenerated)
                    Destroy(preGenerated.gameObject);
                preGenerated = new GameObject("offset").transform;
                preGenerated.SetParent(objectToAttach.transform);
                if (offSetter.Offset != default)
                    preGenerated.localPosition = offSetter.Offset;
                if (offSetter.Rotation != default)
                    preGenerated.localEulerAngles = offSetter.Rotation;
                attachmentOffset = preGenerated;
            }
        }

        base.AttachObject(objectToAttach, grabbedWithType, flags, attachmentOffset);
        // forceAttachPosition, when set, overrides the position that base.AttachObject chose.
        if (forceAttachPosition) {
            objectToAttach.transform.position = forceAttachPosition.position;
        }
        // When this hand took the object and the other hand's detach left it unparented, the first
        // entry is copied, given the recorded parent as its originalParent and re-added as the
        // only entry. A later detach then restores that parent.
        if (HandExchange && otherHand && !(otherHand as HackedHand).exchangeSuccess) {
            var attached = attachedObjects[0];
            attached.originalParent = intParent;
            attachedObjects.Clear();
            attachedObjects.Add(attached);
        }

        onAttachObject.Invoke();
        // Cleared only after base.AttachObject, because otherHand's DetachObject reads it during
        // the handover.
        HandExchange = false;

        flyIn = 1;

        // handRotate is added to the stored base rotations. For example, a base of (0,90,0) plus a
        // handRotate of (10,0,0) gives (10,90,0), however many times the object is grabbed.
        if (comp) {
            if (comp.handRotate != default && comp.handRotate != Vector3.zero) {
                var anima = GetComponentInChildren<HandAnimHelper>();
                if (objectAttachmentPoint) {
                    objectAttachmentPoint.localEulerAngles = attachOriginalRotation;
                    objectAttachmentPoint.localEulerAngles += comp.handRotate;
                }
                if (anima) {
                    anima.transform.localEulerAngles = originalRotation;
                    anima.transform.localEulerAngles = anima.transform.localEulerAngles + comp.handRotate;
                }
            }
        }
        // The offset child is no longer needed once base.AttachObject has used it.
        if (preGenerated)
            Destroy(preGenerated.gameObject);
    }
    /// <summary>
    /// Does nothing, so grab hints are never hidden through this hand.
    /// </summary>
    public override void HideGrabHint() { }

    /// <summary>
    /// Converts microseconds to seconds, so 500 becomes 0.0005 s, then pulses at a frequency of
    /// 1/seconds (2000) with amplitude 1. Start sets hapticAction to null, so nothing plays unless
    /// it is assigned again.
    /// </summary>
    public override void TriggerHapticPulse(ushort microSecondsDuration) {
        float seconds = (microSecondsDuration / 1000000f);
        if (hapticAction != null) {
            hapticAction.Execute(0, seconds, 1 / seconds, 1, handType);
        }
    }
    /// <summary>
    /// Finds the closest interactable across the hover sphere, controller and finger-joint checks,
    /// and skips the search when the hand is inactive without a fallback camera, when hover is
    /// locked or when the application has lost focus. A found interactable with no hideHighlight
    /// array gets an empty one before it becomes hoveringInteractable.
    /// </summary>
    protected override void UpdateHovering() {
        if ((noSteamVRFallbackCamera == null) && (!isActive)) {
            return;
        }

        if (hoverLocked) {
            return;
        }

        if (applicationLostFocusObject.activeSelf) {
            return;
        }

        float closestDistance = float.MaxValue;
        Interactable closestInteractable = null;

        if (useHoverSphere) {
            // The radius scales with the absolute lossy scale; for example, a radius of 0.075 at
            // scale 2 checks 0.15.
            float scaledHoverRadius = hoverSphereRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(hoverSphereTransform));
            CheckHoveringForTransform(hoverSphereTransform.position, scaledHoverRadius, ref closestDistance, ref closestInteractable, Color.green);
        }

        if (useControllerHoverComponent && (mainRenderModel != null) && mainRenderModel.IsControllerVisibile()) {
            float scaledHoverRadius = controllerHoverRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(this.transform));
            // The controller and finger-joint checks use half of their scaled radius.
            CheckHoveringForTransform(mainRenderModel.GetControllerPosition(controllerHoverComponent), scaledHoverRadius / 2.0f, ref closestDistance, ref closestInteractable, Color.blue);
        }

        if (useFingerJointHover && (mainRenderModel != null) && mainRenderModel.IsHandVisibile()) {
            float scaledHoverRadius = fingerJointHoverRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(this.transform));
            CheckHoveringForTransform(mainRenderModel.GetBonePosition((int)fingerJointHover), scaledHoverRadius / 2.0f, ref closestDistance, ref closestInteractable, Color.yellow);
        }

        if (closestInteractable && closestInteractable.hideHighlight == null) {
            closestInteractable.hideHighlight = new GameObject[] { };
        }

        hoveringInteractable = closestInteractable;
    }
}
