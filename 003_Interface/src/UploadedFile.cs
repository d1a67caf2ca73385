using UnityEngine;

/// <summary>
/// Holds the raw bytes and name that UploadLevelObjects sends. The name may include a path.
/// </summary>
public class UploadedFile : MonoBehaviour
{
    /// <summary>
    /// The original filedata as a byte array
    /// </summary>
    public byte[] modelData;
    /// <summary>
    /// The original file name
    /// </summary>
    public string fileName;
}
