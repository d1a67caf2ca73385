/*
 * Calls ResetPosition on a throwable entering this trigger when it or a parent has both components
 * and no hand holds it.
 */
using Valve.VR.InteractionSystem;
using UnityEngine;

public class GroundItemResetter : MonoBehaviour
{
	private void OnTriggerEnter(Collider other)
	{
		var interactable = other.GetComponentInParent<Interactable>();
		var throwableCanDisable = other.GetComponentInParent<ThrowableCanDisable>();

		if (interactable && throwableCanDisable)
		{
			if (interactable.attachedToHand != null)
				return;

			throwableCanDisable.ResetPosition();
		}
	}
}
