/*
 * Casts a ray each physics step along this object's forward direction, tilted slightly downward
 * and skipping layers 5 and 9, moves the crosshair to the hit point, and passes the hit object, or
 * null on a miss, to every ModelRenderer found at start. An enabled ThrowableCanDisable that is
 * hit gets hover state, which ends on the previous one if that differs. If that throwable is not
 * in a hand, it is attached to a tracked hand within the magnet distance. Other hits and misses
 * end any hover still running.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using ViveHandTracking;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class GazePickupHelper : MonoBehaviour
{
	[SerializeField]
	private float magnetDistance = 0.01f;

    private ThrowableCanDisable lastThrowable;

	/// <summary>
	/// Set by the first Awake to run; any later instance destroys only its own component, not its
	/// GameObject.
	/// </summary>
	public static GazePickupHelper instance;

	private void Awake()
	{
		if (!instance)
			instance = this;
		else
			Destroy(this);
	}

	internal HackedHand htLeft;
	internal HackedHand htRight;

	public Transform Crosshair;
    public GameObject target;

	ModelRenderer[] htRenderers;

    public bool logHit;

	void Start()
	{
		// Throws if no GameObject has this exact name, because GetComponent is called on what Find
		// returns.
		htLeft = GameObject.Find("LeftHandModelMask").GetComponent<HackedHand>();
		htRight = GameObject.Find("RightHandModelMask").GetComponent<HackedHand>();

		htRenderers = FindObjectsOfType<ModelRenderer>();
	}

	void FixedUpdate()
	{
		// Bits representing the layers you want to exclude
		int layersToExclude = (1 << 5) | (1 << 9);

		// Invert the bits to get a bitmask for all other layers
		int layermask = ~layersToExclude;

		RaycastHit hit;
		// Does the ray intersect any objects outside the excluded layers
		if (Physics.Raycast(transform.position, transform.forward + (-transform.up * 0.1f), out hit, float.PositiveInfinity, layermask))
		{
			Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.forward) * hit.distance, Color.magenta);
            Crosshair.position = hit.point;
            target = hit.transform.gameObject;
            UpdateTargets(target);
            // Nudges the crosshair 0.01 back along its parent's z axis, since localPosition is in
            // the parent's space.
            Crosshair.localPosition -= Vector3.forward * 0.01f;
            if (hit.transform.gameObject)
            {
                var throwable = hit.transform.gameObject.GetComponent<ThrowableCanDisable>();
                if (throwable != null && throwable.enabled)
                {
	                if (!throwable.hoveringRN)
	                {
		                if (lastThrowable && lastThrowable != throwable)
		                {
			                lastThrowable.ForceHoverEnd();
		                }

		                throwable.ForceHoverBegin();
		                lastThrowable = throwable;
	                }

	                // Attaches only while the item is free and more than two seconds past its
	                // pickedUpTime; the left hand wins if both are in range.
	                if (!throwable.IsAttachedToHand() && throwable.pickedUpTime + 2 < Time.time)
	                {
		                var nextToLeft =
			                Vector3.Distance(throwable.transform.position, htLeft.transform.position) <
			                magnetDistance;
		                var nextToRight =
			                Vector3.Distance(throwable.transform.position, htRight.transform.position) <
			                magnetDistance;

		                if (nextToLeft)
		                {
			                htLeft.AttachObject(throwable.gameObject, GrabTypes.Grip, throwable.attachmentFlags,
				                throwable.attachmentOffsetLeft);
			                return;
		                }

		                if (nextToRight)
		                {
			                htRight.AttachObject(throwable.gameObject, GrabTypes.Grip, throwable.attachmentFlags,
				                throwable.attachmentOffset);
			                return;
		                }
	                }

	                // Any enabled throwable ends the step here, so the hover-end below runs only
	                // for other hits.
	                return;
                }
			}

            if (lastThrowable != null && lastThrowable.hoveringRN)
            {
	            lastThrowable.ForceHoverEnd();
            }
        }
        else
        {
            target = null;
            UpdateTargets(null);
	        Debug.DrawRay(transform.position, transform.forward * 1000, Color.red);
	        if (lastThrowable != null && lastThrowable.hoveringRN)
	        {
		        lastThrowable.ForceHoverEnd();
	        }
        }
	}

	void UpdateTargets(GameObject target)
	{
		if (htRenderers != null) foreach (ModelRenderer htrenderer in htRenderers)
		{
			htrenderer?.GazeTargetUpdate(target);
		}
	}
}
