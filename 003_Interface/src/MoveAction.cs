/*
 * Moves one scene object from the local pose it has when the action fires to a stored target pose,
 * with a frame-by-frame lerp. The object is found through this action's first input connection.
 * GetInput picks that input id. GetInputGO follows the connection back to a GameObjectAction or
 * WeldAction and records the object's current transform as the original pose. Three position
 * fields and three rotation fields edit the target, and their change handlers parse the text into
 * targetPosition and targetRotation. Only the two target vectors are serialized; the original pose
 * and the cached object are rebuilt from the connection at run time.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

public class MoveAction : ActionObject, ISerializable
{
	public InputField[] posInputs = new InputField[3];
	public InputField[] rotInputs = new InputField[3];
	public Vector3 originalPosition;
	public Vector3 targetPosition;
	public Vector3 originalRotation;
	public Vector3 targetRotation;
	/// <summary>
	/// Object being moved. StartPosition, FinalPosition and FillCurrentTransform look it up only
	/// when it is missing, and every trigger looks it up again.
	/// </summary>
	protected GameObject cachedGO;

	public override void Triggered(string id)
	{
		// A signal arriving on the object input itself does not start a move; any other incoming
		// id does.
		if (id == GetInput()) return;
		base.Triggered(id);

		// The lookup also overwrites originalPosition and originalRotation with the object's pose
		// at this moment, so the lerp starts from wherever the object is now.
		cachedGO = GetInputGO();
		StartCoroutine(LerpPos());

		// The output fires as soon as the coroutine is started, not when the motion ends.
		TriggerOutput(outPuts[0].name);
		statusImg.color = Color.green;
	}
	
	private IEnumerator LerpPos()
	{
		var progress = 0f;
		while (progress < 1)
		{
			// progress grows by 0.02 per frame whatever the frame rate, so the move takes about 50
			// frames. Lerp clamps its factor to 1, so a tiny overshoot from float accumulation has
			// no effect.
			progress += 0.02f;
			// The wait comes before the pose is written, so the first pose applied already uses
			// progress 0.02.
			yield return new WaitForEndOfFrame();
			cachedGO.transform.localPosition = Vector3.Lerp(originalPosition, targetPosition, progress);
			// Rotation is interpolated between quaternions built from the two Euler vectors,
			// rather than lerping the three angles separately.
			cachedGO.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(originalRotation), Quaternion.Euler(targetRotation), progress);
		}

		yield return null;
	}

	public void StartPosition()
	{
		// A fresh lookup here also resets the original pose to the current one, so calling
		// StartPosition right after it leaves the object where it is.
		if (!cachedGO) cachedGO = GetInputGO();
		if (!cachedGO) return;
		cachedGO.transform.localPosition = originalPosition;
		cachedGO.transform.localEulerAngles = originalRotation;
	}

	public void FinalPosition()
	{
		if (!cachedGO) cachedGO = GetInputGO();
		if (!cachedGO) return;
		cachedGO.transform.localPosition = targetPosition;
		cachedGO.transform.localEulerAngles = targetRotation;
	}


	public void FillCurrentTransform()
	{
		if (!cachedGO) cachedGO = GetInputGO();
		if (!cachedGO) return;
		
		// Copies the live pose into the fields at five decimals (position) and two decimals
		// (rotation). The handlers below then parse that text into the target and redisplay it at
		// F1 and F0, so the stored target keeps the finer values.
		posInputs[0].text = cachedGO.transform.localPosition[0].ToString("F5");
		posInputs[1].text = cachedGO.transform.localPosition[1].ToString("F5");
		posInputs[2].text = cachedGO.transform.localPosition[2].ToString("F5");
		
		rotInputs[0].text = cachedGO.transform.localEulerAngles[0].ToString("F2");
		rotInputs[1].text = cachedGO.transform.localEulerAngles[1].ToString("F2");
		rotInputs[2].text = cachedGO.transform.localEulerAngles[2].ToString("F2");
		
		onPosChanged("");
		onRotChanged("");
	}

	public void onPosChanged(string value)
	{
		try
		{
			var currentCulture = CultureInfo.CurrentCulture;
			var nfi = currentCulture.NumberFormat;

			// Both ',' and '.' are turned into the culture's decimal separator, so "1.5" and "1,5"
			// give the same value in any culture.
			posInputs[0].text = posInputs[0].text.Replace(',', nfi.NumberDecimalSeparator[0]);
			posInputs[0].text = posInputs[0].text.Replace('.', nfi.NumberDecimalSeparator[0]);
			var parsed = Convert.ToSingle(posInputs[0].text, currentCulture);
			// The field is rewritten with one decimal while the full parsed value is stored. The
			// next call re-parses this shorter text, so 0.1234 is kept now but becomes 0.1 after
			// any later edit of a position field.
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
			// Components parsed before the failing one keep their new values, and all three fields
			// are then reset from the stored target. For example, x="2" and y="abc" leaves x at 2
			// and shows y's previous value again.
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
			// Angles are stored as parsed but shown as whole degrees, so the same re-parse
			// rounding applies as for positions.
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
		// Writes the stored target into the fields with the handlers' rounding, without parsing
		// anything.
		posInputs[0].text = targetPosition[0].ToString("F1");
		posInputs[1].text = targetPosition[1].ToString("F1");
		posInputs[2].text = targetPosition[2].ToString("F1");

		rotInputs[0].text = targetRotation[0].ToString("F0");
		rotInputs[1].text = targetRotation[1].ToString("F0");
		rotInputs[2].text = targetRotation[2].ToString("F0");
	}

	[Button]
	[CanBeNull]
	private GameObject GetInputGO()
	{
		try
		{
			// Follows the connection that ends at this action's input back to its source action.
			// Only GameObjectAction and WeldAction sources yield an object.
			var conn = Controller.Instance.GetConnectionByEndPointId(GetInput());
			var action = Controller.Instance.GetActionByInOut(conn.fromId);
			GameObject go = null;
			if (action is GameObjectAction) go = (action as GameObjectAction).GetGameObject();
			if (action is WeldAction) go = (action as WeldAction).GetGameObject();

			// If the source is neither type, go is null and this access throws. The catch turns
			// that, like a missing connection, into a null result.
			originalPosition = go.transform.localPosition;
			originalRotation = go.transform.localEulerAngles;
			Debug.Log($"Mover requested: \"{go}\"");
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
			// Takes the first key of inIDs as enumerated. With no inputs the indexer throws and
			// null is returned.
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

		// Only the target pose is persisted; the original pose comes from the live object on
		// lookup.
		info.AddValue("targetPosition", targetPosition);
		info.AddValue("targetRotation", targetRotation);
	}

	public MoveAction(SerializationInfo info, StreamingContext context) : base(info, context)
	{
		// Reads the two vectors back under the names GetObjectData wrote.
		targetPosition = (Vector3) info.GetValue("targetPosition", typeof(Vector3));
		targetRotation = (Vector3) info.GetValue("targetRotation", typeof(Vector3));
	}
}
