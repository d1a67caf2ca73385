using UnityEngine;

/// <summary>
/// Each LateUpdate, moves and turns this object towards a point in front of the camera, offset and
/// tilted by the chosen anchor.
/// </summary>
public class FollowScript : MonoBehaviour
{
	/// <summary>
	/// Gets or sets how quickly to interpolate the window towards its target position and rotation.
	/// </summary>
	public float WindowFollowSpeed
	{
		get
		{
			return this.windowFollowSpeed;
		}
		set
		{
			// Negative values are stored as positive. The setter does not apply the inspector's 0
			// to 100 range.
			this.windowFollowSpeed = Mathf.Abs(value);
		}
	}
	/// <summary>
	/// Gets or sets the extra distance added in front of the camera.
	/// </summary>
	public float WindowExtraDistance
	{
		get
		{
			return this.windowExtraDistance;
		}
		set
		{
			this.windowExtraDistance = Mathf.Abs(value);
		}
	}
	/// <summary>
	/// Gets or sets the "window anchor".  What part of the view port to anchor the window panel to.
	/// </summary>
	public TextAnchor WindowAnchor
	{
		get
		{
			return this.windowAnchor;
		}
		set
		{
			this.windowAnchor = value;
		}
	}
	/// <summary>
	/// Gets or sets the window view port offset.  The offset from the view port center applied based on the window anchor selection.
	/// </summary>
	public Vector2 WindowOffset
	{
		get
		{
			return this.windowOffset;
		}
		set
		{
			this.windowOffset = value;
		}
	}

	/// <summary>
	/// How quickly to interpolate the window towards its target position and rotation.
	/// </summary>
	[SerializeField]
	[Range(0f, 100f)]
	[Tooltip("How quickly to interpolate the window towards its target position and rotation.")]
	private float windowFollowSpeed = 5f;

	/// <summary>
	/// Extra distance
	/// </summary>
	[SerializeField]
	[Range(0f, 10f)]
	[Tooltip("Extra distance.")]
	private float windowExtraDistance = 1f;

	/// <summary>
	/// What part of the view port to anchor the window to.
	/// </summary>
	[Header("Window Settings")]
	[SerializeField]
	[Tooltip("What part of the view port to anchor the window to.")]
	private TextAnchor windowAnchor = TextAnchor.LowerCenter;

	/// <summary>
	/// The offset from the view port center applied based on the window anchor selection.
	/// </summary>
	[SerializeField]
	[Tooltip("The offset from the view port center applied based on the window anchor selection.")]
	private Vector2 windowOffset = new Vector2(0.1f, 0.1f);

	public Camera followMe;
	public bool TryCorrectParentRotation;
	public bool IgnoreY;
	public bool OnlyY;
	public bool FollowPosition = true;
	public bool FollowRotation = true;
	public bool OnlyFollowAfterAngleDifference;
	public float AngleDifference = 10f;
	/// <summary>
	/// Counts followed frames up to 180. Until then the angle gate is skipped, so the window
	/// settles in front of the camera on startup.
	/// </summary>
	private byte initialFollow;
	private Transform cameraTransform;
	private static readonly Vector2 defaultWindowRotation = new Vector2(10f, 20f);
	private Quaternion windowHorizontalRotation;
	private Quaternion windowHorizontalRotationInverse;
	private Quaternion windowVerticalRotation;
	private Quaternion windowVerticalRotationInverse;

	private void Start()
	{
		// With no followMe and no main camera, cameraTransform stays null and LateUpdate does
		// nothing. The camera is resolved only once, here.
		if (!this.followMe)
			cameraTransform = Camera.main ? Camera.main.transform : null;
		else
			cameraTransform = this.followMe.transform;
	}

	private void LateUpdate()
	{
		// Calculate our window's default rotation.
		this.windowHorizontalRotation = Quaternion.AngleAxis(FollowScript.defaultWindowRotation.y, Vector3.right);
		this.windowHorizontalRotationInverse = Quaternion.Inverse(this.windowHorizontalRotation);
		this.windowVerticalRotation = Quaternion.AngleAxis(FollowScript.defaultWindowRotation.x, Vector3.up);
		this.windowVerticalRotationInverse = Quaternion.Inverse(this.windowVerticalRotation);

		if (this.cameraTransform != null)
		{
			// Yaw difference is wrapped to -180..180, so 355° against 5° gives 10.
			if ((Mathf.Abs(Mathf.Repeat(transform.rotation.eulerAngles.y - cameraTransform.rotation.eulerAngles.y + 180f, 360f) - 180f) > AngleDifference || !OnlyFollowAfterAngleDifference) || initialFollow < 180)
			{
				if (initialFollow < 180)
				{
					initialFollow++;
				}
				// Lerp and Slerp clamp t to 0..1. For example, 5 × 0.011 s = 0.055 closes 5.5% of
				// the gap per frame, and any t of 1 or more snaps to the target.
				var speed = Time.deltaTime * this.windowFollowSpeed;

				if (FollowPosition)
				{
					if (IgnoreY)
					{
						var pos = Vector3.Lerp(transform.position, this.CalculateWindowPosition(this.cameraTransform), speed);
						// Height is pinned to the camera's height rather than interpolated.
						transform.position = new Vector3(pos.x, cameraTransform.position.y, pos.z);
					}
					else
					{
						transform.position = Vector3.Lerp(transform.position, this.CalculateWindowPosition(this.cameraTransform), speed);
					}
				}

				if (FollowRotation)
				{
					if (OnlyY)
					{
						var rot = Quaternion.Slerp(transform.rotation, this.CalculateWindowRotation(this.cameraTransform),
							speed);
						// Takes only the interpolated yaw and keeps this object's own pitch and
						// roll.
						transform.eulerAngles = new Vector3(transform.eulerAngles.x, rot.eulerAngles.y, transform.eulerAngles.z);
					}
					else
					{
						transform.rotation = Quaternion.Slerp(transform.rotation, this.CalculateWindowRotation(this.cameraTransform),
							speed);
					}
				}
			}
		}
	}

	private Vector3 CalculateWindowPosition(Transform cameraTransform)
	{
		// Start with our camera's position.
		var windowPosition = cameraTransform.position;

		// Move forward by the specified distance, from the followed camera's view.
		var cam = cameraTransform.GetComponent<Camera>();
		var clipOffset = Mathf.Max(16.0f / cam.fieldOfView, cam.nearClipPlane + 0.25f) + windowExtraDistance;
		var clipCorrectionOffset = cameraTransform.forward * clipOffset;
		windowPosition += clipCorrectionOffset;

		// Calculate a horizontal and vertical offset based on the user-specified offset.
		var horizontalOffset = cameraTransform.right * this.windowOffset.x;
		var verticalOffset = cameraTransform.up * this.windowOffset.y;

		// MiddleCenter and any unlisted anchor add no offset.
		switch (this.windowAnchor)
		{
			// Move the window diagonally by our specified window offset values.
			case TextAnchor.UpperLeft:
				windowPosition += (verticalOffset - horizontalOffset);
				break;

			// Move the window vertically by our specified window offset values.
			case TextAnchor.UpperCenter:
				windowPosition += (verticalOffset);
				break;

			// Move the window diagonally by our specified window offset values.
			case TextAnchor.UpperRight:
				windowPosition += (verticalOffset + horizontalOffset);
				break;

			// Move the window horizontally by our specified window offset values.
			case TextAnchor.MiddleLeft:
				windowPosition -= (horizontalOffset);
				break;

			// Move the window horizontally by our specified window offset values.
			case TextAnchor.MiddleRight:
				windowPosition += (horizontalOffset);
				break;

			// Move the window diagonally by our specified window offset values.
			case TextAnchor.LowerLeft:
				windowPosition -= (verticalOffset + horizontalOffset);
				break;

			// Move the window vertically by our specified window offset values.
			case TextAnchor.LowerCenter:
				windowPosition -= (verticalOffset);
				break;

			// Move the window diagonally by our specified window offset values.
			case TextAnchor.LowerRight:
				// -(v - h) moves the window down and to the right.
				windowPosition -= (verticalOffset - horizontalOffset);
				break;
		}

		return windowPosition;
	}

	private Quaternion CalculateWindowRotation(Transform cameraTransform)
	{
		// Start with our camera's rotation.  The user should look at the center of the window panel while it follows.
		var windowRotation = cameraTransform.rotation;

		// Tilt the window towards the camera based on our selected anchor.
		switch (this.windowAnchor)
		{
			case TextAnchor.UpperLeft:
				windowRotation *= (this.windowHorizontalRotationInverse * this.windowVerticalRotationInverse);
				break;

			case TextAnchor.UpperCenter:
				windowRotation *= this.windowHorizontalRotationInverse;
				break;

			case TextAnchor.UpperRight:
				windowRotation *= (this.windowHorizontalRotationInverse * this.windowVerticalRotation);
				break;

			case TextAnchor.MiddleLeft:
				windowRotation *= (this.windowVerticalRotationInverse);
				break;

			case TextAnchor.MiddleRight:
				windowRotation *= (this.windowVerticalRotation);
				break;

			case TextAnchor.LowerLeft:
				windowRotation *= (this.windowHorizontalRotation * this.windowVerticalRotationInverse);
				break;

			case TextAnchor.LowerCenter:
				windowRotation *= (this.windowHorizontalRotation);
				break;

			case TextAnchor.LowerRight:
				windowRotation *= (this.windowHorizontalRotation * this.windowVerticalRotation);
				break;
		}

		if (TryCorrectParentRotation)
		{
			if (transform.parent != null)
			{
				// Order matters because quaternion products do not commute: first a 180° roll,
				// then a 90° pitch, both in local space.
				windowRotation *= Quaternion.AngleAxis(180f, Vector3.forward);
				windowRotation *= Quaternion.AngleAxis(90f, Vector3.right);
			}
		}

		return windowRotation;
	}
}
