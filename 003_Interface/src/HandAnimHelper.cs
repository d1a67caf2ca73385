/*
 * Switches a hand model between live tracked-finger copying and canned Animator poses. Each pose
 * method stops pending coroutines, enables the Animator, fires a trigger, disables HandCopy, hides
 * the skinned hand renderer and shows handSimpleCopy, priming its HandCopySimple with AvgClamp
 * frames. SetAnimIdle undoes this over time, and GrabItem picks the pose from the name of the
 * object held by the parent HackedHand.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(Animator))]
public class HandAnimHelper : MonoBehaviour
{
    public GameObject handSimpleCopy;
    public SkinnedMeshRenderer handRenderer;

    [Button]
    public void SetAnimPinch()
    {
        StopAllCoroutines();
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetTrigger("pinch");
        GetComponent<HandCopy>().enabled = false;
        handRenderer.enabled = false;
        handSimpleCopy.SetActive(true);
        HandCopySimple copy = handSimpleCopy.GetComponent<HandCopySimple>();
        for (int i = 0; i < copy.AvgClamp; i++)
            copy.AddFrame();
    }

    [Button]
    public void SetAnimIdle()
    {
        // The trigger is set here and again in the coroutine, which first re-enables the Animator.
        GetComponent<Animator>().SetTrigger("idle");
        StartCoroutine(DelayedAnimOff());
    }
    /// <summary>
    /// Hands control back in two steps. After 0.6 s the Animator is switched off and HandCopy
    /// resumes, and 1 s later the full renderer returns and the simple copy hides. A pose method
    /// called in between cancels these steps through StopAllCoroutines.
    /// </summary>
    IEnumerator DelayedAnimOff()
    {
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetTrigger("idle");
        yield return new WaitForSeconds(0.6f);
        GetComponent<Animator>().enabled = false;
        GetComponent<HandCopy>().enabled = true;
        yield return new WaitForSeconds(1f);
        handRenderer.enabled = true;
        handSimpleCopy.SetActive(false);
    }

    public void SetScrewdriver() {
        StopAllCoroutines();
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetTrigger("screwdriver");
        GetComponent<HandCopy>().enabled = false;
        handRenderer.enabled = false;
        handSimpleCopy.SetActive(true);
        HandCopySimple copy = handSimpleCopy.GetComponent<HandCopySimple>();
        for (int i = 0; i < copy.AvgClamp; i++)
            copy.AddFrame();
    }
    public void SetSeegerPlier()
    {
        StopAllCoroutines();
        GetComponent<Animator>().enabled = true;
        GetComponent<Animator>().SetTrigger("seegerPlier");
        GetComponent<HandCopy>().enabled = false;
        handRenderer.enabled = false;
        handSimpleCopy.SetActive(true);
        HandCopySimple copy = handSimpleCopy.GetComponent<HandCopySimple>();
        for (int i = 0; i < copy.AvgClamp; i++)
            copy.AddFrame();
    }

    /// <summary>
    /// Does nothing when the parent HackedHand holds nothing. The name tests run in order, so a
    /// name containing both base and topBack gets the base trigger. The screwdriver and seeger
    /// plier branches run their full pose methods, so the renderer swap and priming below happen a
    /// second time.
    /// </summary>
    public void GrabItem()
    {
        GameObject grabbedObj = GetGrabbedObject();
        if (!grabbedObj) return;
        StopAllCoroutines();
        GetComponent<Animator>().enabled = true;
        
        if (grabbedObj.name.Contains("base"))
        {
            GetComponent<Animator>().SetTrigger("base");
        } else if (grabbedObj.name.Contains("topBack"))
        {
            GetComponent<Animator>().SetTrigger("topBack");
        }
        else if (grabbedObj.name.Contains("wdriver") || grabbedObj.name.Contains("JustThe"))
        {
            SetScrewdriver();
        }
        else if (grabbedObj.name.Contains("seeger_plier"))
        {
            SetSeegerPlier();
        }
        else
        {
            GetComponent<Animator>().SetTrigger("pinch");
        }
        GetComponent<HandCopy>().enabled = false;
        handRenderer.enabled = false;
        handSimpleCopy.SetActive(true);
        HandCopySimple copy = handSimpleCopy.GetComponent<HandCopySimple>();
        for (int i = 0; i < copy.AvgClamp; i++)
            copy.AddFrame();
    }
    /// <summary>
    /// Sends every HandAnimHelper in the scene back to idle, not only this one.
    /// </summary>
    public void SetAllIdle()
    {
        foreach (var item in FindObjectsOfType<HandAnimHelper>())
        {
            item.SetAnimIdle();
        }
    }

    /// <summary>
    /// Needs a HackedHand on this object or on one of its parents.
    /// </summary>
    GameObject GetGrabbedObject() => GetComponentInParent<HackedHand>().currentAttachedObject;
}
