using UnityEngine;

/// <summary>
/// Switches between the main canvas and the other full-screen canvases, such as the model
/// editor's.
/// </summary>
public class CanvasManager : MonoBehaviour
{
    public static CanvasManager instance;

    public GameObject mainCanvas;
    public GameObject[] otherCanvases;

    private void Awake()
    {
        if (!instance)
            instance = this;
        else
            Destroy(this);
    }

    public void SwitchToMain()
    {
        foreach (GameObject canvas in otherCanvases)
        {
            canvas.SetActive(false);
        }
        mainCanvas.SetActive(true);
    }
}
