/*
 * Empty component with no members, so adding it has no runtime effect.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class HandHeightFixer : MonoBehaviour
{

}
