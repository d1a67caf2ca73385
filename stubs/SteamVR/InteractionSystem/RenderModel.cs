// Stand-in for the SteamVR Interaction System render model (Valve.VR.InteractionSystem.RenderModel): visibility, skeleton range and bone positions are plain state.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class RenderModel : MonoBehaviour
    {
        public bool controllerVisible = true;
        public bool handVisible = true;
        public Transform[] bones = new Transform[0];

        public EVRSkeletalMotionRange GetSkeletonRangeOfMotion { get; private set; }

        /// <summary>
        /// blendOverSeconds is ignored, and the range switches at once. The real render model hands
        /// it to its skeleton so the change is blended.
        /// </summary>
        public void SetSkeletonRangeOfMotion(EVRSkeletalMotionRange newRangeOfMotion, float blendOverSeconds = 0.1f)
        {
            GetSkeletonRangeOfMotion = newRangeOfMotion;
        }

        public bool IsControllerVisibile()
        {
            return controllerVisible && gameObject.activeInHierarchy;
        }

        public bool IsHandVisibile()
        {
            return handVisible && gameObject.activeInHierarchy;
        }

        public Vector3 GetControllerPosition(string componentName = null)
        {
            var part = string.IsNullOrEmpty(componentName) ? null : transform.Find(componentName);
            return (part ? part : transform).position;
        }

        public Vector3 GetBonePosition(int boneIndex)
        {
            return boneIndex < bones.Length && bones[boneIndex] ? bones[boneIndex].position : transform.position;
        }
    }
}
