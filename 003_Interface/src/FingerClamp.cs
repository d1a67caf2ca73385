using UnityEngine;

public class FingerClamp : MonoBehaviour
{
    public Vector3 MinLimit;	//The minimum allowable angle for each axis
    public Vector3 MaxLimit;	//The maximum allowable angle for each axis

    //Set the transforms local Euler angles after everything has been updated
    void LateUpdate()
    {
        // Unity reads these angles back in the 0 to 360 degree range, not as negative values.
        Vector3 euler = this.transform.localEulerAngles;
        this.transform.localEulerAngles = new Vector3(Macro.MinMaxClamp(euler.x, MinLimit.x, MaxLimit.x), Macro.MinMaxClamp(euler.y, MinLimit.y, MaxLimit.y), Macro.MinMaxClamp(euler.z, MinLimit.z, MaxLimit.z));
    }

}
