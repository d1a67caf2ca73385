/*
 * Fills a loader image's alpha while the selector object is inside this trigger and drains it
 * while the selector is outside. When the fill completes, it fires onSelected and shows the HUD.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR;

public class TrackerHandPicker : MonoBehaviour
{
    public GameObject selector, hudCanvas;
    public Image HandLoader;
    public UnityEvent onSelected;
    bool selecting;

    private void Start()
    {
        // The HUD stays hidden until the first completed fill.
        hudCanvas.SetActive(false);
    }

    private void Update()
    {
        if (selecting)
        {
            Color c = HandLoader.color;
            bool wasFull = c.a >= 1f;
            // At 0.01 per frame the fill takes 100 frames from empty, so its duration depends on
            // frame rate; the drain is just as slow.
            c.a += 0.01f;
            c.a = Mathf.Min(1,c.a);
            HandLoader.color = c;
            // Fires on the frame alpha reaches 1, not again while the selector stays inside.
            if (c.a >= 1f && !wasFull)
            {
                onSelected?.Invoke();
                hudCanvas.SetActive(true);
            }
        }
        else
        {
            Color c = HandLoader.color;
            c.a -= 0.01f;
            c.a = Mathf.Max(0, c.a);
            HandLoader.color = c;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject == selector)
            selecting = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == selector)
            selecting = true;
    }
}
