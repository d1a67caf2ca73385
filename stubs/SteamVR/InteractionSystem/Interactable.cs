// Stand-in for the SteamVR Interaction System interactables (Valve.VR.InteractionSystem): Interactable, InteractableHoverEvents, VelocityEstimator.
using UnityEngine;
using UnityEngine.Events;

namespace Valve.VR.InteractionSystem
{
    public class Interactable : MonoBehaviour
    {
        public bool highlightOnHover = true;
        public GameObject[] hideHighlight;

        public Hand attachedToHand { get; private set; }

        void OnAttachedToHand(Hand hand)
        {
            attachedToHand = hand;
        }

        void OnDetachedFromHand(Hand hand)
        {
            if (attachedToHand == hand)
                attachedToHand = null;
        }
    }

    public class InteractableHoverEvents : MonoBehaviour
    {
        public UnityEvent onHandHoverBegin = new UnityEvent();
        public UnityEvent onHandHoverEnd = new UnityEvent();

        void OnHandHoverBegin(Hand hand)
        {
            onHandHoverBegin.Invoke();
        }

        void OnHandHoverEnd(Hand hand)
        {
            onHandHoverEnd.Invoke();
        }
    }

    /// <summary>
    /// The component is empty here. The real one estimates velocity and angular velocity from
    /// recent positions.
    /// </summary>
    public class VelocityEstimator : MonoBehaviour
    {
    }
}
