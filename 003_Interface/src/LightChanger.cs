/*
 * Drives the required Light through two coroutine effects: a colour fade toward green, red or any
 * colour over about twenty frames, and an intensity pulse that rises from 1 to about 3 and falls
 * back toward 0 before raising OnStart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Light))]

public class LightChanger : MonoBehaviour
{
    private Light light;
    void Start()
    {
        light= GetComponent<Light>();
    }

    public void ChangeToGreen()
    {
        LerpColor(Color.green);
    }
    public void ChangeToRed()
    {
        LerpColor(Color.red);
    }

    /// <summary>
    /// from and to are shared, so a new LerpColor call retargets any fade that is still running,
    /// because DoWork reads them on every frame.
    /// </summary>
    private Color from;
    private Color to;
    public void LerpColor(Color color)
    {
        from = light.color;
        to = color;
        StartCoroutine(DoWork());
    }

    IEnumerator DoWork()
    {
        for (float i = 0; i <= 1; i += 0.05f)
        {
            light.color = Color.Lerp(from, to, i);
            yield return new WaitForEndOfFrame();
        }
        // The summed steps can pass 1 before the last one, so the target is set at the end.
        light.color = to;
    }

    public UnityEvent OnStart;
    public void StartClicked()
    {
        StartCoroutine(Started());
    }

    IEnumerator Started()
    {
        // With a step of 0.2, the rise takes about eleven frames and the fall about fifteen. The
        // light keeps the last value set in the fall, which is near zero but not exactly zero.
        for (float i = 1; i <= 3; i += 0.2f)
        {
            light.intensity = i;
            yield return new WaitForEndOfFrame();
        }
        for (float i = 3; i > 0; i -= 0.2f)
        {
            light.intensity = i;
            yield return new WaitForEndOfFrame();
        }

        OnStart.Invoke();
    }
}
