// Stand-in for the GILES level editor: the editor camera's focus on a point.
using UnityEngine;

namespace GILES
{
    public class pb_SceneCamera : MonoBehaviour
    {
        public static void Focus(Vector3 target, float distance)
        {
            Camera cam = Camera.main;
            if (cam == null)
                return;
            cam.transform.position = target - cam.transform.forward * distance;
        }
    }
}
