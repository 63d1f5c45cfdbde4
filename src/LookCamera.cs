using UnityEngine;

/// <summary>
/// Smooth mouse look camera.
/// Builds a target rotation from yaw and pitch and slerps the camera toward it each frame.
/// </summary>
public class LookCamera : MonoBehaviour {
	public string lookFunction = "LookingModifier";
	public bool requireInputModifierForLooking = false;

	public bool useLookSmoothing = true;
	public float mouselookSmoothingFactor = 0.1f;
	public float mouselookSpeed = 1300;
	public string rotateLeftFunction = "RotateLeft";
	public string rotateRightFunction = "RotateRight";
	public float leftRightRotationGamepadAxisSensitivity = 40f;

	public bool restrictPitchAngles = true;
	public float maximumDownwardPitchAngle = -39;
	public float maximumUpwardPitchAngle = 85;

	public bool mouselookOnlyAffectsYaw = false;

	public Transform useRotationOffsetFromOtherObject = null;

	private float rotationAroundY = 0;
	private float rotationAroundX = 0;

	private Quaternion initialRotation;
	
	private Quaternion targetRotation;
	private Vector3 targetPosition;

	private Vector3 currentVelocity;

	void Start() {
		initialRotation = transform.localRotation;    
		targetRotation = initialRotation;
	}
	
	/// <summary>
	/// Disabling clears the accumulated angles and snaps back to the starting local rotation.
	/// </summary>
	void OnDisable() {
		rotationAroundY = 0;
		rotationAroundX = 0;	
		targetRotation = initialRotation;
		transform.localRotation = initialRotation;
	}
	
	// LateUpdate is called once per frame
	void LateUpdate() {
		if (!requireInputModifierForLooking || (requireInputModifierForLooking && InputHelper.IsFunctionPressed(lookFunction))) {
			// Scaled by the smaller screen side so look speed stays similar across resolutions. On
			// a 1920x1080 screen, 1300 / 1080 ≈ 1.2 degrees per mouse unit.
			float movementRatio = mouselookSpeed / Mathf.Min(Screen.height, Screen.width);

			// Gamepad yaw is scaled by frame time; mouse yaw is not.
			rotationAroundY += (InputHelper.GetMouseX() * movementRatio) + (InputHelper.GetAnalogValue(rotateLeftFunction, rotateRightFunction) * Singleton<TimeController>.Instance.DeltaTime * leftRightRotationGamepadAxisSensitivity);
			if (!mouselookOnlyAffectsYaw) {
				rotationAroundX += InputHelper.GetMouseY() * movementRatio;
			} else {
				rotationAroundX = 0;
			}

			if (restrictPitchAngles) {
				rotationAroundX = Mathf.Clamp(rotationAroundX, maximumDownwardPitchAngle, maximumUpwardPitchAngle);
			}
			
			Quaternion yawOnlyRotation = Quaternion.AngleAxis(rotationAroundY, Vector3.up);
			// Rotating about Vector3.left makes positive pitch look up, which is why
			// maximumUpwardPitchAngle is the upper clamp.
			Quaternion pitchOnlyRotation = Quaternion.AngleAxis(rotationAroundX, Vector3.left);

			Quaternion rotationOffset = initialRotation;
			if (useRotationOffsetFromOtherObject != null) {
				rotationOffset = useRotationOffsetFromOtherObject.rotation;
			}

			// Order matters: yaw turns in the offset's frame, then pitch turns in the yawed frame,
			// so pitch never rolls the horizon.
			targetRotation = rotationOffset * yawOnlyRotation * pitchOnlyRotation;

			Quaternion currentRotation = transform.localRotation;
			if (!Approximately(currentRotation, targetRotation)) {
                // A fixed fraction per frame: at 0.1, each frame closes 10% of the remaining
                // angle, so the smoothing depends on frame rate. Without smoothing it snaps.
                transform.localRotation = useLookSmoothing ? Quaternion.Slerp(currentRotation, targetRotation, mouselookSmoothingFactor) : targetRotation;
            }
		}
	}

	public void ResetMouselook() {
		// reset values so that camera will not jump when mouselook is activated after a period of drag
		rotationAroundX = 0;
		rotationAroundY = 0;
	}
	
	private bool Approximately(Quaternion q1, Quaternion q2) {
		return Mathf.Approximately(q1.x, q2.x) && 
			   Mathf.Approximately(q1.y, q2.y) && 
			   Mathf.Approximately(q1.z, q2.z) && 
			   Mathf.Approximately(q1.w, q2.w);
	}
	
	private bool Approximately(Vector3 v1, Vector3 v2, float maximumDifference = 0.01f) {
		return Mathf.Abs(v1.x - v2.x) <= maximumDifference &&
			Mathf.Abs(v1.y - v2.y) <= maximumDifference &&
			Mathf.Abs(v1.z - v2.z) <= maximumDifference;
	}
}
