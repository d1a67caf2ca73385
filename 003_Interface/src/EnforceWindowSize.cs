/*
 * Imposes an X by Y minimum window size while this component exists.
 */
using UnityEngine;

public class EnforceWindowSize : MonoBehaviour
{
	public int X;
	public int Y;

	void Start()
	{
		MinimumWindowSize.Set(X, Y);
	}

	void OnDestroy() {
		MinimumWindowSize.Reset();
	}
	

}
