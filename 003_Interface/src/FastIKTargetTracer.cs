/*
 * Each frame, places an IK target at the nearest mesh surface found by short raycasts from this
 * object, and switches the FastIK solvers under its parent on or off. A ray is cast along the
 * target's down axis; with useCurve, each missed ray is followed by one that starts where it ended
 * and is bent by curveAngle, tracing an arc of up to numberOfCurves segments.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

public class FastIKTargetTracer : MonoBehaviour {
    public GameObject target;
    public float maxDistance = 0.05f;
    [ShowIf("useCurve")] public int numberOfCurves = 3;
    [ShowIf("useCurve")] public float curveAngle = 30;
    [ShowIf("useCurve")] public Vector3 rotateAxis = Vector3.right;
    public bool useCurve = false;
    float fingerDiameter = 0.01f;
    RaycastHit hit;
    bool trackingState;

    void Start() {
        
    }

    void Update()
    {
        Vector3 runningPos = transform.position;
        Vector3 targetOffset = Vector3.zero;
        Vector3 targetRotOffset = new Vector3(-20, 0, 0);
        // The target's rotation is reset each frame so the bends of the curve always start from
        // the same pose.
        target.transform.localEulerAngles = new Vector3(-20, 0, 0);
        Vector3 rotateVector = -target.transform.up;

        for (int i = 0; i < numberOfCurves; i++) {
            if (Physics.Raycast(runningPos, rotateVector, out hit, maxDistance) && hit.collider.gameObject.GetComponent<MeshRenderer>()) {
                // Eases 30% toward the hit point pulled back by fingerDiameter; for example, a hit
                // at 0.03 aims at a point 0.02 below the ray origin.
                targetOffset = Vector3.Lerp(target.transform.localPosition, transform.InverseTransformPoint(runningPos) + Vector3.down * (hit.distance - fingerDiameter), 0.3f);
                // Keeps the bent rotation of the segment that hit; when nothing is hit the target
                // ends the frame at (-20, 0, 0).
                targetRotOffset = target.transform.localEulerAngles;
                Debug.DrawRay(runningPos, rotateVector * hit.distance, Color.yellow);
                break;
            } else {
                if (useCurve) {
                    // Only the first miss sets the eased resting offset; later segments keep it.
                    if(targetOffset == Vector3.zero)
                        targetOffset = Vector3.Lerp(target.transform.localPosition, (Vector3.down) * (maxDistance / 2), 0.1f);
                    Debug.DrawRay(runningPos, rotateVector * maxDistance, Color.white);
                    runningPos += rotateVector * maxDistance;
                    target.transform.Rotate(rotateAxis.normalized, curveAngle);
                    rotateVector = -target.transform.up;
                }
                else {
                    targetOffset = Vector3.Lerp(target.transform.localPosition, (Vector3.down) * (maxDistance / 2), 0.1f);
                    Debug.DrawRay(runningPos, rotateVector * maxDistance, Color.white);
                }

            }
            if (!useCurve)
                break;
        }
        // With no hit, the target eases 10% per frame toward a point half of maxDistance below.
        target.transform.localPosition = targetOffset; 
        target.transform.localEulerAngles = targetRotOffset;
    }

    public void SetTrackingState(bool enabled) {
        trackingState = enabled;
        DitzelGames.FastIK.FastIKFabric[] fikfComps = transform.parent.GetComponentsInChildren<DitzelGames.FastIK.FastIKFabric>();
        foreach (DitzelGames.FastIK.FastIKFabric fikf in fikfComps) {
            if (enabled) {
                // Enabling waits half a second for each solver, while disabling takes effect at
                // once; a pending enable applies the latest requested state.
                StartCoroutine(DelayedEnable(fikf));
            }else
                fikf.ResolveNow = false;
        }
    }

    IEnumerator DelayedEnable(DitzelGames.FastIK.FastIKFabric fikf) {
        yield return new WaitForSeconds(0.5f);
        fikf.ResolveNow = trackingState;
    }
}
