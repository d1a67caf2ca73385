// Stand-in for the NextMind SDK (NextMind, NextMind.Devices, NextMind.NeuroTags): the brain-computer interface is a plain holder.
using UnityEngine;

namespace NextMind
{
    public class NeuroManager : MonoBehaviour
    {
    }
}

namespace NextMind.Devices
{
    public class Device
    {
    }
}

namespace NextMind.NeuroTags
{
    public class NeuroTag : MonoBehaviour
    {
        public GameObject[] StimulationRenderers = new GameObject[0];
    }
}
