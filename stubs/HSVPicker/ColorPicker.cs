// Stand-in for the HSV colour picker: holds the picked colour and raises onValueChanged when it changes (a run or test sets CurrentColor).
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ColorChangedEvent : UnityEvent<Color> { }

public class ColorPicker : MonoBehaviour
{
    Color color = Color.white;

    public ColorChangedEvent onValueChanged = new ColorChangedEvent();

    public Color CurrentColor
    {
        get { return color; }
        set
        {
            if (color == value)
            {
                return;
            }
            color = value;
            onValueChanged.Invoke(value);
        }
    }
}
