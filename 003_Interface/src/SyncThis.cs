/*
 * Empty MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;
using NaughtyAttributes;
using NextMind.Devices;
using NextMind.NeuroTags;

public class SyncThis : MonoBehaviour
{
}
