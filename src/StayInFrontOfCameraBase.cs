/*
 * In LateUpdate, places this object distance units along the camera base's effective forward
 * vector and turns it to face along that same vector.
 */
using UnityEngine;

public class StayInFrontOfCameraBase : MonoBehaviour
{
	public CameraBase cameraBase;
	public float distance = 5f;

	private void LateUpdate()
	{
		Vector3 cameraPosition = cameraBase.GetEffectivePosition(true);
		Vector3 forwardVector = cameraBase.GetEffectiveForwardVectorInWorldSpace(false, true);
		transform.position = cameraPosition + (forwardVector * distance);
		transform.rotation = Quaternion.LookRotation(forwardVector, Vector3.up);
	}
}
