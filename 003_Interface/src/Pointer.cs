/*
 * Defines an event system that makes itself current only during its own update, and a laser
 * pointer that draws a line from this transform along its forward axis. Each frame the pointer
 * raycasts through the UI event system at the screen centre, or at the input override's mouse
 * position. It keeps only hits whose parent name contains Quiz. Without one, it falls back to a
 * 5-unit physics ray for PointerInteractable objects on interactableMask. The hit distance sets
 * the line end and drives OnPointerUpdate, which Reticle follows, and a matching hand gesture
 * clicks the target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Valve.VR;
using ViveHandTracking;

public class MyEventSystem : EventSystem
{
    /// <summary>
    /// Set in Start, so it is null before any Start runs, and the last instance started overwrites
    /// it.
    /// </summary>
    public static MyEventSystem instance;

    protected override void Start()
    {
        instance = this;
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void Update()
    {
        // The current system is swapped to this one only for base.Update and then restored, so
        // another system can stay current while this one still processes input.
        var currentEventSystem = EventSystem.current;
        EventSystem.current = this;
        base.Update();

        EventSystem.current = currentEventSystem;
    }
}

public class Pointer : MonoBehaviour
{
    public EventSystem           eventSystem;
    public StandaloneInputModule inputModule;

    public float defaultLength = 3.0f;
    public LayerMask interactableMask = default;

    public UnityAction<Vector3, bool> OnPointerUpdate;

    public          SteamVR_Action_Boolean uiInteractAction = SteamVR_Input.GetAction<SteamVR_Action_Boolean>("InteractUI", false);
    /// <summary>
    /// The hand gesture that clicks the targeted PointerInteractable.
    /// </summary>
    public GestureType selectGesture = GestureType.Like;

    private Camera        playerCamera;
    private LineRenderer  lineRenderer;
    private GameObject    currentObject;
    public bool IsLeft;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        playerCamera = GetComponent<Camera>();
    }

    void Update()
    {
        UpdatePointer();

        // The click fires on every frame that the gesture is held on a PointerInteractable, not
        // once per gesture.
        if (currentObject && currentObject.GetComponent<PointerInteractable>())
        {
            var leftOrRight = IsLeft == true ? GestureProvider.LeftHand : GestureProvider.RightHand;

            if (leftOrRight != null && leftOrRight.gesture == selectGesture)
            {
                currentObject.GetComponent<PointerInteractable>().OnPointerClick(null);
            }
        }
    }

    void UpdatePointer()
    {
        Vector3 endPosition = GetEnd();
        UpdateLength(endPosition);
        UpdatePointerStatus(endPosition);
    }

    void UpdateLength(Vector3 endPosition)
    {
        lineRenderer.SetPosition(0, transform.position);
        lineRenderer.SetPosition(1, endPosition);
    }

    void UpdatePointerStatus(Vector3 hitPoint)
    {
        bool hit = false;
        if (currentObject != null)
        {
            // True only when the layer's bit is already in the mask, since or-ing it in then
            // leaves the mask unchanged; e.g. layer 5 tests bit value 32.
            hit = (interactableMask == (interactableMask | (1 << currentObject.layer)));
        }

        if (OnPointerUpdate != null)
        {
            OnPointerUpdate(hitPoint, hit);
        }
    }

    private Vector3 GetEnd()
    {
        float      distance = GetDistance();
        Vector3 endPosition = CalculateEnd(defaultLength);

        // A distance of 0 means nothing was hit, so the end stays at defaultLength.
        if (distance != 0)
        {
            endPosition = CalculateEnd(distance);
        }

        return endPosition;
    }

    private float GetDistance()
    {
        PointerEventData data = new PointerEventData(eventSystem);
        List<RaycastResult> results = new List<RaycastResult>();

        if (inputModule.inputOverride)
        {
            data.position = inputModule.inputOverride.mousePosition;
        }
        else
        {
            // Integer halves of the camera's pixel size aim at the screen centre; e.g. 1920x1080
            // gives (960, 540).
            data.position = new Vector2(playerCamera.pixelWidth / 2, playerCamera.pixelHeight / 2);
        }

        eventSystem.RaycastAll(data, results);
        RaycastResult raycastResult = FindFirstRaycast(results);
        float distance = raycastResult.distance;
        currentObject = raycastResult.gameObject;

        if (!currentObject)
        {
            // Runs only when no Quiz UI element was hit; the range is fixed at 5 regardless of
            // defaultLength.
            RaycastHit[] hits = Physics.RaycastAll(transform.position, transform.forward, 5f, interactableMask);

            // 9999.9 survives the loop only when no hit carries a PointerInteractable; otherwise
            // the nearest such hit wins.
            float distanceTemp = 9999.9f;
            foreach (RaycastHit h in hits)
            {
                if (h.transform != null && distanceTemp > h.distance && h.transform.gameObject.GetComponent<PointerInteractable>())
                {
                    distanceTemp  = h.distance;
                    currentObject = h.transform.gameObject;
                }
            }

            if (distanceTemp == 9999.9f)
            {
                currentObject = null;
                distanceTemp = 0;
            }

            // Clamped to 0..defaultLength; e.g. a 4.2 hit with length 3 gives 3.
            distanceTemp = Mathf.Clamp(distanceTemp, 0f, defaultLength);

            // The line shows only for a hit strictly closer than defaultLength, so a target at or
            // beyond that length hides it as if nothing were hit.
            lineRenderer.enabled = distanceTemp != defaultLength && distanceTemp != 0;
            return distanceTemp;
        }

        distance = Mathf.Clamp(distance, 0f, defaultLength);

        lineRenderer.enabled = distance != defaultLength && distance != 0;
        return distance;
    }

    private RaycastResult FindFirstRaycast(List<RaycastResult> results)
    {
        foreach (var result in results)
        {
            if (result.gameObject != null && HasParentQuiz(result.gameObject))
            {
                return result;
            }
        }

        // A default result has a null gameObject and distance 0, which GetDistance treats as no UI
        // hit.
        return new RaycastResult();
    }

    private bool HasParentQuiz(GameObject go)
    {
        try
        {
            // An object without a parent throws here and counts as no match.
            if (go.transform.parent.name.Contains("Quiz"))
                return true;
        }
        catch (System.Exception e)
        {
            return false;
        }

        return false;
    }

    private Vector3 CalculateEnd(float length)
    {
        return transform.position + (transform.forward * length);
    }
}
