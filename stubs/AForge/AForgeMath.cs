// Stand-in for AForge.Math: the vector and rotation matrix that the CAD loaders hand out.
namespace AForge.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Matrix3x3
    {
        public float V02, V10, V11, V12, V22;

        // The matrix is taken as Ry(yaw) * Rx(pitch) * Rz(roll); angles are in radians.
        public void ExtractYawPitchRoll(out float yaw, out float pitch, out float roll)
        {
            pitch = (float)System.Math.Asin(System.Math.Clamp(-V12, -1f, 1f));
            yaw = (float)System.Math.Atan2(V02, V22);
            roll = (float)System.Math.Atan2(V10, V11);
        }
    }
}
