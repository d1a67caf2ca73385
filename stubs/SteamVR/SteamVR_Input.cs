// Stand-in for SteamVR Input (Valve.VR): actions are plain state; a run presses a button with SetState.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

    public class SteamVR_Action_Boolean
    {
        readonly Dictionary<SteamVR_Input_Sources, int> pressed = new Dictionary<SteamVR_Input_Sources, int>();

        public bool GetState(SteamVR_Input_Sources inputSource)
        {
            return inputSource == SteamVR_Input_Sources.Any ? pressed.Count > 0 : pressed.ContainsKey(inputSource);
        }

        public bool GetStateDown(SteamVR_Input_Sources inputSource)
        {
            bool down = false;
            foreach (var source in pressed.Keys.ToList())
            {
                if (inputSource != SteamVR_Input_Sources.Any && source != inputSource)
                    continue;
                if (pressed[source] == -1)
                    pressed[source] = Time.frameCount;
                down |= pressed[source] == Time.frameCount;
            }
            return down;
        }
    }

    public class SteamVR_Action_Vibration
    {
        public SteamVR_Input_Sources lastSource;
        public float lastDuration, lastFrequency, lastAmplitude;

        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
        {
            lastSource = inputSource;
            lastDuration = durationSeconds;
            lastFrequency = frequency;
            lastAmplitude = amplitude;
        }
    }

    public static class SteamVR_Input
    {
        static readonly Dictionary<string, object> actions = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Any name yields an action, created on first use and shared by later calls, and
        /// caseSensitive is ignored. The real lookup returns null for an action that is not
        /// defined.
        /// </summary>
        public static T GetAction<T>(string actionName, bool caseSensitive = false) where T : class, new()
        {
            string key = actionName.Substring(actionName.LastIndexOf('/') + 1);
            if (!actions.TryGetValue(key, out var action))
                actions[key] = action = new T();
            return action as T;
        }
    }

    public class SteamVR_Input_ActionSet_default
    {
        public SteamVR_Action_Boolean GrabGrip => SteamVR_Input.GetAction<SteamVR_Action_Boolean>("GrabGrip");
    }

    public static class SteamVR_Actions
    {
        public static readonly SteamVR_Input_ActionSet_default _default = new SteamVR_Input_ActionSet_default();
    }
}
