// Stand-in for VIVE Hand Tracking's gesture provider (ViveHandTracking): the tracked hands are plain state a run sets in GestureProvider.Current.engine.State (world-space poses).
using UnityEngine;

namespace ViveHandTracking
{
    public enum GestureType { Fist = 2, Like = 4, Five }

    public class GestureResult
    {
        public GestureType gesture;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class EngineState
    {
        public GestureResult LeftHand;
        public GestureResult RightHand;
    }

    public class HandTrackingEngine
    {
        public EngineState State = new EngineState();
    }

    public class GestureProvider : MonoBehaviour
    {
        public static GestureProvider Current { get; private set; }
        public static GestureResult LeftHand => Current ? Current.engine.State.LeftHand : null;
        public static GestureResult RightHand => Current ? Current.engine.State.RightHand : null;

        public HandTrackingEngine engine = new HandTrackingEngine();

        void Awake()
        {
            if (!Current)
                Current = this;
        }

        void OnDestroy()
        {
            if (Current == this)
                Current = null;
        }
    }
}
