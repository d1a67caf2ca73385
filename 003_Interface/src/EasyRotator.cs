/*
 * Rotates the object by axisSpeed degrees every frame, unscaled by frame time, and fires
 * delayedEvent 1.5 seconds after start.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;


public class EasyRotator : MonoBehaviour {
	public UnityEvent delayedEvent = new UnityEvent();
	public Vector3 axisSpeed = Vector3.zero;
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(1.5f);
		delayedEvent.Invoke();
		
	}

	protected void Update()
	{
		transform.Rotate(axisSpeed);
	}

}
