using UnityEngine;

/// <summary>
/// Marks the parts of a CAD model that RuntimeCADLoader set up at run time.
/// </summary>
public class AutoStageItem : MonoBehaviour
{
}
