/*
 * Attaches the iris object to a tracked device and picks a setup mode when the scene starts. Start
 * either snaps the iris to a fixed pose (static mode), or detects a Vive Cosmos from the headset
 * model or a device render model, or binds the first generic tracker it finds. It then fires
 * IsViveCosmos or IsNotCosmos. Unless static, Update makes the iris follow the first usable entry
 * of controllersTrackers, smoothed over recent samples. The isCosmos and setupOk flags are shared
 * by Start and Update: Update keeps scanning for a tracker until one of them is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;

public class ControllerToIris : MonoBehaviour
{
    /// <summary>
    /// Start reads entry 0 unconditionally, and the non-static Cosmos branch also parents to entry
    /// 1, so that case needs at least two entries.
    /// </summary>
    public List<GameObject> controllersTrackers;
    public GameObject iris;
    public GameObject cosmosController;
    public bool forceCosmos = false;
    public bool staticPosition = false;
    public bool forceTrackerPositionOnFound = false;
    public Vector3 offsetPos = new Vector3(0, 0, 0);
    public Vector3 offsetRotation = new Vector3(0, 0, 0);
    /// <summary>
    /// This is the number of recent samples averaged. For example, 32 samples at 90 frames per
    /// second is about 0.36 s of history, so larger values smooth more but lag more.
    /// </summary>
    public int lerpCount = 32;

    public UnityEvent IsViveCosmos;
    public UnityEvent IsNotCosmos;

    /// <summary>
    /// These queues are shared by every entry in controllersTrackers, and each holds at most
    /// lerpCount samples, with the oldest dropped first.
    /// </summary>
    private readonly Queue<Quaternion> rotList = new Queue<Quaternion>();
    private readonly Queue<Vector3> posList = new Queue<Vector3>();
    private bool setupOk = false;
    private bool isCosmos = false;

    public bool developerLateReposition = true;
    /// <summary>
    /// This holds how far the iris's local position was from the fixed static pose at the moment
    /// Start snapped it there.
    /// </summary>
    [HideInInspector]
    public Vector3 lateRepositionOffset = new Vector3(0, 0, 0);
    /// <summary>
    /// It returns an empty string when SteamVR failed to initialize, so the Contains check in Start
    /// is then false.
    /// </summary>
    public static string GetHmdTypeSteamVRToString()
    {
        if (SteamVR.initializedState != SteamVR.InitializedStates.InitializeSuccess) return "";

        return SteamVR.instance.hmd_ModelNumber;
    }

    /// <summary>
    /// Start runs as a coroutine, so it can wait for loading before placing the iris.
    /// </summary>
    IEnumerator Start()
    {
        if (!iris)
        {
            iris = gameObject;
        }
        offsetPos = iris.transform.position - controllersTrackers[0].transform.position;
        isCosmos = forceCosmos;
        if (staticPosition)
        {
            // This polls every 0.1 s until LoadingManager stops reporting loading, so the fixed
            // pose is written only after loading ends.
            if(developerLateReposition)
            {
                yield return new WaitForSeconds(0.1f);
                while (LoadingManager.instance.isLoading)
                {
                    yield return new WaitForSeconds(0.1f);
                }

            }
            // The offset is taken before the snap on the next line; afterwards it would always be
            // zero.
            lateRepositionOffset = iris.transform.localPosition - new Vector3(-1.715f , 1.557f, -0.611f);
            iris.transform.localPosition = new Vector3(-1.715f, 1.557f, -0.611f);
            iris.transform.localEulerAngles = new Vector3(-0.241f, 89.41f, 180f);

        }
        // The headset model check comes first, and a match ends Start here, so neither the device
        // scan nor IsNotCosmos runs.
        if (GetHmdTypeSteamVRToString().Contains("cosmos"))
        {
            isCosmos = true;
            offsetPos = iris.transform.position - cosmosController.transform.position;
            controllersTrackers[0].SetActive(false);
            if (!staticPosition)
            {
                cosmosController.SetActive(true);
                // In Cosmos mode the iris rides on controllersTrackers[1] with a fixed local pose,
                // and tracker 0 is switched off above.
                iris.transform.SetParent(controllersTrackers[1].transform);
                iris.transform.localPosition = new Vector3(-0.1248557f, -0.182729f, -0.6226097f);
               iris.transform.localEulerAngles = new Vector3(-77.204f, -11.844f, 210.55f);
            }
            else
            {
                // This repeats the loading wait: static mode waits once above and again here
                // before writing the Cosmos static pose.
                if (developerLateReposition)
                {
                    yield return new WaitForSeconds(0.1f);
                    while (LoadingManager.instance.isLoading)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }

                }
                iris.transform.localPosition = new Vector3(-1.72f, 1.557f, -0.615f);
                iris.transform.localEulerAngles = new Vector3(-0.241f, 89.41f, 180f);
            }
            IsViveCosmos.Invoke();
            yield break;
        }
        // The capacity matches the 128-byte buffer size passed to GetStringTrackedDeviceProperty.
        var stringBuilder = new StringBuilder(128);
        var error = ETrackedPropertyError.TrackedProp_Success;
        // Scans only device indices 0 to 11 and stops at the first cosmos render model or the
        // first generic tracker; with no OpenVR system (no headset) nothing is scanned.
        for (uint index = 0; OpenVR.System != null && index < 12; index++)
        {
            stringBuilder.Clear();
            OpenVR.System.GetStringTrackedDeviceProperty(index,
                ETrackedDeviceProperty.Prop_RenderModelName_String, stringBuilder, 128, ref error);
            var deviceClass = OpenVR.System.GetTrackedDeviceClass(index);
            if (error == ETrackedPropertyError.TrackedProp_Success && stringBuilder.ToString().Contains("cosmos"))
            {
                isCosmos = true;
                offsetPos = iris.transform.position - cosmosController.transform.position;
                controllersTrackers[0].SetActive(false);
                if (!staticPosition)
                {
                    cosmosController.SetActive(true);
                    iris.transform.SetParent(controllersTrackers[1].transform);
                    iris.transform.localPosition = new Vector3(-0.1248557f, -0.182729f, -0.6226097f);
                    iris.transform.localEulerAngles = new Vector3(-77.204f, -11.844f, 210.55f);
                }
                else
                {
                    iris.transform.localPosition = new Vector3(-1.715f, 1.557f, -0.611f);
                    iris.transform.localEulerAngles = new Vector3(-0.241f, 89.41f, 180f);
                }
                IsViveCosmos.Invoke();
                yield break;
            }
            else if (deviceClass == ETrackedDeviceClass.GenericTracker)
            {
                Debug.Log(stringBuilder.ToString());
                // This binds the scene object named "SteamVR_Tracker" to the found device index.
                // The scan then stops, so only the first generic tracker is used.
                GameObject.Find("SteamVR_Tracker").GetComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)index;
                setupOk = true;
                break;
            }
        }
        if (forceTrackerPositionOnFound && setupOk)
        {
            // Waits until the end of the frame before copying tracker 0's position onto the iris.
            yield return new WaitForEndOfFrame();
            iris.transform.position = controllersTrackers[0].transform.position;
        }
        // Reached whether or not a tracker was found, so IsNotCosmos also fires when no device
        // matched.
        IsNotCosmos.Invoke();
    }

    /// <summary>
    /// Static mode never follows a device. Otherwise Update retries the device scan each frame
    /// until a mode is settled, then tracks.
    /// </summary>
    void Update()
    {
        if(staticPosition == true)
        {
            return;
        }
        if (!isCosmos && !setupOk)
        {
            var stringBuilder = new StringBuilder();
            var error = ETrackedPropertyError.TrackedProp_Success;

            for (uint index = 0; OpenVR.System != null && index < 12; index++)
            {
                stringBuilder.Clear();
                var deviceClass = OpenVR.System.GetTrackedDeviceClass(index);
                if (error == ETrackedPropertyError.TrackedProp_Success)
                {
                    if (stringBuilder.ToString().Contains("cosmos"))
                    {
                        isCosmos = true;
                        IsViveCosmos.Invoke();
                        break;
                    }
                    else if (deviceClass == ETrackedDeviceClass.GenericTracker)
                    {
                        Debug.Log(stringBuilder.ToString());
                        GameObject.Find("SteamVR_Tracker").GetComponent<SteamVR_TrackedObject>().index = (SteamVR_TrackedObject.EIndex)index;
                        setupOk = true;
                        break;
                    }
                }
            }
        }
        // Only the first entry whose local position passes IsZero drives the iris. The return
        // stops the other entries from adding samples that frame.
        foreach (var item in controllersTrackers)
        {
            if (!IsZero(item.transform.localPosition))
            {
                Quaternion rot = item.transform.rotation;
                // Roll is forced to 180 degrees, so only pitch and yaw come from the device.
                rot.eulerAngles = new Vector3(item.transform.rotation.eulerAngles.x, item.transform.rotation.eulerAngles.y, 180f);

                rotList.Enqueue(rot);
                while (rotList.Count > lerpCount)
                {
                    rotList.Dequeue();
                }

                posList.Enqueue(item.transform.position);
                while (posList.Count > lerpCount)
                {
                    posList.Dequeue();
                }

                // Each frame the iris takes the mean of the queued samples, a moving average of up
                // to lerpCount frames.
                iris.transform.position = Average(posList.ToArray());
                iris.transform.rotation = Average(rotList.ToArray());
                return;
            }
        }
    }
    /// <summary>
    /// Averages rotations by summing components. Each sample whose dot product with the running sum
    /// is not positive is negated first, because q and -q are the same rotation. For example,
    /// averaging q and -q: the first is added as -q (dot with the zero start is 0), the second has
    /// a positive dot and is added, giving -2q, which normalizes to -q, the same rotation as q.
    /// </summary>
    Quaternion Average(Quaternion[] quats)
    {
        Quaternion result = new Quaternion(0, 0, 0, 0);
        foreach (var quat in quats)
        {
            if (Quaternion.Dot(quat, result) > 0.0f)
            {
                result.x += quat.x;
                result.y += quat.y;
                result.z += quat.z;
                result.w += quat.w;
            }
            else
            {
                result.x += -quat.x;
                result.y += -quat.y;
                result.z += -quat.z;
                result.w += -quat.w;
            }
        }
        var invMagnitude = Mathf.Sqrt((result.x * result.x) + (result.y * result.y) + (result.z * result.z) + (result.w * result.w));
        // When the sum is nearly zero it cannot be normalized, so the first sample is returned
        // instead.
        if (invMagnitude > 0.0001)
        {
            result.x /= invMagnitude;
            result.y /= invMagnitude;
            result.z /= invMagnitude;
            result.w /= invMagnitude;
        }
        else
            result = quats[0];


        return result;

    }

    /// <summary>
    /// Plain component-wise mean; an empty array gives Vector3.zero instead of dividing by zero.
    /// </summary>
    Vector3 Average(Vector3[] positions)
    {
        if (positions.Length == 0)
        {
            return Vector3.zero;
        }
        var x = 0f;
        var y = 0f;
        var z = 0f;
        foreach (var pos in positions)
        {
            x += pos.x;
            y += pos.y;
            z += pos.z;
        }
        return new Vector3(x / positions.Length, y / positions.Length, z / positions.Length);
    }
    /// <summary>
    /// Wraps an angle into the range -180 to 180; for example, 270 becomes -90 and -200 becomes
    /// 160.
    /// </summary>
    float ClampAngle(float angle)
    {
        while (angle > 180)
            angle -= 360;

        while (angle < -180)
            angle += 360;

        return angle;
    }
    /// <summary>
    /// Returns true only for exact matches: z is 0, y is 0 or 1, and x is 0, 0.25 or -0.25. Update
    /// skips any entry whose local position matches.
    /// </summary>
    bool IsZero(Vector3 value)
    {
        if (value.z == 0)
        {
            if (value.y == 0 || value.y == 1)
            {
                if (value.x == 0 || value.x == .25f || value.x == -0.25f)
                {
                    return true;
                }
            }
        }
        return false;
    }
}
