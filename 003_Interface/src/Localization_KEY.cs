using UnityEngine;

/// <summary>
/// Localization Key object to store the ID which can be referenced in the LocalizationManager Dictionary
/// </summary>
[AddComponentMenu("Sample Author/Localization Key")]
public class Localization_KEY : MonoBehaviour
{
    /// <summary>
    /// Public so each element's key can be set in the Inspector.
    /// </summary>
    public string KeyID;
}
