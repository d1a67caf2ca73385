using Valve.VR;
using UnityEngine;

/// <summary>
/// Vive controller pointer: draws a line to pointer targets and clicks them on grip
/// </summary>
[RequireComponent(typeof(Valve.VR.InteractionSystem.Hand))]
public class VivePointer : MonoBehaviour
{
    public LineRenderer line;
    public float maxDistance;
    public LayerMask mask;

    // Start is called before the first frame update
    public void Start()
    {
		// Without a line renderer the pointer disables itself rather than failing every frame in
		// Update.
		if (!line)
		{
            enabled = false;
            return;
		}
        // Two points: the controller position and the hit point.
        line.positionCount = 2;
        line.enabled = false;
    }

    // Update is called once per frame
    public void Update()
    {
        RaycastHit hit;
        // The line hides when nothing on the mask is hit within maxDistance or the hit lacks a
        // VivePointerTarget.
        if (!Physics.Raycast(transform.position, transform.forward, out hit, maxDistance, mask))
        {
            line.enabled = false;
            return;
        }

        if(hit.collider.gameObject.GetComponent<VivePointerTarget>())
        {
            line.enabled = true;
            line.SetPosition(0, transform.position);
            line.SetPosition(1, hit.point);
            // Clicks on the frame grip goes down on this hand's controller.
            if (SteamVR_Actions._default.GrabGrip.GetStateDown(GetComponent<Valve.VR.InteractionSystem.Hand>().handType))
            {
                hit.collider.gameObject.GetComponent<VivePointerTarget>().OnPointerClick();
            }
        }
        else
        {
            line.enabled = false;
        }
    }
}
