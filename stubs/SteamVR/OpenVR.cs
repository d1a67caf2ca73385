// Stand-in for OpenVR (Valve.VR): the tracked-device table is plain state that a run or a test fills in OpenVR.System.devices.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Valve.VR
{
    public enum ETrackedDeviceClass { Invalid, HMD, GenericTracker = 3 }

    public enum ETrackedDeviceProperty { Prop_ModelNumber_String = 1001, Prop_RenderModelName_String = 1003 }

    public enum ETrackedPropertyError { TrackedProp_Success, TrackedProp_BufferTooSmall = 3, TrackedProp_UnknownProperty, TrackedProp_InvalidDevice }

    public enum EDeviceActivityLevel
    {
        k_EDeviceActivityLevel_Unknown = -1,
        k_EDeviceActivityLevel_UserInteraction = 1,
        k_EDeviceActivityLevel_Standby = 3
    }

    // Stand-in's own: one entry of the device table (class, string properties, activity, pose).
    public class TrackedDevice
    {
        public ETrackedDeviceClass deviceClass;
        public EDeviceActivityLevel activityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_UserInteraction;
        public Dictionary<ETrackedDeviceProperty, string> strings = new Dictionary<ETrackedDeviceProperty, string>();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class CVRSystem
    {
        public readonly TrackedDevice[] devices = new TrackedDevice[OpenVR.k_unMaxTrackedDeviceCount];

        internal TrackedDevice Device(uint index)
        {
            return index < devices.Length ? devices[index] : null;
        }

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
        {
            var d = Device(unDeviceIndex);
            return d == null ? ETrackedDeviceClass.Invalid : d.deviceClass;
        }

        public EDeviceActivityLevel GetTrackedDeviceActivityLevel(uint unDeviceId)
        {
            var d = Device(unDeviceId);
            return d == null ? EDeviceActivityLevel.k_EDeviceActivityLevel_Unknown : d.activityLevel;
        }

        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            var d = Device(unDeviceIndex);
            string value = null;
            if (d == null)
            {
                pError = ETrackedPropertyError.TrackedProp_InvalidDevice;
                return 0;
            }
            if (!d.strings.TryGetValue(prop, out value))
            {
                pError = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0;
            }
            if (value.Length + 1 > unBufferSize)
            {
                pError = ETrackedPropertyError.TrackedProp_BufferTooSmall;
                return (uint)value.Length + 1;
            }
            pchValue?.Clear().Append(value);
            pError = ETrackedPropertyError.TrackedProp_Success;
            return (uint)value.Length + 1;
        }
    }

    public class OpenVR
    {
        public const uint k_unMaxTrackedDeviceCount = 64;
        public const uint k_unTrackedDeviceIndex_Hmd = 0;

        /// <summary>
        /// OpenVR.System is always present here, even while SteamVR.initializedState is None. The
        /// real OpenVR.System is null until OpenVR is initialised.
        /// </summary>
        public static CVRSystem System { get; } = new CVRSystem();
    }
}
