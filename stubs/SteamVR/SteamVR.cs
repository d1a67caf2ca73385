// Stand-in for the SteamVR plugin core (Valve.VR): start-up state, utilities and tracked objects that follow the OpenVR device table.
using System.Text;
using UnityEngine;

namespace Valve.VR
{
    public enum EVRSkeletalMotionRange { WithController }

    public class SteamVR
    {
        public enum InitializedStates { None, InitializeSuccess = 2 }

        public static InitializedStates initializedState = InitializedStates.None;

        static SteamVR _instance;

        public static SteamVR instance
        {
            get
            {
                // Nothing here starts SteamVR: instance stays null until something sets
                // initializedState to InitializeSuccess. The real property tries to initialise
                // SteamVR itself.
                if (initializedState != InitializedStates.InitializeSuccess)
                    return null;
                return _instance ?? (_instance = new SteamVR());
            }
        }

        public string hmd_ModelNumber
        {
            get
            {
                var sb = new StringBuilder(128);
                var error = ETrackedPropertyError.TrackedProp_Success;
                OpenVR.System.GetStringTrackedDeviceProperty(OpenVR.k_unTrackedDeviceIndex_Hmd, ETrackedDeviceProperty.Prop_ModelNumber_String, sb, 128, ref error);
                return error == ETrackedPropertyError.TrackedProp_Success ? sb.ToString() : "";
            }
        }
    }

    public static class SteamVR_Utils
    {
        public static float GetLossyScale(Transform t)
        {
            return t.lossyScale.x;
        }
    }

    public class SteamVR_TrackedObject : MonoBehaviour
    {
        public enum EIndex { None = -1 }

        public EIndex index = EIndex.None;

        void Update()
        {
            var d = index == EIndex.None ? null : OpenVR.System.Device((uint)index);
            if (d == null)
                return;
            transform.localPosition = d.position;
            transform.localRotation = d.rotation;
        }
    }
}
