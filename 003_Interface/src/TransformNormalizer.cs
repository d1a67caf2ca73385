/*
 * Exposes this transform's Euler angles passed through Macro.ClampAngle. It also draws editor
 * gizmo lines at the minimum and maximum of three angle ranges set with sliders.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

public class TransformNormalizer : MonoBehaviour
{
    [MinMaxSlider(-20,20)]
    public Vector2 limitX;
    [MinMaxSlider(-20,20)]
    public Vector2 limitY;
    [MinMaxSlider(-20,20)]
    public Vector2 limitZ;

    /// <summary>
    /// Length of each gizmo line in world units, since the transform's axis vectors are unit
    /// length.
    /// </summary>
    public float gizmoSize = 0.1f;
    public Vector3 normalEulerAngles
    {
        get => Macro.ClampAngle(transform.eulerAngles);
    }

    public Vector3 normalLocalEulerAngles
    {
        get => Macro.ClampAngle(transform.localEulerAngles);
    }

    /// <summary>
    /// The getter returns the clamped local angles, but the setter writes the raw value straight to
    /// transform.localEulerAngles without Macro.ClampAngle.
    /// </summary>
    public Vector3 localEulerAngles
    {
        get => normalLocalEulerAngles;
        set => transform.localEulerAngles = value;
    }

    /// <summary>
    /// Briefly rotates the real transform to each limit, draws a line along one axis, then rotates
    /// back. The saved rotation is restored at the end, so a gizmo pass leaves the object
    /// unchanged.
    /// </summary>
    void OnDrawGizmos()
    {
        var startRotation = transform.rotation;
        Gizmos.color = Color.green;
        // Rotate uses local space by default. limitX swings forward about local up (green), limitY
        // swings right about local forward (blue), and limitZ swings up about local right (red).
        // With limitX = (-10, 30), the green lines sit 10 degrees to one side and 30 to the other.
        transform.Rotate(Vector3.up,limitX.x);
        Gizmos.DrawLine(transform.position, transform.position+transform.forward * gizmoSize);
        transform.Rotate(Vector3.up,-limitX.x);
        transform.Rotate(Vector3.up,limitX.y);
        Gizmos.DrawLine(transform.position, transform.position+transform.forward * gizmoSize);
        transform.Rotate(Vector3.up,-limitX.y);
        Gizmos.color = Color.blue;
        transform.Rotate(Vector3.forward,limitY.x);
        Gizmos.DrawLine(transform.position, transform.position+transform.right * gizmoSize);
        transform.Rotate(Vector3.forward,-limitY.x);
        transform.Rotate(Vector3.forward,limitY.y);
        Gizmos.DrawLine(transform.position, transform.position+transform.right * gizmoSize);
        transform.Rotate(Vector3.forward,-limitY.y);
        Gizmos.color = Color.red;
        transform.Rotate(Vector3.right,limitZ.x);
        Gizmos.DrawLine(transform.position, transform.position+transform.up * gizmoSize);
        transform.Rotate(Vector3.right,-limitZ.x);
        transform.Rotate(Vector3.right,limitZ.y);
        Gizmos.DrawLine(transform.position, transform.position+transform.up * gizmoSize);
        transform.Rotate(Vector3.right,-limitZ.y);
        // Restoring the stored quaternion removes any floating-point drift left by the paired
        // rotations.
        transform.rotation = startRotation;
    }
}
