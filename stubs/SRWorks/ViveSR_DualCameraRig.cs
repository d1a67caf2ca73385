// Stand-in for VIVE SRWorks' dual camera rig (Vive.Plugin.SR): the left camera is a scene object a run sets.
using UnityEngine;

namespace Vive.Plugin.SR
{
    public class ViveSR_DualCameraRig : MonoBehaviour
    {
        public static ViveSR_DualCameraRig Instance { get; private set; }

        public Camera DualCameraLeft;

        void Awake()
        {
            Instance = this;
        }
    }
}
