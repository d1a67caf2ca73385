/*
 * Test helpers. A button copies one transform's orientation onto another, and a coroutine waits
 * five seconds before setting a URL on the first VideoPlayer under
 * FileDragAndDrop.instance.paretnObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using TriLibCore;
using TriLibCore.Examples;
using UnityEngine.Networking;
using UnityEngine.Video;

public class TestScript : MonoBehaviour
{
    public Transform fromRot, toRot;
    [Button()]
    void tesztRotate()
    {
       toRot.forward = fromRot.forward;
       toRot.right = fromRot.right;
       toRot.up = fromRot.up;
    }

    IEnumerator worker(string url)
    {
        yield return new WaitForSeconds(5f);
        FileDragAndDrop.instance.paretnObject.transform.GetComponentInChildren<VideoPlayer>().url = url;
    }
}
