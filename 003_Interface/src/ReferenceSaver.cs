using UnityEngine;

/// <summary>
/// Holds assets that code looks up at run time, on the "ReferenceHelpUI" object: ReferenceV2 is the
/// material of the help panels' backgrounds.
/// </summary>
public class ReferenceSaver : MonoBehaviour
{
    public Material ReferenceV2;
}
