using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A wrench whose rotation depends on the current position of the screw and the position of the hand holding it.
/// </summary>
[RequireComponent(typeof(AudioSource), typeof(ThrowableCanDisable))]
public class TorqueWrench : MonoBehaviour
{
    /// <summary>
    /// The original wrench gameobject that will be parented to the holder object if needed
    /// </summary>
    public GameObject helper;
    /// <summary>
    /// The holder object of the wrench that only rotates on the Z axis if needed (lookAt)
    /// </summary>
    public GameObject helper2;
    public GameObject FollowObject;
    /// <summary>
    /// The needed angle in degrees to rotate the wrench around itself while held to be considered screwed in
    /// </summary>
    public float neededScrewInAngle = 360;
    /// <summary>
    /// Inerface of the current instance
    /// </summary>
    public static TorqueWrench instance;
    AudioSource audio;
    /// <summary>
    /// Event that gets invoked after the wrench has rotated at least <see cref="neededScrewInAngle"/>
    /// </summary>
    [HideInInspector]
    public UnityEvent screwedIn = new UnityEvent();
    /// <summary>
    /// True between StartMoving and StopMoving. While set, the Throwable is disabled and the wrench
    /// is parented under helper.
    /// </summary>
    bool moving = false;
    float currentAngle = 0;

    void Start()
    {
        instance = this;
        audio = GetComponent<AudioSource>();
    }
    [Button]
    public void StartMoving()
    {
        if (moving)
            return;

        currentAngle = 0;
        // Requires savedHand. It is read before ForceDrop so the hand can become the follow
        // target.
        FollowObject = GetComponent<ThrowableCanDisable>().savedHand.gameObject;
        GetComponent<ThrowableCanDisable>().ForceDrop();
        // Disabled so the hand cannot regrab the wrench while it turns.
        GetComponent<ThrowableCanDisable>().enabled = false;

        // Swaps the hierarchy so helper sits in the wrench's place with the wrench as its child,
        // and rotating helper turns the wrench. StopMoving reverses this in the opposite order.
        helper.transform.SetParent(transform.parent);
        transform.SetParent(helper.transform);

        moving = true;
    }
    /// <summary>
    /// Recreates the <see cref="ThrowableCanDisable.OnAttachedToHand(global::Valve.VR.InteractionSystem.Hand)"/> function for integration into the new lookat
    /// </summary>
    /// <param name="hand"></param>
    public void StartMoving(GameObject hand)
    {
        StartMoving();
    }
    /// <summary>
    /// Called when teh target is released
    /// </summary>
    [Button]
    public void StopMoving()
    {
        if (!moving)
            return;

        currentAngle = 0;
        GetComponent<ThrowableCanDisable>().enabled = true;

        transform.SetParent(helper.transform.parent);
        helper.transform.SetParent(transform);
        GetComponent<ThrowableCanDisable>().ForceAttach();
        moving = false;
        FollowObject = null;
    }

    void Update()
    {
        if (!moving || !FollowObject)
            return;

        //get our newPos
        helper2.transform.localPosition = Vector3.forward * 0.3055702f;
        helper2.transform.position = Vector3.MoveTowards(helper2.transform.position, FollowObject.transform.position, 0.2f);
        Vector3 keepY = helper2.transform.localPosition;
        // Zeroing local Y keeps the follow point in helper2's parent plane.
        helper2.transform.localPosition = new Vector3(keepY.x, 0, keepY.z); //comment this if you want movement also on the Y axis

        Vector3 oldRot = ConvertQuant2Euler(helper.transform.localRotation);
        // The Z angle of helper's local rotation is compared before and after it turns to face
        // helper2.
        helper.transform.LookAt(helper2.transform, helper.transform.up);
        Vector3 newRot = ConvertQuant2Euler(helper.transform.localRotation);

        Vector3 moveDelta = oldRot - newRot;
        // Crossing 0/360 is taken as the short turn; for example, 359 to 1 gives -2.
        moveDelta.z = Macro.ClampAngle(moveDelta.z);

        // A negative delta only plays the sound. A positive delta adds to the turned angle.
        if (moveDelta.z < -0.01f)
        {
            if (!audio.isPlaying)
                audio.Play();
        }
        if (moveDelta.z > 0.01f)
        {
            // After the wrap above a jump past 180 is not expected; it is logged and still added.
            if (moveDelta.z>180)
            {
                Debug.Log("!!!!! moveDelta.z > 180  : " + moveDelta.z);
            }
            currentAngle += moveDelta.z;
            if (currentAngle >= neededScrewInAngle)
            {
                // Released and reattached to the hand before screwedIn fires.
                StopMoving(); //forcerelease the wrench
                screwedIn.Invoke();
            }
        }
    }
    /// <summary>
    /// Converts each component to degrees in [0, 360) by shifting negative results by 360; for
    /// example, -90 becomes 270. An angle of exactly 0 stays at the array default of 0.
    /// </summary>
    public static Vector3 ConvertQuant2Euler(Quaternion quaternion)
    {
        float[] angles = new float[3];
        float[] meaningfulAngles = new float[3];
        float tempres;

        tempres = Mathf.Atan2(2 * quaternion.x * quaternion.w + 2 * quaternion.y * quaternion.z, 1 - 2 * quaternion.x * quaternion.x - 2 * quaternion.z * quaternion.z);
        angles[0] = tempres * 180 / Mathf.PI;
        if (angles[0] < 0)
        {
            meaningfulAngles[0] = 180 + (180 + angles[0]);
        }
        if (angles[0] > 0)
        {
            meaningfulAngles[0] = angles[0];
        }

        // Asin only spans -90 to 90, so this component ends up in [0, 90] or (270, 360).
        tempres = Mathf.Asin(2 * quaternion.x * quaternion.y + 2 * quaternion.z * quaternion.w);
        angles[1] = tempres * 180 / Mathf.PI;
        if (angles[1] < 0)
        {
            meaningfulAngles[1] = 180 + (180 + angles[1]);
        }
        if (angles[1] > 0)
        {
            meaningfulAngles[1] = angles[1];
        }

        tempres = Mathf.Atan2(2 * quaternion.y * quaternion.w + 2 * quaternion.x * quaternion.z, 1 - 2 * quaternion.y * quaternion.y - 2 * quaternion.z * quaternion.z);
        angles[2] = tempres * 180 / Mathf.PI;
        if (angles[2] < 0)
        {
            meaningfulAngles[2] = 180 + (180 + angles[2]);
        }
        if (angles[2] > 0)
        {
            meaningfulAngles[2] = angles[2];
        }

        return new Vector3(meaningfulAngles[0], meaningfulAngles[1], meaningfulAngles[2]);
    }
}
