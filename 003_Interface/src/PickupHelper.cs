/*
 * Attaches throwables to a hand automatically when both are inside this object's collider bounds.
 * A coroutine refreshes the list of ThrowableCanDisable objects every one to two seconds. Each
 * frame, Update collects the enabled ones that are not held by their hand and whose position lies
 * in the bounds. It gives the first to the left hand and the next to the right hand, if each hand
 * is empty and its attachment point is inside the bounds. Start finds the hands and a helper
 * transform by name, so those objects must exist then.
 */
using System.Collections;
using System.Collections.Generic;
using Valve.VR.InteractionSystem;
using NaughtyAttributes;
using UnityEngine;
using Hand = Valve.VR.InteractionSystem.Hand;

public class PickupHelper : MonoBehaviour
{
    [ReadOnly] [SerializeField] private List<GameObject> objectsToPickUp = new List<GameObject>();

    private             Transform  leftHand;
    private             Transform  rightHand;
    private             HackedHand leftHackedHand;
    private             HackedHand rightHackedHand;
    public              Transform  planB;
    /// <summary>
    /// Null until the first refresh one second after Start, so Update picks up nothing before then.
    /// </summary>
    private             ThrowableCanDisable[] allThrowables;

    // Start is called before the first frame update
    void Start()
    {
        planB = GameObject.Find("iris_position_helper").transform;
        leftHand = GameObject.Find("LeftHandModelMask").transform;
        rightHand = GameObject.Find("RightHandModelMask").transform;

        leftHackedHand = leftHand.gameObject.GetComponent<HackedHand>();
        rightHackedHand = rightHand.gameObject.GetComponent<HackedHand>();
        StartCoroutine(Updater());
    }

    IEnumerator Updater()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            allThrowables = FindObjectsOfType<ThrowableCanDisable>();
            // Adds a random 0 to 1 s, so refreshes come every 1 to 2 seconds.
            yield return new WaitForSeconds(Random.value);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Cleared first, so candidates never carry over between frames.
        objectsToPickUp.Clear();
        Bounds bounds = GetComponent<Collider>().bounds;

        if (allThrowables == null)
            return;

        foreach (var throwable in allThrowables)
        {
            if (throwable == null || !throwable.enabled)
                continue;

            // Objects whose name contains "front" are skipped while either of the two named
            // objects exists; this runs two scene-wide Find calls per such throwable every frame.
            if (throwable.name.Contains("front") && (GameObject.Find("fake_csavarozas (2)") != null ||
                                                    GameObject.Find("fake_csavarozas (3)") != null))
                continue;

            // Skips a throwable that its own hand currently holds.
            if (throwable.GetHand() != null &&
                (throwable.GetHand() == null || throwable.GetHand().currentAttachedObject == throwable.gameObject))
                continue;

            if (bounds.Contains(throwable.transform.position))
                objectsToPickUp.Add(throwable.gameObject);
        }

        // The left hand goes first, so with one candidate it wins; RemoveAt(0) lets the right hand
        // take the next candidate in the same frame.
        if (leftHackedHand.currentAttachedObject == null && bounds.Contains(leftHackedHand.objectAttachmentPoint.position) &&
            objectsToPickUp.Count > 0)
        {
            // The flags snap the object into the hand as its child, take it from the other hand if
            // held there, and make it kinematic.
            leftHackedHand.AttachObject(objectsToPickUp[0], GrabTypes.Grip,
                                        Hand.AttachmentFlags.SnapOnAttach | Hand.AttachmentFlags.DetachOthers |
                                        Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.ParentToHand |
                                        Hand.AttachmentFlags.TurnOnKinematic,
                                        null);
            objectsToPickUp.RemoveAt(0);
        }

        if (rightHackedHand.currentAttachedObject == null && bounds.Contains(rightHackedHand.objectAttachmentPoint.position) &&
            objectsToPickUp.Count > 0)
        {
            rightHackedHand.AttachObject(objectsToPickUp[0], GrabTypes.Grip,
                                         Hand.AttachmentFlags.SnapOnAttach | Hand.AttachmentFlags.DetachOthers |
                                         Hand.AttachmentFlags.DetachFromOtherHand | Hand.AttachmentFlags.ParentToHand |
                                         Hand.AttachmentFlags.TurnOnKinematic,
                                         null);
            objectsToPickUp.RemoveAt(0);
        }
    }
}
