/*
 * Waits for the user to put one scene object, found through this action's first input connection,
 * at a target pose, then locks it there and fires the first output. Once a non-object input
 * triggers it, Update checks each frame whether the object's position in pb_Scene's local space
 * lies within tolerance of targetPosition. While the object is held in Training mode, a ghost copy
 * drawn with highlightMaterial is shown at the target. Returning the object near its start snaps
 * it back to its original pose. On success the object's grab and physics components are stripped
 * and it flies into place before the output fires. The field handlers, lookup and serialization
 * match MoveAction, with tolerance as an extra edited and saved value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using GILES;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

public class PositionAction : ActionObject, ISerializable
{
	public InputField[] posInputs = new InputField[3];
	public InputField[] rotInputs = new InputField[3];
	public InputField toleranceField;
	public Vector3 originalPosition;
	public Vector3 targetPosition;
	public Vector3 originalRotation;
	public Vector3 targetRotation;
	public Material highlightMaterial;

	/// <summary>
	/// Half-width per axis of the accepted box around targetPosition, in pb_Scene local units; it
	/// is edited through toleranceField and saved.
	/// </summary>
	internal float tolerance = 0.05f;
	private Transform iris;
	/// <summary>
	/// activated is set by Triggered and gates Update's checks; while forceno is true those checks
	/// are skipped.
	/// </summary>
	internal bool activated = false, forceno = false;
	/// <summary>
	/// Seconds left before Update resumes its checks.
	/// </summary>
	private float chill;
	/// <summary>
	/// Becomes true once the object has moved more than 0.08 from its start; see the hysteresis in
	/// Update.
	/// </summary>
	private bool canReturnNow;
	private bool triggerOnce = true;

	protected GameObject cachedGO;

	private GameObject highlightObject;
	/// <summary>
	/// The running ShowHighLight coroutine, kept so RemoveHighlight can stop it before it spawns a
	/// ghost.
	/// </summary>
	private IEnumerator highlightRoutine;

	public override void Triggered(string id)
	{
		// Every trigger re-arms triggerOnce, including a trigger on the object input.
		triggerOnce = true;
		base.Triggered(id);
		// Only ids other than the object input start the checks. Grabbing is turned back on here
		// because GetInputGO turns it off on the cached object.
		if (id != GetInput())
		{
			activated = true;
			if (cachedGO)
				if (cachedGO.GetComponent<ThrowableCanDisable>())
					cachedGO.GetComponent<ThrowableCanDisable>().enabled = true;
		}
	}

	private IEnumerator ShowHighLight()
	{
		if (highlightObject) Destroy(highlightObject);
		// A ghost is shown only in Training mode. Any old ghost is destroyed first.
		if (MiscLogicManager.instance.mode!=MiscLogicManager.CurrentMode.Training) yield break;
		yield return new WaitForEndOfFrame();
		// Clones the live object, so the ghost carries its current meshes and child objects.
		highlightObject = Instantiate(cachedGO, targetPosition, Quaternion.Euler(targetRotation),
			pb_Scene.instance.transform);
		highlightObject.transform.localPosition = targetPosition;
		highlightObject.transform.localEulerAngles = targetRotation;
		// Strips grab, physics and collision so the ghost cannot be picked up or block the real
		// object. Destroy takes effect only at the end of the frame, and the ghost is placed again
		// after the next wait.
		Destroy(highlightObject.GetComponent<ThrowableCanDisable>());
		Destroy(highlightObject.GetComponent<Interactable>());
		Destroy(highlightObject.GetComponent<Rigidbody>());
		Destroy(highlightObject.GetComponent<Collider>());
		yield return new WaitForEndOfFrame();
		highlightObject.transform.SetPositionAndRotation(targetPosition, Quaternion.Euler(targetRotation));
		highlightObject.transform.localPosition = targetPosition;
		highlightObject.transform.localEulerAngles = targetRotation;

		MatChange(highlightObject);
	}


	private void RemoveHighlight()
	{
		// Stopping the routine first keeps a coroutine still waiting on a frame from creating a
		// ghost after this call.
		if (highlightRoutine != null) StopCoroutine(highlightRoutine);
		if (highlightObject) Destroy(highlightObject);
	}


	private void MatChange(GameObject go)
	{
		foreach (var ren in go.GetComponentsInChildren<MeshRenderer>())
		{
			List<Material> mats = new List<Material>();
			// Each renderer gets as many copies of highlightMaterial as it had material slots, so
			// every submesh is drawn with it.
			for (var i = 0; i < ren.materials.Length; i++)
			{
				mats.Add(highlightMaterial);
			}

			ren.materials = mats.ToArray();
		}
	}

	public override void InputAdded(string id)
	{
		// Each new input connection redoes the lookup. This also resets the original pose and
		// disables grabbing on the previously cached object.
		cachedGO = GetInputGO();
	}


	public void StartPosition()
	{
		// Unlike MoveAction, these pose setters never look the object up; they do nothing until
		// Start, InputAdded or Update has cached it.
		if (cachedGO)
		{
			cachedGO.transform.localPosition = originalPosition;
			cachedGO.transform.localEulerAngles = originalRotation;
		}
	}

	public void FinalPosition()
	{
		if (cachedGO)
		{
			cachedGO.transform.localPosition = targetPosition;
			cachedGO.transform.localEulerAngles = targetRotation;
		}
	}


	public override void Start()
	{
		base.Start();

		if (!cachedGO) cachedGO = GetInputGO();
	}

	public void FillCurrentTransform()
	{
		if (!cachedGO) cachedGO = GetInputGO();
		if (!cachedGO) return;
		
		posInputs[0].text = cachedGO.transform.localPosition[0].ToString("F5");
		posInputs[1].text = cachedGO.transform.localPosition[1].ToString("F5");
		posInputs[2].text = cachedGO.transform.localPosition[2].ToString("F5");
		
		rotInputs[0].text = cachedGO.transform.localEulerAngles[0].ToString("F2");
		rotInputs[1].text = cachedGO.transform.localEulerAngles[1].ToString("F2");
		rotInputs[2].text = cachedGO.transform.localEulerAngles[2].ToString("F2");
		
		// As in MoveAction, the target becomes the current pose and the fields show it rounded.
		onPosChanged("");
		onRotChanged("");
	}

	public void onPosChanged(string value)
	{
		try
		{
			var currentCulture = CultureInfo.CurrentCulture;
			var nfi = currentCulture.NumberFormat;

			posInputs[0].text = posInputs[0].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			posInputs[0].text = posInputs[0].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			var parsed = Convert.ToSingle(posInputs[0].text, currentCulture);
			posInputs[0].text = parsed.ToString("F1");
			targetPosition.x = parsed;
			
			posInputs[1].text = posInputs[1].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			posInputs[1].text = posInputs[1].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			parsed = Convert.ToSingle(posInputs[1].text, currentCulture);
			posInputs[1].text = parsed.ToString("F1");
			targetPosition.y = parsed;
			
			posInputs[2].text = posInputs[2].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			posInputs[2].text = posInputs[2].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			parsed = Convert.ToSingle(posInputs[2].text, currentCulture);
			posInputs[2].text = parsed.ToString("F1");
			targetPosition.z = parsed;
		}
		catch (Exception e)
		{
			Debug.LogWarning("not parsable number(?) in Position inputfields!");
			posInputs[0].text = targetPosition[0].ToString("F1");
			posInputs[1].text = targetPosition[1].ToString("F1");
			posInputs[2].text = targetPosition[2].ToString("F1");
		}
	}

	public void onRotChanged(string value)
	{
		try
		{
			var currentCulture = CultureInfo.CurrentCulture;
			var nfi = currentCulture.NumberFormat;

			rotInputs[0].text = rotInputs[0].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			rotInputs[0].text = rotInputs[0].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			var parsed = Convert.ToSingle(rotInputs[0].text, currentCulture);
			rotInputs[0].text = parsed.ToString("F0");
			targetRotation.x = parsed;

			rotInputs[1].text = rotInputs[1].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			rotInputs[1].text = rotInputs[1].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			parsed = Convert.ToSingle(rotInputs[1].text, currentCulture);
			rotInputs[1].text = parsed.ToString("F0");
			targetRotation.y = parsed;

			rotInputs[2].text = rotInputs[2].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			rotInputs[2].text = rotInputs[2].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			parsed = Convert.ToSingle(rotInputs[2].text, currentCulture);
			rotInputs[2].text = parsed.ToString("F0");
			targetRotation.z = parsed;
		}
		catch (Exception e)
		{
			Debug.LogWarning("not parsable number(?) in Position inputfields!");
			rotInputs[0].text = targetRotation[0].ToString("F0");
			rotInputs[1].text = targetRotation[1].ToString("F0");
			rotInputs[2].text = targetRotation[2].ToString("F0");
		}
	}

	public void RefreshTargetDisplay()
	{
		posInputs[0].text = targetPosition[0].ToString("F1");
		posInputs[1].text = targetPosition[1].ToString("F1");
		posInputs[2].text = targetPosition[2].ToString("F1");

		rotInputs[0].text = targetRotation[0].ToString("F0");
		rotInputs[1].text = targetRotation[1].ToString("F0");
		rotInputs[2].text = targetRotation[2].ToString("F0");

		toleranceField.text = tolerance.ToString("F2");
	}

	public void onToleranceChanged(string value)
	{
		try
		{
			var currentCulture = CultureInfo.CurrentCulture;
			var nfi = currentCulture.NumberFormat;

			toleranceField.text = toleranceField.text.Replace(',', nfi.NumberDecimalSeparator[0]);
			toleranceField.text = toleranceField.text.Replace('.', nfi.NumberDecimalSeparator[0]);
			var parsed = Convert.ToSingle(toleranceField.text, currentCulture);
			// Any parsed value is accepted. A tolerance of 0 requires an exact match on all three
			// axes.
			toleranceField.text = parsed.ToString("F2");

			tolerance = parsed;
		}
		catch (Exception e)
		{
			Debug.LogWarning("not parsable number(?) in Tolerance inputfields!");
			toleranceField.text = tolerance.ToString("F2");
		}
	}

	protected bool InGoodPos(Transform t)
	{
		// The world position is taken into pb_Scene's local space, where targetPosition is
		// compared. Each axis is tested separately, so the accepted region is a box. With target
		// (1,0,0) and tolerance 0.05, (1.04,0.03,-0.05) passes and (1.06,0,0) fails.
		var localPos = pb_Scene.instance.transform.InverseTransformPoint(t.position);
		if (Math.Abs(localPos.x - targetPosition.x) > tolerance) return false;
		if (Math.Abs(localPos.y - targetPosition.y) > tolerance) return false;
		if (Math.Abs(localPos.z - targetPosition.z) > tolerance) return false;

		return true;
	}

	protected bool InGoodRot(Transform t)
	{
		return true;
	}

	protected void Update()
	{
		base.Update();
		// Until an object is found, the lookup is retried every frame; once the object is cached
		// it is not redone here.
		if (!cachedGO) cachedGO = GetInputGO();
		if (!cachedGO) return;
		
		if (!activated)
			return;

		if (forceno)
			return;

		var t = cachedGO.transform;

		if (chill > 0)
		{
			// While chill is positive, frame time is subtracted and nothing else is checked.
			chill -= Time.deltaTime;
			return;
		}

		// Hysteresis: the object must first move more than 0.08 from its start. Only then does
		// coming back within 0.06 count as putting it back, so an object resting near its start is
		// not reset every frame. Like InGoodPos, this runs in pb_Scene's local space.
		var scenePos = pb_Scene.instance.transform.InverseTransformPoint(t.position);
		if (!canReturnNow)
			if (Vector3.Distance(scenePos, originalPosition) > 0.08f)
				canReturnNow = true;
		
		if (canReturnNow)
			if (Vector3.Distance(scenePos, originalPosition) < 0.06f)
			{
				// Returning the object to its start drops the ghost, pulls the object out of every
				// HackedHand and snaps it to the original pose. The check then has to be armed
				// again by moving the object beyond 0.08.
				canReturnNow = false;
				RemoveHighlight();

				if (t.GetComponent<ThrowableCanDisable>())
					foreach (var hand in FindObjectsOfType<HackedHand>())
						hand.DetachObject(t.gameObject);
				StartPosition();
				return;
			}

		if (cachedGO.GetComponent<ThrowableCanDisable>())
		{
			var throwableCanDisable = cachedGO.GetComponent<ThrowableCanDisable>();

			// A ghost is started only while GetHand() is true and no ghost exists yet; outside
			// Training the coroutine spawns nothing.
			if (!highlightObject)
				if (throwableCanDisable.GetHand())
					StartCoroutine(highlightRoutine = ShowHighLight());
		}

		if (InGoodPos(t) && InGoodRot(t))
		{
			bool wasdone = true;
			RemoveHighlight();
			chill = 1;
			// triggerOnce is never cleared in this class, so chill becomes float.MaxValue.
			// Subtracting frame times does not measurably lower a float that large, so after one
			// success Update keeps returning at the chill check.
			if (triggerOnce)
				chill = float.MaxValue;
			if (!wasdone)
				TriggerOutput(outPuts[0].name);


			statusImg.color = Color.green;

			// A grabbable object is released from every hand and frozen. StaticGO is added and the
			// grab, interaction and rigidbody components are removed, then FlyIn finishes the
			// placement and fires the output.
			if (t.GetComponent<ThrowableCanDisable>())
			{
				foreach (var hand in FindObjectsOfType<HackedHand>())
					hand.DetachObject(t.gameObject);

				var staticGO = t.GetComponent<StaticGO>();
				var rigd = t.GetComponent<Rigidbody>();
				var intrctbl = t.GetComponent<Interactable>();
				var canDis = t.GetComponent<ThrowableCanDisable>();


				if (!staticGO) t.gameObject.AddComponent<StaticGO>();
				if (canDis) Destroy(canDis);
				if (intrctbl) Destroy(intrctbl);
				if (rigd) Destroy(rigd);

				if (wasdone)
				{
					StartCoroutine(FlyIn());
				}
				else
				{
					t.localPosition = targetPosition;
					t.localEulerAngles = targetRotation;
				}
			}
			else
			{
				// Without a grab component there is no fly-in, so the output fires here.
				TriggerOutput(outPuts[0].name);
			}
		}
		else
		{
			statusImg.color = Color.red;
		}
	}

	private IEnumerator FlyIn()
	{
		var t = cachedGO.transform;

		// i steps by 0.05 per frame, about 20 steps. Each step lerps from the current pose toward
		// the target by a growing fraction, so the object closes in quickly and ends at or very
		// near the target.
		for (var i = 0f; i <= 1; i += 0.05f)
		{
			t.localPosition = Vector3.Lerp(t.localPosition, targetPosition, i);
			t.localRotation = Quaternion.Lerp(t.localRotation, Quaternion.Euler(targetRotation), i);
			yield return new WaitForEndOfFrame();
		}

		// The output fires only after the motion loop ends.
		TriggerOutput(outPuts[0].name);
	}

	[Button]
	[CanBeNull]
	internal GameObject GetInputGO()
	{
		try
		{
			var conn = Controller.Instance.GetConnectionByEndPointId(GetInput());
			// A missing connection returns null directly. Other failures, including a source that
			// is neither GameObjectAction nor WeldAction, which leaves go null, end in the catch.
			if (conn == null) return null;

			var action = Controller.Instance.GetActionByInOut(conn.fromId);
			GameObject go = null;
			if (action is GameObjectAction)
			{
				var gameObjectAction = action as GameObjectAction;
				go = gameObjectAction.GetGameObject();
			}
			
			if (action is WeldAction)
			{
				var weldAction = action as WeldAction;
				go = weldAction.GetGameObject();
			}

			// Every successful lookup overwrites the original pose with the object's current pose,
			// which StartPosition and the return check in Update rely on.
			originalPosition = go.transform.localPosition;
			originalRotation = go.transform.localEulerAngles;
			Debug.Log($"Positioner requested: \"{go}\"");
			// This disables grabbing on the object cached before this lookup, not necessarily the
			// one returned; Triggered turns it back on.
			if (cachedGO)
				if (cachedGO.GetComponent<ThrowableCanDisable>())
					cachedGO.GetComponent<ThrowableCanDisable>().enabled = false;
			return go;
		}
		catch (Exception e)
		{
			return null;
		}
	}

	[CanBeNull]
	public string GetInput()
	{
		try
		{
			// First key of inIDs as enumerated, or null when there are no inputs.
			return inIDs.Keys.ToList()[0];
		}
		catch (Exception e)
		{
			return null;
		}
	}

	/// <summary>
	/// needed for serialization methods
	/// </summary>
	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);

		info.AddValue("targetPosition", targetPosition);
		info.AddValue("targetRotation", targetRotation);
		// A zero tolerance is replaced by 0.01, both in the saved data and on this instance.
		if (tolerance == 0)
		{
			tolerance = 0.01f;
		}
		info.AddValue("tolerance", tolerance);
	}

	public PositionAction(SerializationInfo info, StreamingContext context) : base(info, context)
	{
		targetPosition = (Vector3) info.GetValue("targetPosition", typeof(Vector3));
		targetRotation = (Vector3) info.GetValue("targetRotation", typeof(Vector3));

		try
		{
			// Data saved without a tolerance entry makes GetValue throw, and the default of 0.05
			// is used.
			tolerance = (float) info.GetValue("tolerance", typeof(float));
		}
		catch (Exception e)
		{
			tolerance = 0.05f;
		}
	}
}
