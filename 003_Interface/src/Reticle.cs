/*
 * Moves this sprite to the pointer's end point on each pointer update and shows closedSprite on a
 * mask hit, openSprite otherwise.
 */
using UnityEngine;
using UnityEngine.Events;

public class Reticle : MonoBehaviour
{
    public Pointer pointer;
    public SpriteRenderer circleRenderer;
    public Sprite openSprite;
    public Sprite closedSprite;

    // Update is called once per frame
    void Update()
    {
        // Removing before adding keeps exactly one subscription, even though this runs every
        // frame.
        pointer.OnPointerUpdate -= UpdateSprite;
        pointer.OnPointerUpdate += UpdateSprite;
    }

    void UpdateSprite(Vector3 position, bool hit)
    {
        transform.position = position;
        if (hit)
            circleRenderer.sprite = closedSprite;
        else
            circleRenderer.sprite = openSprite;
    }

    private void OnDestroy() {
        pointer.OnPointerUpdate -= UpdateSprite;
    }
}
