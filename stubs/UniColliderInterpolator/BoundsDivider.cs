// Stand-in for UniColliderInterpolator: divides a bounds box into a grid of equal cubes and gives their centres, z fastest, then y, then x.
using UnityEngine;

namespace UniColliderInterpolator
{
    public static class BoundsDivider
    {
        public static void Divide(Bounds bounds, float unitLength, out Vector3[] positions, out int xCount, out int yCount, out int zCount)
        {
            Vector3 size = bounds.size;
            xCount = Count(size.x, unitLength);
            yCount = Count(size.y, unitLength);
            zCount = Count(size.z, unitLength);
            // The grid is centred on the bounds and covers them whole.
            Vector3 first = bounds.center - new Vector3(xCount - 1, yCount - 1, zCount - 1) * (unitLength / 2);
            positions = new Vector3[xCount * yCount * zCount];
            int i = 0;
            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    for (int z = 0; z < zCount; z++)
                    {
                        positions[i++] = first + new Vector3(x, y, z) * unitLength;
                    }
                }
            }
        }

        static int Count(float size, float unitLength)
        {
            return Mathf.Max(1, Mathf.CeilToInt(size / unitLength - 0.0001f));
        }
    }
}
