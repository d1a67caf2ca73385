/*
 * Flips the screen between fullscreen and windowed on each Toggle call.
 */
using UnityEngine;

public class ToggleFullscreen : MonoBehaviour
{
    public void Toggle()
    {
        Screen.fullScreen = !Screen.fullScreen;
    }
}
