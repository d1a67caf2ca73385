/*
 * Pulls a given object into this transform's pose over about half a second, called through
 * DoTheLerp. It first forces a held object out of the hand and unparents it. Afterwards it turns
 * off the collider, removes the grab components unless skipDestroy is set, optionally reparents
 * the object, and fires onFinished.
 */
using System.Collections;
using System.Collections.Generic;
using Valve.VR.InteractionSystem;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;
using System;

public class LerpToMe : MonoBehaviour
{
    public bool reparent;
    public bool skipDestroy;
    private GameObject target;
    [ShowIf("reparent")]
    public Transform newParent;
    public UnityEvent onFinished;
    public void DoTheLerp(GameObject o)
    {
        target = o;
        StartCoroutine(Lerp());
    }

    IEnumerator Lerp()
    {
        if (target.GetComponent<ThrowableCanDisable>())
        {
            target.GetComponent<ThrowableCanDisable>().ForceDrop();
        }
        // Unparenting makes the lerp work in world space, free of any parent's motion.
        target.transform.parent = null;
        float time = 0.0f;
        while (time <= 0.5f)
        {
            time += Time.deltaTime;

            // Each step lerps from the current pose with a growing fraction, so motion speeds up.
            // On the last pass time/0.5 reaches 1 or more, which Lerp clamps, so the object lands
            // exactly on this transform.
            target.transform.position = Vector3.Lerp(target.transform.position, transform.position, time / 0.5f);
            target.transform.rotation = Quaternion.Lerp(target.transform.rotation, transform.rotation, time / 0.5f);

            yield return new WaitForEndOfFrame();
        }
        target.transform.rotation = target.transform.rotation;
        target.transform.position = target.transform.position;

        try
        {
            target.GetComponent<Collider>().enabled = false;
        }
        catch (Exception) { }
        if (!skipDestroy)
        {
            try
            {

                Destroy(target.GetComponent<ThrowableCanDisable>());
                Destroy(target.GetComponent<Interactable>());
                Destroy(target.GetComponent<VelocityEstimator>());
            }
            catch (Exception) { }
        }
        if (reparent && newParent)
        {
            target.transform.SetParent(newParent, true);
        }
        onFinished.Invoke();
    }
}
