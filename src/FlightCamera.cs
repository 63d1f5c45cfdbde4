/*
 * Flies a first-person camera each LateUpdate from InputHelper functions. Look input accumulates
 * yaw and pitch angles, which are composed with the rotation captured in Awake. Movement input,
 * turned by a chosen heading, accumulates a targetPosition. The transform jumps to that target or
 * SmoothDamps toward it, going through a CharacterController when one is present so that
 * collisions stop it. The static moveWithoutAcceleration switch is shared by every instance and
 * saved on quit, and SetTargetPosition and SetTargetRotation redirect or snap the camera.
 */
using UnityEngine;

/// <summary>
/// A first person flight camera.
/// </summary>
public class FlightCamera : MonoBehaviour
{
	public string lookFunction = "LookingModifier";
	public bool requireInputModifierForLooking;
	public bool useLookSmoothing = true;
	public float mouselookSmoothingFactor = 0.1f;
	public float mouselookSpeed = 1300;
	public float movementSpeed = 1f;
	public float movementSmoothingFactor = 0.2f;
	public float sprintMultiplier = 2.0f;
	public string sprintFunction = "Sprint";
	public string rotateLeftFunction = "RotateLeft";
	public string rotateRightFunction = "RotateRight";
	public string moveLeftFunction = "MoveLeft";
	public string moveRightFunction = "MoveRight";
	public string moveForwardFunction = "MoveForward";
	public string moveBackwardFunction = "MoveBackward";
	public string moveUpFunction = "MoveUp";
	public string moveDownFunction = "MoveDown";
	public float verticalMovementMultiplier = 0.8f;
	public float leftRightRotationGamepadAxisSensitivity = 40.0f;
	public float upDownGamepadAxisSensitivity = 1.0f;
	public bool allowMovement = true;
	public bool allowVerticalMovement = true;
	public string toggleMovementAccelerationFunction = "ToggleMovementAcceleration";

	public bool mouselookOnlyAffectsYaw;
	public bool scrollWheelDownTurnsRight = true;
	/// <summary>
	/// Heading source for movement only, consulted when no CameraBase is attached to this object.
	/// </summary>
	public Transform useForwardDirectionFromOtherObject;

	public bool initiallyMoveWithoutAcceleration;
	/// <summary>
	/// Null until the first Awake sets it; the code tests it with == true, so null counts as off.
	/// </summary>
	public static bool? moveWithoutAcceleration;

	public bool useScrollWheelToTurn;
	public float scrollWheelTurnSize = 150.0f;

	private string instantAccelerationPlayerPrefKey = "instantAcceleration";
	
	/// <summary>
	/// Accumulated yaw and pitch in degrees relative to initialRotation; neither is wrapped or
	/// clamped.
	/// </summary>
	float rotationX;
	float rotationY;

	Quaternion initialRotation;
	Quaternion targetRotation;
	Vector3 targetPosition;
	Vector3 currentVelocity;
	private CharacterController characterController;
	/// <summary>
	/// Position after the last movement step; CharacterController moves are the difference from it
	/// to the new goal.
	/// </summary>
	private Vector3 previousPosition;

	private void Awake()
	{
		characterController = GetComponent<CharacterController>();
		// The static toggle is shared by every FlightCamera, so only the first camera to wake sets
		// it, from the saved setting or else from its inspector value.
		if (moveWithoutAcceleration == null)
		{
			moveWithoutAcceleration = PlayerPrefs.HasKey(instantAccelerationPlayerPrefKey) ? PlayerPrefs.GetInt(instantAccelerationPlayerPrefKey) == 1 : initiallyMoveWithoutAcceleration;
		}

		initialRotation = transform.rotation;
		targetRotation = initialRotation;
		targetPosition = transform.position;
		currentVelocity = Vector3.zero;

		previousPosition = targetPosition;
	}

	private void LateUpdate()
	{
		if (InputHelper.WasFunctionPressed(toggleMovementAccelerationFunction))
		{
			moveWithoutAcceleration = !moveWithoutAcceleration;
		}
					
		if (!requireInputModifierForLooking || (requireInputModifierForLooking && InputHelper.IsFunctionPressed(lookFunction)))
		{
			// Dividing by the smaller screen side ties sensitivity to resolution: at 1920x1080 the
			// factor is 1300 / 1080, about 1.2 degrees per unit of mouse input.
			float mouselookSpeedToUse = mouselookSpeed / Mathf.Min(Screen.height, Screen.width);
			// Gamepad yaw is scaled by frame time, so an analog value of 1 turns 40 degrees per
			// second at the default sensitivity.
			rotationX += InputHelper.GetMouseX() * mouselookSpeedToUse + InputHelper.GetAnalogValue(rotateLeftFunction, rotateRightFunction) * Time.deltaTime * leftRightRotationGamepadAxisSensitivity;
			if (useScrollWheelToTurn)
			{
				rotationX += InputHelper.GetMouseScrollWheel() * scrollWheelTurnSize * (scrollWheelDownTurnsRight ? -1 : 1);
			}
			if (!mouselookOnlyAffectsYaw)
			{
				rotationY += InputHelper.GetMouseY() * mouselookSpeedToUse;
			}

			if (mouselookOnlyAffectsYaw)
			{
				rotationY = 0.0f;
			}

			Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
			Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);

			// Yaw turns about the initial up axis, and pitch then tilts about the already-turned
			// view's side axis, so pitch never tilts the yaw axis.
			targetRotation = initialRotation * xQuaternion * yQuaternion;

			Quaternion currentRotation = transform.rotation;
			if (!Approximately(currentRotation, targetRotation))
			{
				// Slerp closes a fixed fraction of the remaining angle each frame, 10% at 0.1, so
				// the feel depends on frame rate; instant mode uses 0.5 instead.
				transform.rotation = useLookSmoothing ? Quaternion.Slerp(currentRotation, targetRotation, moveWithoutAcceleration == true ? 0.5f : mouselookSmoothingFactor) : targetRotation;
			}
		}

		if (allowMovement)
		{
			float adjustedMovementSpeed = movementSpeed * Time.smoothDeltaTime;
			adjustedMovementSpeed *= (InputHelper.IsFunctionPressed(sprintFunction) ? sprintMultiplier : 1.0f);
			
			Quaternion rotationToUse = targetRotation;
			// A CameraBase on this object wins, then the other object, else targetRotation with
			// its pitch, so moving forward while looking down also descends unless vertical
			// movement is off.
			CameraBase camera = GetComponent<CameraBase>();
			if (camera != null)
			{
				rotationToUse = camera.GetEffectiveRotation(true);
			}
			else if (useForwardDirectionFromOtherObject != null)
			{
				rotationToUse = useForwardDirectionFromOtherObject.rotation;
			}
			
			float velocityZ = InputHelper.GetAnalogValue(moveForwardFunction, moveBackwardFunction) * adjustedMovementSpeed;
			float velocityX = InputHelper.GetAnalogValue(moveLeftFunction, moveRightFunction) * adjustedMovementSpeed;
			float velocityY = InputHelper.GetAnalogValue(moveUpFunction, moveDownFunction) * adjustedMovementSpeed * verticalMovementMultiplier;

			Vector3 targetVelocity = new Vector3(velocityX, velocityY, velocityZ);
			
			if (targetVelocity != Vector3.zero)
			{
				targetVelocity = (rotationToUse) * targetVelocity;

				// Zeroing y after the rotation removes both the climb from a pitched heading and
				// the up/down keys.
				if (!allowVerticalMovement)
				{
					targetVelocity.y = 0.0f;
				}

				// The target is accumulated, so it runs ahead while smoothing lags and the camera
				// keeps gliding after input stops.
				targetPosition += targetVelocity;
			}

			if (moveWithoutAcceleration == true)
			{
				if (characterController == null)
				{
					transform.position = targetPosition;
				}
				else
				{
					// Moving by the difference to previousPosition and then resetting the target
					// to where the controller stopped keeps blocked motion from building up.
					characterController.Move(targetPosition - previousPosition);
					targetPosition = transform.position;
				}
			}
			else
			{
				Vector3 currentPosition = transform.position;
				if (!Approximately(currentPosition, targetPosition, 0.01f))
				{
					currentPosition = Vector3.SmoothDamp(currentPosition, targetPosition, ref currentVelocity, movementSmoothingFactor, Mathf.Infinity, Time.deltaTime);
				    
					if (characterController == null)
					{
						transform.position = currentPosition;
					}
					else
					{
					    CollisionFlags collisionFlags = characterController.Move(currentPosition - previousPosition);

						// Any other flag, such as sides or above, even when combined with below,
						// drops the target to the reached position so the camera stops pushing
						// into it.
						if (collisionFlags != CollisionFlags.None && collisionFlags != CollisionFlags.CollidedBelow /*Don't stop on probable slopes*/)
						{
							targetPosition = transform.position;
						}

						currentPosition = transform.position;
					}
					
				}
			}
			
			previousPosition = transform.position;
		}
	}

	public void SetTargetPositionY(float newWorldPositionY)
	{
		targetPosition = new Vector3(targetPosition.x, newWorldPositionY, targetPosition.z);
	}

	/// <summary>
	/// Snapping also zeroes the SmoothDamp velocity and resets previousPosition, so the next step
	/// starts from rest without replaying the jump through the CharacterController.
	/// </summary>
	public void SetTargetPosition(Vector3 newTargetPosition, bool immediatelyGoToTarget = false)
	{
		targetPosition = newTargetPosition;
		if (immediatelyGoToTarget)
		{
			currentVelocity = Vector3.zero;
			transform.position = targetPosition;
			previousPosition = targetPosition;
		}
	}

	public void SetTargetRotation(Quaternion newTargetRotation, bool immediatelyGoToTarget = false)
	{
		// Without snapping, the next LateUpdate overwrites this from the accumulators whenever
		// looking is enabled; it lasts only while a required look modifier is not held, and
		// movement then uses it as heading.
		targetRotation = newTargetRotation;
		if (immediatelyGoToTarget)
		{
			// Only the yaw of the new rotation, measured from the initial rotation that LateUpdate
			// composes it with, is kept in the accumulators and pitch is cleared, so the next look
			// input builds on the new heading.
			rotationX = (Quaternion.Inverse(initialRotation) * targetRotation).eulerAngles.y;
			rotationY = 0.0f;
			transform.rotation = targetRotation;
		}
	}

	private bool Approximately(Quaternion q1, Quaternion q2)
	{
		return Mathf.Approximately(q1.x, q2.x) && Mathf.Approximately(q1.y, q2.y) && Mathf.Approximately(q1.z, q2.z) && Mathf.Approximately (q1.w, q2.w);
	}

	private bool Approximately(Vector3 v1, Vector3 v2, float maximumDifference = 0.01f)
	{
		return Mathf.Abs(v1.x - v2.x) <= maximumDifference && Mathf.Abs(v1.y - v2.y) <= maximumDifference && Mathf.Abs(v1.z - v2.z) <= maximumDifference;
	}
	
	/*
	Save the moveWithoutAcceleration setting.
	*/
	private void OnApplicationQuit()
	{
		PlayerPrefs.SetInt(instantAccelerationPlayerPrefKey, moveWithoutAcceleration == true ? 1 : 0);
	}
}
