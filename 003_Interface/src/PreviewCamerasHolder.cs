/*
 * Keeps one static instance, which creates an empty root GameObject on Awake and stores both it
 * and its transform. Any later copy destroys its own GameObject instead.
 */
using UnityEngine;

public class PreviewCamerasHolder : MonoBehaviour
{
    public static PreviewCamerasHolder instance;

    public GameObject holder;
    public Transform holderTransform;
    private void Awake()
    {
        if(!instance)
            instance = this;
        else
        {
            // This removes the whole duplicate GameObject, not just this component, and the return
            // stops a second holder from being created.
            Destroy(gameObject);
            return;
        }

        // Creates the empty root GameObject for the kept instance.
        holder = new GameObject("PreviewCameraHolder");
        holderTransform = holder.transform;
    }
}
