/*
 * Tracks running ActionObjects, can move one hand toward the position that the first active
 * PositionAction asks for, and blends finger joints back to the rest pose read in Start. Both
 * motions advance a blend factor by 0.01 per frame, so they settle in about 100 frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;

public class HandHintSystem : MonoBehaviour 
{
    [SerializeField]
    private List<ActionObject> activeActions = new List<ActionObject>();

    public static HandHintSystem instance;

    public GameObject leftHand;

    public GameObject rightHand;

    // this should be a matrix (theoretically)
    // or simply just a serialized array thereof
    public GameObject[] leftNodes;

    public GameObject[] rightNodes;

    /// <summary>
    /// Rest rotations, matched to leftNodes by index and read once in Start; restoreFingers blends
    /// back toward them.
    /// </summary>
    private Quaternion[] leftRots;

    private Quaternion[] rightRots;

    public void ActionStarted(ActionObject ao)
    {
        this.activeActions.Add(ao);
        // Resetting t makes the autopilot ease toward the new target from where the hand is now.
        this.t = 0.0f;
    }

    public void ActionFinished(ActionObject ao)
    {
        this.activeActions.Remove(ao);
        this.t = 0.0f;
    }

    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start() 
    {
        var l = new List<Quaternion>();

        foreach (var v in leftNodes)
            l.Add(v.transform.localRotation);

        leftRots = l.ToArray();

        var r = new List<Quaternion>();

        foreach (var v in rightNodes)
            r.Add(v.transform.localRotation);

        rightRots = r.ToArray();

    }

    private float t;
    public bool autoPilot;

    void Update()
    {
        if (!autoPilot) return;

        var hand = (SavedUser.instance.handTracking == 2 /* left, as TutorialManager writes */ ? leftHand : rightHand).GetComponent<HackedHand>();

        // Vector3.Slerp clamps t to 1. About 100 frames after the last action change, the hand is
        // placed exactly on the target every frame.
        t += 0.01f;
        hand.transform.position = Vector3.Slerp(hand.transform.position, GetTargetPosition(hand), t);
    }

    private Vector3 GetTargetPosition(HackedHand hand)
    {
        var vec = Vector3.zero;
        if (activeActions.Count == 0) return vec; // nem csinál semmit

        // Only the first PositionAction decides. If there is none, zero is returned, which pulls
        // the hand toward the world origin.
        foreach (var act in activeActions) 
        {
            if (act is PositionAction) 
            {
                var pa = act as PositionAction;
                // Holding the action's input object selects targetPosition, otherwise
                // originalPosition. Both are read in that object's local space.
                if (pa.GetInputGO() == hand.currentAttachedObject)
                {
                    vec = pa.GetInputGO().transform.TransformPoint(pa.targetPosition);
                }
                else 
                {
                    vec = pa.GetInputGO().transform.TransformPoint(pa.originalPosition);
                }

                return vec;
            }
        }

        return vec; 
    }

    [ButtonAttribute]
    private void RestoreLeft()
    {
        StartCoroutine(restoreFingers(true));
    }

    [ButtonAttribute]
    private void RestoreRight()
    {
        StartCoroutine(restoreFingers(false));
    }


    internal void StopMovingFinger()
    {
        // Stops every coroutine on this component, so a restore running for either hand is cut
        // off.
        StopAllCoroutines();
    }


    internal void RestoreFingers(bool left)
    {
        StartCoroutine(restoreFingers(left));
    }

    IEnumerator restoreFingers(bool left)
    {
        float f = 0;

        // Slerping from the current rotation with a growing f closes the gap faster than linearly;
        // at f 0.5, half of the remaining angle is covered in one step.
        while (f < 1)
        {
            if (left)
            {
                for (int i = 0; i < leftNodes.Length; i++)
                {
                    leftNodes[i].transform.localRotation = Quaternion.Slerp(leftNodes[i].transform.localRotation, leftRots[i], f);
                }
            }
            else 
            {
                for (int i = 0; i < rightNodes.Length; i++)
                {
                    rightNodes[i].transform.localRotation = Quaternion.Slerp(rightNodes[i].transform.localRotation, rightRots[i], f);
                }
            }
            yield return new WaitForEndOfFrame();
            f += 0.01f;
        }

        yield return null;
    }

}
