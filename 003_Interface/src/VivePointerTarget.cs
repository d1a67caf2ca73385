using UnityEngine;
using UnityEngine.Events;

//event trigger for the Vive pointer
public class VivePointerTarget : MonoBehaviour
{
    public UnityEvent onPointerClick;

    /// <summary>
    /// Lets the pointer click run whatever is bound in the inspector.
    /// </summary>
    public void OnPointerClick()
    {
        onPointerClick.Invoke();
    }
}
