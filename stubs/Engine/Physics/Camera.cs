// Stand-in for the Unity engine: Camera (perspective projection over Screen's size), Light, Animator and Gizmos as data holders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture;

        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }

        public int pixelWidth
        {
            get { return targetTexture ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture ? targetTexture.height : Screen.height; }
        }

        /// <summary>
        /// Render does nothing in this stub; Unity's Camera.Render draws the camera's view into its
        /// target texture or onto the screen.
        /// </summary>
        public void Render()
        {
        }

        private float TanHalf
        {
            get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        private float Aspect
        {
            get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
        }

        // Screen x and y in pixels, z the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Mathf.Abs(v.z) < 1e-6f) return new Vector3(0f, 0f, v.z);
            float x = v.x / (v.z * TanHalf * Aspect), y = v.y / (v.z * TanHalf);
            return new Vector3((x * 0.5f + 0.5f) * pixelWidth, (y * 0.5f + 0.5f) * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = (position.x / pixelWidth - 0.5f) * 2f, y = (position.y / pixelHeight - 0.5f) * 2f;
            var v = new Vector3(x * position.z * TanHalf * Aspect, y * position.z * TanHalf, position.z);
            return transform.position + transform.rotation * v;
        }

        // The ray starts on the near plane and points away from the camera through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();

        /// <summary>
        /// A trigger set here stays set for good, unlike Unity, where it resets once a transition
        /// consumes it or ResetTrigger is called.
        /// </summary>
        public void SetTrigger(string name)
        {
            flags[name] = true;
        }

        public bool GetBool(string name)
        {
            bool value;
            return flags.TryGetValue(name, out value) && value;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// This stub draws nothing, unlike Unity's Gizmos.DrawLine, which draws the line in the
        /// Scene view while gizmos are being drawn.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
