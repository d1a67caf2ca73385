/*
 * Switches a set of LED objects between a Normal and a Green material. SetLedGreen lights one LED
 * after turning all off, while SetLedGreenStayOn lights one without clearing the others. An index
 * of -1 means none, and an out-of-range index is logged instead of thrown. The two coroutines wait
 * until certain named scene objects are gone, then light a fixed LED.
 */
using GILES;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TorvonoLedManager : pb_MonoBehaviourSingleton<TorvonoLedManager>
{
    public GameObject[] leds;
    public Material Normal;
    public Material Green;

    /// <summary>
    /// This records indices lit through SetLedGreenStayOn; repeats are added again, and
    /// SetAllLedOff does not clear it.
    /// </summary>
    List<int> isOn = new List<int>();

    public void SetLedGreenStayOn(int index)
    {
        if (index == -1)
        {
            return;
        }
        try
        {
            leds[index].GetComponent<MeshRenderer>().material = Green;
            isOn.Add(index);
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log("Invalid index: " + index);
        }
    }
    public void SetLedGreen(int index)
    {
        SetAllLedOff();
        if (index == -1)
        {
            return;
        }
        try
        {
            leds[index].GetComponent<MeshRenderer>().material = Green;
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log("Invalid index: " + index);
        }
    }

    IEnumerator promocheat()
    {
        // Polls once per frame while either named object still exists.
        while (GameObject.Find("fake_csavarozas (2)") || GameObject.Find("fake_csavarozas (3)"))
        {
            yield return new WaitForEndOfFrame();
        }
        leds[5].GetComponent<MeshRenderer>().material = Green;
    }
    IEnumerator prepromocheat()
    {
        while (GameObject.Find("fake_csavarozas") || GameObject.Find("fake_csavarozas (1)"))
        {
            yield return new WaitForEndOfFrame();
        }
        leds[2].GetComponent<MeshRenderer>().material = Green;
    }



    /// <summary>
    /// Resets every LED to Normal, including ones lit with SetLedGreenStayOn.
    /// </summary>
    public void SetAllLedOff()
    {
        foreach (var item in leds)
        {
            item.GetComponent<MeshRenderer>().material = Normal;
        }
    }
}
