/*
 * Fires UnityEvents when another collider enters this trigger, by matching that collider's name
 * against a list of named events. In order mode only the next entry in the list can fire, and once
 * the counter passes the end the out-of-range error is caught, so nothing more fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CollisionEvents : MonoBehaviour
{
    public bool inOrder;
    public List<NamedCollisionEvents> collisions;

    int _orderCounter;
    private void OnTriggerEnter(Collider other)
    {
        if (inOrder)
        {
            try
            {
                if (collisions[_orderCounter].colliderName == other.name)
                {
                    // The counter moves only on a match, so a wrong name leaves the sequence
                    // waiting at the same entry.
                    _orderCounter++;
                    collisions[_orderCounter - 1].onTriggerEnter.Invoke();
                }
            }
            catch (ArgumentOutOfRangeException) { }

        }
        else try
        {
            // Otherwise calls the first event with a matching name; no match is caught.
            collisions.First(x => x.colliderName == other.name).onTriggerEnter.Invoke();
        }
        catch (InvalidOperationException) { }

    }
}
