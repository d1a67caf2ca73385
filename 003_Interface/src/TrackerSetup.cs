/*
 * Scans OpenVR device indices 0 to 11 once on start. Each generic tracker found, in index order,
 * goes to the next SteamVR_TrackedObject slot, whose GameObject is then activated.
 */
using System;
using System.Text;
using UnityEngine;
using Valve.VR;

public class TrackerSetup : MonoBehaviour
{
    public SteamVR_TrackedObject[] trackers;

    void Start()
    {
        byte foundTrackers = 0;
        var trackPropertyErrors = ETrackedPropertyError.TrackedProp_Success;
        var trackingSystemName = new StringBuilder(128);
        for (uint i = 0; i < 12; i++)
        {
            trackingSystemName.Clear();
            OpenVR.System.GetStringTrackedDeviceProperty(
                i, ETrackedDeviceProperty.Prop_RenderModelName_String, trackingSystemName, 128, ref trackPropertyErrors);
            if (OpenVR.System.GetTrackedDeviceClass(i) == ETrackedDeviceClass.GenericTracker)
            {
                // If more trackers are found than there are array slots, the out-of-range
                // exception is caught and foundTrackers stops advancing, so the extra trackers are
                // ignored.
                try
                {
                    trackers[foundTrackers].index = (SteamVR_TrackedObject.EIndex)i;
                    trackers[foundTrackers].gameObject.SetActive(true);
                    foundTrackers += 1;
                }
                catch (Exception)
                {
                    
                }
                
            }
        }
    }
}
