// Stand-in for the SteamVR Interaction System throwable (Valve.VR.InteractionSystem.Throwable): grabbed on hover when the hand starts a grab, released when the grab ends.
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR.InteractionSystem
{
    [RequireComponent(typeof(Interactable))]
    public class Throwable : MonoBehaviour
    {
        public Hand.AttachmentFlags attachmentFlags = Hand.AttachmentFlags.ParentToHand | Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.TurnOnKinematic;
        public Transform attachmentOffset;
        public bool restoreOriginalParent = false;
        public UnityEvent onPickUp = new UnityEvent();
        public UnityEvent onDetachFromHand = new UnityEvent();

        [HideInInspector]
        public Interactable interactable;

        protected virtual void Awake()
        {
            interactable = GetComponent<Interactable>();
            if (!interactable)
                interactable = gameObject.AddComponent<Interactable>();
        }

        protected virtual void OnHandHoverBegin(Hand hand)
        {
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            if (hand)
                hand.HideGrabHint();
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetGrabStarting();
            if (startingGrabType != GrabTypes.None)
            {
                hand.AttachObject(gameObject, startingGrabType, attachmentFlags, attachmentOffset);
                hand.HideGrabHint();
            }
        }

        protected virtual void HandAttachedUpdate(Hand hand)
        {
            if (hand.IsGrabEnding(gameObject))
                hand.DetachObject(gameObject, restoreOriginalParent);
        }

        protected virtual void OnAttachedToHand(Hand hand)
        {
            onPickUp?.Invoke();
        }

        /// <summary>
        /// No release velocity is applied, so the object is simply let go. The real throwable gives
        /// the rigidbody its estimated velocity on release.
        /// </summary>
        protected virtual void OnDetachedFromHand(Hand hand)
        {
            onDetachFromHand?.Invoke();
        }
    }
}
