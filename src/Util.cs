using UnityEngine;

/// <summary>
/// Small scene helpers.
/// </summary>
public static class Util
{
	/// <summary>
	/// The game camera: the camera the CameraScript sits on, or Camera.main when the scene has no CameraScript.
	/// </summary>
	public static Camera GetCamera()
	{
		CameraScript cameraScript = Object.FindObjectOfType<CameraScript>();
		if (cameraScript != null)
		{
			Camera cam = cameraScript.GetComponent<Camera>();
			if (cam != null)
				return cam;
		}
		return Camera.main;
	}
}
