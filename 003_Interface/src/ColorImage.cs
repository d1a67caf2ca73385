/*
 * Keeps this object's Image color matched to a ColorPicker by listening to its value changes from
 * Awake until OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ColorImage : MonoBehaviour
{
    public ColorPicker picker;

    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();
        // The picker must be assigned before Awake runs.
        picker.onValueChanged.AddListener(ColorChanged);
    }

    void OnDestroy()
    {
        picker.onValueChanged.RemoveListener(ColorChanged);
    }

    // the color given via the picker
    void ColorChanged(Color newColor)
    {
        image.color = newColor;
    }
}
