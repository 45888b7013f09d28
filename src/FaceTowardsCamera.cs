using UnityEngine;

/// <summary>
/// Turns the object to face the camera every frame.
/// </summary>
public class FaceTowardsCamera : MonoBehaviour
{
	void LateUpdate()
	{
		Camera cam = Camera.main;
		if (cam == null)
			return;
		transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
	}
}
