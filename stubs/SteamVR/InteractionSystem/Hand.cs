// Stand-in for the SteamVR Interaction System hand (Valve.VR.InteractionSystem.Hand): hover, attach and detach of objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public enum GrabTypes { None, Pinch, Grip }

    public class Hand : MonoBehaviour
    {
        /// <summary>
        /// This enum lacks the real enum's VelocityMovement, TurnOffGravity and AllowSidegrade, so
        /// TurnOnKinematic is 16 here rather than 32 as in the real Hand.
        /// </summary>
        [Flags]
        public enum AttachmentFlags
        {
            SnapOnAttach = 1 << 0,
            DetachOthers = 1 << 1,
            DetachFromOtherHand = 1 << 2,
            ParentToHand = 1 << 3,
            TurnOnKinematic = 1 << 4
        }

        public const AttachmentFlags defaultAttachmentFlags = AttachmentFlags.ParentToHand | AttachmentFlags.DetachOthers |
            AttachmentFlags.DetachFromOtherHand | AttachmentFlags.TurnOnKinematic | AttachmentFlags.SnapOnAttach;

        public struct AttachedObject
        {
            public GameObject attachedObject;
            public Rigidbody attachedRigidbody;
            public bool attachedRigidbodyWasKinematic;
            public GameObject originalParent;
            public bool isParentedToHand;
            public GrabTypes grabbedWithType;
            public AttachmentFlags attachmentFlags;
            public Vector3 initialPositionalOffset;
            public Quaternion initialRotationalOffset;
        }

        public Hand otherHand;
        public SteamVR_Input_Sources handType;
        public Transform objectAttachmentPoint;
        public Camera noSteamVRFallbackCamera;
        public bool isActive = true;
        public bool hoverLocked;

        public bool useHoverSphere = true;
        public Transform hoverSphereTransform;
        public float hoverSphereRadius = 0.05f;
        public bool useControllerHoverComponent = true;
        public string controllerHoverComponent = "tip";
        public float controllerHoverRadius = 0.075f;
        public bool useFingerJointHover = true;
        public int fingerJointHover = 11;
        public float fingerJointHoverRadius = 0.025f;

        public SteamVR_Action_Boolean grabPinchAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("GrabPinch");
        public SteamVR_Action_Boolean grabGripAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("GrabGrip");
        public SteamVR_Action_Boolean uiInteractAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("InteractUI");
        public SteamVR_Action_Vibration hapticAction = SteamVR_Input.GetAction<SteamVR_Action_Vibration>("Haptic");

        public GameObject renderModelPrefab;
        protected List<RenderModel> renderModels = new List<RenderModel>();
        protected RenderModel mainRenderModel;

        protected List<AttachedObject> attachedObjects = new List<AttachedObject>();
        protected Collider[] overlappingColliders = new Collider[16];
        protected GameObject applicationLostFocusObject;

        Interactable _hoveringInteractable;

        public ReadOnlyCollection<AttachedObject> AttachedObjects => attachedObjects.AsReadOnly();

        public GameObject currentAttachedObject
        {
            get
            {
                attachedObjects.RemoveAll(a => !a.attachedObject);
                return attachedObjects.Count > 0 ? attachedObjects[attachedObjects.Count - 1].attachedObject : null;
            }
        }

        public Interactable hoveringInteractable
        {
            get { return _hoveringInteractable; }
            set
            {
                if (_hoveringInteractable == value)
                    return;
                if (_hoveringInteractable)
                    _hoveringInteractable.SendMessage("OnHandHoverEnd", this, SendMessageOptions.DontRequireReceiver);
                _hoveringInteractable = value;
                if (_hoveringInteractable)
                    _hoveringInteractable.SendMessage("OnHandHoverBegin", this, SendMessageOptions.DontRequireReceiver);
            }
        }

        protected virtual void Awake()
        {
            if (!hoverSphereTransform)
                hoverSphereTransform = transform;
            if (!objectAttachmentPoint)
                objectAttachmentPoint = transform;
            // Nothing in this stub ever activates this object, so the focus check in
            // UpdateHovering never stops hovering. The real hand activates it while the
            // application has lost input focus.
            applicationLostFocusObject = new GameObject("_application_lost_focus");
            applicationLostFocusObject.transform.SetParent(transform, false);
            applicationLostFocusObject.SetActive(false);
        }

        /// <summary>
        /// Start ends at once. The real Start waits for a valid pose and then spawns the render
        /// models, so here renderModels and mainRenderModel stay empty unless a subclass fills
        /// them.
        /// </summary>
        protected virtual IEnumerator Start()
        {
            yield break;
        }

        protected virtual void Update()
        {
            UpdateHovering();
            if (hoveringInteractable)
                hoveringInteractable.SendMessage("HandHoverUpdate", this, SendMessageOptions.DontRequireReceiver);
            foreach (var a in attachedObjects.ToArray())
            {
                if (!a.attachedObject || a.isParentedToHand)
                    continue;
                a.attachedObject.transform.position = objectAttachmentPoint.TransformPoint(a.initialPositionalOffset);
                a.attachedObject.transform.rotation = objectAttachmentPoint.rotation * a.initialRotationalOffset;
            }
            var current = currentAttachedObject;
            if (current)
                current.SendMessage("HandAttachedUpdate", this, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Only the hover sphere is tested: the controller-tip and finger-joint settings are never
        /// read. The real hand also probes those points.
        /// </summary>
        protected virtual void UpdateHovering()
        {
            if (hoverLocked || !isActive || applicationLostFocusObject.activeSelf)
                return;
            float closestDistance = float.MaxValue;
            Interactable closestInteractable = null;
            if (useHoverSphere)
                CheckHoveringForTransform(hoverSphereTransform.position, hoverSphereRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(hoverSphereTransform)), ref closestDistance, ref closestInteractable, Color.green);
            hoveringInteractable = closestInteractable;
        }

        protected virtual void CheckHoveringForTransform(Vector3 hoverPosition, float hoverRadius, ref float closestDistance, ref Interactable closestInteractable, Color debugColor)
        {
            int count = Physics.OverlapSphereNonAlloc(hoverPosition, hoverRadius, overlappingColliders);
            for (int i = 0; i < count; i++)
            {
                var contacting = overlappingColliders[i] ? overlappingColliders[i].GetComponentInParent<Interactable>() : null;
                if (!contacting || !contacting.enabled || ObjectIsAttached(contacting.gameObject))
                    continue;
                float distance = Vector3.Distance(contacting.transform.position, hoverPosition);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestInteractable = contacting;
                }
            }
        }

        public bool ObjectIsAttached(GameObject go)
        {
            return attachedObjects.Exists(a => a.attachedObject == go);
        }

        public virtual void AttachObject(GameObject objectToAttach, GrabTypes grabbedWithType, AttachmentFlags flags = defaultAttachmentFlags, Transform attachmentOffset = null)
        {
            if (flags == 0)
                flags = defaultAttachmentFlags;
            if (ObjectIsAttached(objectToAttach))
                DetachObject(objectToAttach);
            if ((flags & AttachmentFlags.DetachFromOtherHand) != 0 && otherHand && otherHand.ObjectIsAttached(objectToAttach))
                otherHand.DetachObject(objectToAttach);
            if ((flags & AttachmentFlags.DetachOthers) != 0)
                while (attachedObjects.Count > 0)
                {
                    int before = attachedObjects.Count;
                    DetachObject(attachedObjects[0].attachedObject);
                    if (attachedObjects.Count == before)
                        attachedObjects.RemoveAt(0);
                }

            var t = objectToAttach.transform;
            var entry = new AttachedObject
            {
                attachedObject = objectToAttach,
                attachedRigidbody = objectToAttach.GetComponent<Rigidbody>(),
                originalParent = t.parent ? t.parent.gameObject : null,
                grabbedWithType = grabbedWithType,
                attachmentFlags = flags
            };
            if (entry.attachedRigidbody && (flags & AttachmentFlags.TurnOnKinematic) != 0)
            {
                entry.attachedRigidbodyWasKinematic = entry.attachedRigidbody.isKinematic;
                entry.attachedRigidbody.isKinematic = true;
            }
            if ((flags & AttachmentFlags.SnapOnAttach) != 0)
            {
                if (attachmentOffset)
                {
                    Quaternion rotation = objectAttachmentPoint.rotation * Quaternion.Inverse(attachmentOffset.rotation) * t.rotation;
                    Vector3 localFromOffset = Quaternion.Inverse(t.rotation) * (t.position - attachmentOffset.position);
                    t.rotation = rotation;
                    t.position = objectAttachmentPoint.position + rotation * localFromOffset;
                }
                else
                {
                    t.rotation = objectAttachmentPoint.rotation;
                    t.position = objectAttachmentPoint.position;
                }
            }
            if ((flags & AttachmentFlags.ParentToHand) != 0)
            {
                t.SetParent(transform, true);
                entry.isParentedToHand = true;
            }
            else
            {
                entry.initialPositionalOffset = objectAttachmentPoint.InverseTransformPoint(t.position);
                entry.initialRotationalOffset = Quaternion.Inverse(objectAttachmentPoint.rotation) * t.rotation;
            }
            attachedObjects.Add(entry);
            objectToAttach.SendMessage("OnAttachedToHand", this, SendMessageOptions.DontRequireReceiver);
        }

        public virtual void DetachObject(GameObject objectToDetach, bool restoreOriginalParent = true)
        {
            int index = attachedObjects.FindIndex(a => a.attachedObject == objectToDetach);
            if (index == -1)
                return;
            var entry = attachedObjects[index];
            attachedObjects.RemoveAt(index);
            if (!objectToDetach)
                return;
            if (entry.isParentedToHand)
                objectToDetach.transform.SetParent(restoreOriginalParent && entry.originalParent ? entry.originalParent.transform : null, true);
            if (entry.attachedRigidbody && (entry.attachmentFlags & AttachmentFlags.TurnOnKinematic) != 0)
                entry.attachedRigidbody.isKinematic = entry.attachedRigidbodyWasKinematic;
            objectToDetach.SendMessage("OnDetachedFromHand", this, SendMessageOptions.DontRequireReceiver);
        }

        public virtual GrabTypes GetGrabStarting(GrabTypes explicitType = GrabTypes.None)
        {
            if (explicitType != GrabTypes.Grip && grabPinchAction != null && grabPinchAction.GetStateDown(handType))
                return GrabTypes.Pinch;
            if (explicitType != GrabTypes.Pinch && grabGripAction != null && grabGripAction.GetStateDown(handType))
                return GrabTypes.Grip;
            return GrabTypes.None;
        }

        public virtual bool IsGrabbingWithType(GrabTypes type)
        {
            if (type == GrabTypes.Pinch)
                return grabPinchAction != null && grabPinchAction.GetState(handType);
            if (type == GrabTypes.Grip)
                return grabGripAction != null && grabGripAction.GetState(handType);
            return false;
        }

        public bool IsGrabEnding(GameObject attachedObject)
        {
            int index = attachedObjects.FindIndex(a => a.attachedObject == attachedObject);
            return index != -1 && attachedObjects[index].grabbedWithType != GrabTypes.None && !IsGrabbingWithType(attachedObjects[index].grabbedWithType);
        }

        /// <summary>
        /// The body is empty here, while the real hand hides the grab text hint shown on the
        /// controller.
        /// </summary>
        public virtual void HideGrabHint()
        {
        }

        public virtual void TriggerHapticPulse(ushort microSecondsDuration)
        {
            float seconds = microSecondsDuration / 1000000f;
            if (hapticAction != null)
                hapticAction.Execute(0, seconds, 1 / seconds, 1, handType);
        }

        /// <summary>
        /// permanent is ignored, and only the flag on each listed model is cleared. The real hand
        /// passes permanent on to the render model's visibility setting.
        /// </summary>
        public void HideController(bool permanent = false)
        {
            foreach (var model in renderModels)
                if (model)
                    model.controllerVisible = false;
        }
    }
}
