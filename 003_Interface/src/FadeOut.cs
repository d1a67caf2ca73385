/*
 * Fades a mesh's material colour on request. Coroutines step the alpha of its _Color in 100
 * increments: toward opaque black, back to transparent black, or from opaque white to transparent.
 * When a fade finishes, allBlack or stillWhite records the end state. Only the first instance to
 * wake becomes the static instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class FadeOut : MonoBehaviour
{
    public static FadeOut instance;
    public bool allBlack = false;
    // Start is called before the first frame update
    void Awake()
    {
        if (!instance)
            instance = this;

        //Fade to black if first time the foyer is loaded
        if (!SavedUser.instance.isTutorial)
            GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(0, 0, 0, 0));
    }

    [Button]
    public void FadeOutNow()
    {
        StartCoroutine(Fading());
    }
    public void FadeInNow()
    {
        StartCoroutine(Fading(true));
    }
    [Button]
    public void WhiteAwayNow()
    {
        StartCoroutine(WhiteAway());
    }

    public bool stillWhite = true;
    IEnumerator Fading(bool IN = false)
    {
        Material mat = GetComponent<MeshRenderer>().material;
        // Each step waits at least 5 ms and one frame, so a fade spans at least 100 frames. Alpha
        // runs from 0 to 0.99 when fading out, and from 1 to 0.01 when fading in.
        for (float i = 0; i < 100; i++)
        {
            yield return new WaitForSeconds(.005f);
            mat.SetColor("_Color", new Color(0, 0, 0, IN ? 1 - (i / 100) : i / 100));
        }
        allBlack = !IN;
    }
    IEnumerator WhiteAway()
    {
        Material mat = GetComponent<MeshRenderer>().material;
        for (float i = 0; i < 100; i++)
        {
            yield return new WaitForSeconds(.005f);
            mat.SetColor("_Color", new Color(1, 1, 1, 1 - (i / 100)));
        }
        stillWhite = false;
    }
}
