using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Toggle VR mode on/off
/// </summary>
public class ToggleVR : MonoBehaviour
{
    /// <summary>
    /// Toggle VR mode on if fps is > 24.0flat, off if not
    /// </summary>
    public bool AutoToggle;
    [ReadOnly]
    private float avgFPS;
            
    /// <summary>
    /// Rolling window of the last 90 per-frame rates. AutoToggle acts only once the window is full.
    /// </summary>
    private readonly List<float> avgFps = new List<float>();
    private GameObject player;

    public void Toggle()
    {
        XRSettings.enabled = !XRSettings.enabled;
        if (player)
        {
            // The Player rig is activated or deactivated to match the XR state. It is looked up by
            // name once and then cached.
            player.SetActive(XRSettings.enabled);
        }
        else
        {
            player = GameObject.Find("Player");
            player?.SetActive(XRSettings.enabled);
        }
    }

    [Button]
    public void DisableVR()
    {
        XRSettings.enabled = false;
    }
    [Button]
    public void EnableVR()
    {
        XRSettings.enabled = true;
    }

    // Update is called once per frame
    private void Update()
    {
        if (avgFps.Count < 90)
        {
            // Real frame time, so a paused game still counts; for example, 0.02 s gives 50.
            avgFps.Add(1 / Time.unscaledDeltaTime);
        }
        else
        {
            avgFps.Add(1 / Time.unscaledDeltaTime);
            avgFps.RemoveAt(0);

            if (AutoToggle)
            {
                // An average below 24 turns XR off and 24 or more turns it on. This is rechecked
                // every frame once the window is full.
                if (avgFps.Average() < 24)
                {
                    if (XRSettings.enabled)
                    {
                        XRSettings.enabled = false;
                    }
                }
                else
                {
                    if (!XRSettings.enabled)
                    {
                        XRSettings.enabled = true;
                    }
                }
            }
        }
        avgFPS = avgFps.Average();
    }
}
