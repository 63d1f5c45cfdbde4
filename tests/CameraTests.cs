/*
 * Checks CameraBase switching between the OVRCameraRig and the flat camera, its effective pose,
 * and how FlightCamera and LookCamera move it under key bindings, Input axes and time steps.
 * Player builds the CameraBase with a flat Camera child and, if asked, a rig child.
 * CameraBase.globalRiftMode and FlightCamera.moveWithoutAcceleration are static, so the
 * constructor and Dispose clear them and no test inherits another test's mode.
 */
using UnityEngine;
using Xunit;

// VR and flat view, flight and look cameras.
public class CameraTests : SceneTest
{
	private CameraBase cameraBase;
	private OVRCameraRig rig;
	private Camera flat;

	public CameraTests()
	{
		CameraBase.globalRiftMode = null;
		FlightCamera.moveWithoutAcceleration = null;
		Add<TimeController>("Time");
	}

	public override void Dispose()
	{
		CameraBase.globalRiftMode = null;
		FlightCamera.moveWithoutAcceleration = null;
		base.Dispose();
	}

	private CameraBase Player(bool withRig)
	{
		cameraBase = Add<CameraBase>("Player");
		flat = Add<Camera>("FlatCamera");
		flat.transform.parent = cameraBase.transform;
		cameraBase.nonStereoscopicCamera = flat;
		if (withRig)
		{
			rig = Add<OVRCameraRig>("Rig");
			rig.transform.parent = cameraBase.transform;
			cameraBase.riftCameraController = rig;
		}
		return cameraBase;
	}

	[Fact]
	public void ToggleVRModeSwitchesBetweenTheRigAndTheFlatCamera()
	{
		Bind("ToggleVRMode", KeyCode.Tab);
		Player(true);
		FlightCamera flight = cameraBase.gameObject.AddComponent<FlightCamera>();
		LookCamera look = cameraBase.gameObject.AddComponent<LookCamera>();
		CameraBase other = Add<CameraBase>("Other");
		Start();
		Frames(1);
		Assert.False(rig.gameObject.activeSelf);
		Assert.True(flat.gameObject.activeSelf);
		Assert.Same(flat, cameraBase.GetEffectiveObserver());
		// Tab turns on rift mode through the static globalRiftMode: the rig takes over,
		// FlightCamera mouselook turns yaw only, LookCamera is disabled and the observer becomes
		// the left eye's camera.
		Press(KeyCode.Tab);
		Assert.True(rig.gameObject.activeSelf);
		Assert.False(flat.gameObject.activeSelf);
		Assert.True(CameraBase.globalRiftMode.Value);
		Assert.True(flight.mouselookOnlyAffectsYaw);
		Assert.False(look.enabled);
		Assert.Same(rig.leftEyeAnchor.GetComponent<Camera>(), cameraBase.GetEffectiveObserver());

		// A value written straight to the static is applied on the next frame, and a CameraBase
		// with no cameras assigned has no observer.
		CameraBase.globalRiftMode = false;
		Frames(1);
		Assert.True(flat.gameObject.activeSelf);
		Assert.True(look.enabled);
		Assert.False(flight.mouselookOnlyAffectsYaw);
		Assert.Null(other.GetEffectiveObserver());
	}

	[Fact]
	public void ADK2KeepsItsModeAndForcedRiftModeStartsInTheRig()
	{
		Bind("ToggleVRMode", KeyCode.Tab);
		Add<OVRManager>("OVR");
		// With forceRiftModeOnEnable the player starts in the rig, and the toggle key cannot leave
		// it.
		Player(true).forceRiftModeOnEnable = true;
		cameraBase.resetRiftForwardOrientationWhenEnabled = true;
		Start();
		Frames(1);
		Assert.True(rig.gameObject.activeSelf);
		Press(KeyCode.Tab);
		Assert.True(rig.gameObject.activeSelf);

		// Re-enabling with resetRiftForwardOrientationWhenEnabled clears the head's rotation back
		// to identity.
		rig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 40, 0);
		cameraBase.enabled = false;
		cameraBase.enabled = true;
		Assert.Equal(Quaternion.identity, rig.centerEyeAnchor.localRotation);
		Assert.Equal(0.12f, cameraBase.GetNeckHeight());
		cameraBase.SetNeckHeight(0.2f);
		Assert.Equal(0.2f, cameraBase.GetNeckHeight());
	}

	[Fact]
	public void EffectivePoseTiltsExaggeratesAndIsCachedPerFrame()
	{
		Add<OVRManager>("OVR");
		Player(true).startInRiftMode = true;
		// Tilting the yaw-90 forward of (1, 0, 0) down 30 degrees gives (cos 30°, -sin 30°, 0) =
		// (0.866, -0.5, 0).
		cameraBase.tiltForwardVectorDownByDegrees = 30;
		Start();
		Frames(1);
		rig.centerEyeAnchor.localPosition = new Vector3(0, 1, 0);
		rig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 90, 0);
		Near(new Vector3(0, 1, 0), cameraBase.GetEffectivePosition(false));
		Near(new Vector3(0.866f, -0.5f, 0), cameraBase.GetEffectiveForwardVectorInWorldSpace(false, false));
		// With false the position is read anew, while the default call returns (0, 1, 0), cached
		// earlier in this frame.
		rig.centerEyeAnchor.localPosition = Vector3.zero;
		Near(new Vector3(0, 1, 0), cameraBase.GetEffectivePosition());
		Near(Vector3.zero, cameraBase.GetEffectivePosition(false));
		// An exaggeration factor of 0 leaves forward at world forward, and the up vector tilted
		// with the 90-degree head is (sin 30°, cos 30°, 0).
		cameraBase.forwardVectorExaggerationFactor = 0;
		Near(Vector3.forward, cameraBase.GetEffectiveForwardVectorInWorldSpace(true, false));
		Near(new Vector3(0.5f, 0.866f, 0), cameraBase.GetEffectiveUpVectorInWorldSpace(), 0.01f);
		Assert.Equal(Quaternion.identity, cameraBase.GetPhysicalRotation());

		// The right eye camera gets the far plane of 500 while the flat camera keeps 1000.
		cameraBase.UpdateCameras(Color.blue, 0.1f, 500f);
		Assert.Equal(500f, rig.rightEyeAnchor.GetComponent<Camera>().farClipPlane);
		Assert.Equal(1000f, flat.farClipPlane);
		cameraBase.ReturnToLauncher();
		Assert.True(PlayerLoop.QuitRequested);
	}

	private FlightCamera Flight()
	{
		Bind("MoveForward", KeyCode.W, "MoveRight", KeyCode.D, "MoveUp", KeyCode.E, "Sprint", KeyCode.LeftShift,
			"ToggleMovementAcceleration", KeyCode.T, "Thrust", KeyCode.UpArrow);
		FlightCamera flight = Player(false).gameObject.AddComponent<FlightCamera>();
		// Without acceleration the speed applies at once, so each position below is speed times
		// time.
		flight.initiallyMoveWithoutAcceleration = true;
		return flight;
	}

	[Fact]
	public void FlightMovesAlongTheEffectiveRotationWithSprintAndVerticalMultiplier()
	{
		FlightCamera flight = Flight();
		flight.moveForwardFunction = "Thrust";
		cameraBase.transform.rotation = Quaternion.Euler(0, 90, 0);
		Start();
		Frames(1);
		// At yaw 90, Thrust moves along +x at one unit a second.
		Input.SetKey(KeyCode.UpArrow, true);
		Seconds(1);
		Near(new Vector3(1, 0, 0), cameraBase.transform.position, 0.05f);
		// One second of Sprint and MoveUp adds 2 along x and 1.6 up: sprint doubles the speed, and
		// vertical motion runs at 0.8 of it.
		Input.SetKey(KeyCode.LeftShift, true);
		Input.SetKey(KeyCode.E, true);
		Seconds(1);
		Near(new Vector3(3, 1.6f, 0), cameraBase.transform.position, 0.05f);
		// W does nothing here, since forward motion now reads Thrust.
		Input.SetKey(KeyCode.W, true);
		Input.SetKey(KeyCode.UpArrow, false);
		Input.SetKey(KeyCode.LeftShift, false);
		Input.SetKey(KeyCode.E, false);
		Seconds(1);
		Near(new Vector3(3, 1.6f, 0), cameraBase.transform.position, 0.05f);
		flight.SetTargetRotation(Quaternion.Euler(0, 180, 0), true);
		Frames(1);
		Assert.Equal(180f, cameraBase.transform.eulerAngles.y, 1);

		flight.SetTargetPosition(new Vector3(0, 5, 0), true);
		Assert.Equal(new Vector3(0, 5, 0), cameraBase.transform.position);
		// SetTargetPosition with true jumps at once, while this move to y 2, made after T turns
		// acceleration on, is reached within two seconds.
		flight.SetTargetPositionY(2);
		Press(KeyCode.T);
		Assert.False(FlightCamera.moveWithoutAcceleration.Value);
		Seconds(2);
		Near(new Vector3(0, 2, 0), cameraBase.transform.position);
		// Quit saves instantAcceleration as 0, and after PlayerLoop.Reset a new FlightCamera takes
		// that saved value over initiallyMoveWithoutAcceleration.
		Application.Quit();
		Assert.Equal(0, PlayerPrefs.GetInt("instantAcceleration", 1));

		PlayerLoop.Reset();
		FlightCamera.moveWithoutAcceleration = null;
		GameObject restarted = new GameObject("Restarted");
		restarted.SetActive(false);
		restarted.AddComponent<FlightCamera>().initiallyMoveWithoutAcceleration = true;
		restarted.SetActive(true);
		Assert.False(FlightCamera.moveWithoutAcceleration.Value);
	}

	[Fact]
	public void FlightLooksWithTheMouseAndTurnsWithTheWheel()
	{
		FlightCamera flight = Flight();
		flight.useScrollWheelToTurn = true;
		flight.gameObject.AddComponent<CharacterController>();
		Start();
		Frames(1);
		// One frame of mouse x 10 and mouse y 5 settles to yaw 12.04 and pitch -6.02, shown as 360
		// - 6.02: that is 1.204 degrees per unit, with positive mouse y pitching up.
		Input.SetAxis("mouse x", 10);
		Input.SetAxis("mouse y", 5);
		Frames(1);
		Input.SetAxis("mouse x", 0);
		Input.SetAxis("mouse y", 0);
		Seconds(1);
		Near(new Vector3(360 - 6.02f, 12.04f, 0), cameraBase.transform.eulerAngles, 0.1f);
		// A wheel value of 0.1 turns the yaw back 15 degrees, wrapped into 0 to 360.
		Input.SetAxis("mouse z", 0.1f);
		Frames(1);
		Input.SetAxis("mouse z", 0);
		Seconds(1);
		Assert.Equal(12.04f - 15f + 360f, cameraBase.transform.eulerAngles.y, 1);

		flight.SetTargetRotation(Quaternion.Euler(0, 45, 0), true);
		Assert.Equal(45f, cameraBase.transform.eulerAngles.y, 1);
		// MoveRight at yaw 45 follows the right vector (cos 45°, 0, -sin 45°) for one unit.
		Input.SetKey(KeyCode.D, true);
		Seconds(1);
		Near(new Vector3(0.707f, 0, -0.707f), cameraBase.transform.position, 0.05f);
	}

	[Fact]
	public void LookCameraClampsPitchTurnsByGamepadAndResetsWhenDisabled()
	{
		Bind("RotateRight", KeyCode.RightArrow);
		LookCamera look = Add<LookCamera>("Look");
		look.mouselookSmoothingFactor = 1f;
		StayInFrontOfCameraBase follower = Add<StayInFrontOfCameraBase>("Follower");
		follower.cameraBase = Player(false);
		cameraBase.transform.position = new Vector3(1, 0, 0);
		cameraBase.transform.rotation = Quaternion.Euler(0, 90, 0);
		Start();
		Frames(1);
		// Pitch clamps at 85 degrees up, which localEulerAngles shows as 275.
		Input.SetAxis("mouse y", 200);
		Frames(1);
		Input.SetAxis("mouse y", 0);
		Assert.Equal(360f - 85f, look.transform.localEulerAngles.x, 1);
		// Holding RotateRight for one second turns the yaw 40 degrees.
		Input.SetKey(KeyCode.RightArrow, true);
		Seconds(1);
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.Equal(40f, look.transform.localEulerAngles.y, 0);
		// Without the modifier, mouse x leaves the yaw at 40, and disabling the component resets
		// its local rotation.
		look.requireInputModifierForLooking = true;
		Input.SetAxis("mouse x", 100);
		Frames(1);
		Assert.Equal(40f, look.transform.localEulerAngles.y, 0);
		look.enabled = false;
		Assert.Equal(Quaternion.identity, look.transform.localRotation);

		// The follower sits 5 units ahead of the player at (1, 0, 0) along +x and faces the same
		// way.
		Near(new Vector3(6, 0, 0), follower.transform.position);
		Near(Vector3.right, follower.transform.forward);
	}
}
