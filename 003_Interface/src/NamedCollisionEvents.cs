using System;
using UnityEngine.Events;

/// <summary>
/// One entry of CollisionEvents: the event to call when the collider of this name enters.
/// </summary>
[Serializable]
public class NamedCollisionEvents
{
    public string colliderName;
    public UnityEvent onTriggerEnter;
}
