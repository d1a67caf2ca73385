/*
 * Singleton that drives a panorama mesh: it rotates the object about the vertical axis, puts a
 * texture on both the mesh material and a preview RawImage, and keeps the rotation and a texture
 * name for saving. ISerializable stores only those two values. LoadPM copies them from a restored
 * instance and reapplies the rotation. When a name is set, it then waits until loading finishes
 * and looks up the texture by child name under the drag-and-drop file list.
 */
using System.Collections;
using System.Runtime.Serialization;
using GILES;
using UnityEngine;
using UnityEngine.UI;

public class PanoramaManager : pb_MonoBehaviourSingleton<PanoramaManager>, ISerializable
{
    public float SavedRotation;
    private string textureName;

    public RawImage PreviewImage;

    private void Start()
    {
    }

    public void SetRotation(float value)
    {
        // The rotation is absolute and resets any X and Z tilt; SavedRotation keeps the value for
        // serialization.
        transform.eulerAngles = Vector3.up * value;
        SavedRotation = value;
    }

    public void SetTextureName(string value)
    {
        textureName = value;
    }

    public void SetTexture(Texture value)
    {
        GetComponent<MeshRenderer>().material.mainTexture = value;
        PreviewImage.texture = value;
    }

    public void ClearImage()
    {
        GetComponent<MeshRenderer>().material.mainTexture = null;
        PreviewImage.texture = null;
    }

    internal void LoadPM(PanoramaManager pm)
    {
        SavedRotation = pm.SavedRotation;
        textureName = pm.textureName;

        SetRotation(SavedRotation);
        // With no texture name, only the rotation is restored.
        if (string.IsNullOrEmpty(textureName))
            return;
        StartCoroutine(LoadPic());
    }

    IEnumerator LoadPic()
    {
        // Waits at least one frame and then until LoadingManager clears isLoading, so the lookup
        // runs after loading is done.
        yield return new WaitForEndOfFrame();
        while (LoadingManager.instance.isLoading)
        {
            yield return new WaitForEndOfFrame();
        }

        try
        {
            // The texture comes from the child whose name equals textureName; any failure in this
            // chain leaves the current texture as it was.
            Texture panoImage = FindObjectOfType<FileDragAndDrop>().paretnObject.transform.Find(textureName)
                                                                   .GetComponent<RawImage>().mainTexture;

            GetComponent<MeshRenderer>().material.mainTexture = panoImage;
            PreviewImage.texture = panoImage;
        }
        catch (System.Exception e)
        {
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("SavedRotation", this.SavedRotation);
        info.AddValue("textureName", this.textureName);
    }

    /// <summary>
    /// Deserialization constructor paired with GetObjectData; the key names in both must match.
    /// </summary>
    public PanoramaManager(SerializationInfo info, StreamingContext context)
    {
        this.SavedRotation = info.GetSingle("SavedRotation");
        this.textureName   = info.GetString("textureName");
    }
}
