using UnityEngine;

public class CameraBase : MonoBehaviour // stores functionality shared between LookCamera and FlightCamera
{
	public static CameraBase activeCameraBase = null;
	public bool isPrimary = true; // tells whether this instance of CameraBase (likely on node in hierarchy) is "the one"
	
	void Start() { // both LookCamera and FlightCamera have RequireComponent(typeof(CameraBase)) at the top of the code
		flightCamera = GetComponent<FlightCamera>();
		lookCamera = GetComponent<LookCamera>();
		
		// A mode already set globally by another CameraBase overrides this instance's
		// startInRiftMode so all rigs agree.
		if(globalRiftMode != null) {
			startInRiftMode = globalRiftMode.Value;
		}
		
		riftMode = startInRiftMode;
		SetUpCameras();
	}
	
	void Update() {
		// An unset global mode is treated as flat-screen; a change made elsewhere is mirrored here
		// before the local toggle is checked.
		if((globalRiftMode ?? false) != riftMode) {
			riftMode = globalRiftMode ?? false;
			SetUpCameras();
		} else if((InputHelper.WasFunctionPressed(toggleVRModeFunction)) && (Singleton<HMDInfo>.Instance.IsDK2OrNewer() == false)) {
			riftMode = !riftMode; // toggles VR mode on/off
			SetUpCameras();
		}
	}
	
	void OnEnable() {
		activeCameraBase = this;
		// Runs before Start, so a forced Rift mode set here becomes the value Start reads from
		// globalRiftMode.
		if(forceRiftModeOnEnable) {
			globalRiftMode = true;
			riftMode = true;
		}
		if((resetRiftForwardOrientationWhenEnabled) && (OVRManager.display != null)) {
			OVRManager.display.RecenterPose();
		}
	}
	
	void SetUpCameras() {
		// Rift mode without a rig falls through to the flat camera branch, which then sets the
		// global mode to false.
		if((riftMode == true) && (riftCameraController != null)) {
			if((nonStereoscopicCamera != null) && (nonStereoscopicCamera.gameObject.activeSelf)) {
				nonStereoscopicCamera.gameObject.SetActive(false);
			}
			if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == false)) {
				riftCameraController.gameObject.SetActive(true);
			}
			if(flightCamera != null) {
				flightCamera.mouselookOnlyAffectsYaw = true;
				// Pitch and roll are cleared so the headset alone supplies them and only yaw comes
				// from the rig.
				transform.localRotation = Quaternion.Euler(0, transform.localEulerAngles.y, 0); // Yaw only
			}
			if(lookCamera != null) {
				lookCamera.enabled = false;
			}
			globalRiftMode = true;
		} else if(nonStereoscopicCamera != null) {
			if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == true)) {
				riftCameraController.gameObject.SetActive(false);
			}
			if((nonStereoscopicCamera != null) && (nonStereoscopicCamera.gameObject.activeSelf == false)) {
				nonStereoscopicCamera.gameObject.SetActive(true);
			}
			if(flightCamera != null) {
				flightCamera.mouselookOnlyAffectsYaw = false;
			}
			if(lookCamera != null) {
				lookCamera.enabled = true;
			}
			globalRiftMode = false;
		}
	}
	
	public void UpdateCameras(Color backgroundColor, float nearClipPlane, float farClipPlane) {
		if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == true)) {
			Camera leftEyeCamera = riftCameraController.leftEyeAnchor.GetComponent<Camera>();
			if(leftEyeCamera != null) {
				leftEyeCamera.backgroundColor = backgroundColor;
				leftEyeCamera.nearClipPlane = nearClipPlane;
				leftEyeCamera.farClipPlane = farClipPlane;
			}
			Camera rightEyeCamera = riftCameraController.rightEyeAnchor.GetComponent<Camera>();
			if(rightEyeCamera != null) {
				rightEyeCamera.backgroundColor = backgroundColor;
				rightEyeCamera.nearClipPlane = nearClipPlane;
				rightEyeCamera.farClipPlane = farClipPlane;
			}
		} else {
			Camera[] cameras = GetComponentsInChildren<Camera>(true); // include inactive cameras, just in case (prevents NREs)
			foreach(Camera cam in cameras) {
				cam.backgroundColor = backgroundColor;
				cam.nearClipPlane = nearClipPlane;
				cam.farClipPlane = farClipPlane;
			}
		}
	}
	
	public Quaternion GetEffectiveRotation(bool useCache = true) { // queries and returns new Rift rotation rendered in game if Rift is on
		// Results are cached per frame, so repeated calls in one frame return the first result
		// even if the transform moved in between; pass useCache false to recompute.
		if(useCache && (Time.frameCount == cachedEffectiveRotationFromFrameCount)) {
			return cachedEffectiveRotation;
		}
		Quaternion effectiveRotation = transform.rotation;
		if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == true)) {
			effectiveRotation = OVRHelper.GetCameraOrientation(riftCameraController);
		}
		// The tilt is applied in local space about the right axis, so positive degrees pitch the
		// forward vector downward.
		if(tiltForwardVectorDownByDegrees != 0) { // hack to make forward vector point down, to help navigate from ground
			effectiveRotation = effectiveRotation * Quaternion.AngleAxis(tiltForwardVectorDownByDegrees, Vector3.right);
		}
		cachedEffectiveRotation = effectiveRotation;
		cachedEffectiveRotationFromFrameCount = Time.frameCount;
		return effectiveRotation; // new Quaternion represents direction character/player is treating as forward
	}
	
	// Needed for increasing magnitude of lateral velocity vector to align with virtual drone forward direction during flight physics calcs:
	public float forwardVectorExaggerationFactor = 1;
	
	private int cachedEffectivePositionFromFrameCount = -1;
	private int cachedEffectiveRotationFromFrameCount = -1;
	private Vector3 cachedEffectivePosition;
	private Quaternion cachedEffectiveRotation;
	
	public Quaternion GetRotationOffset() { // returns new rotation of virtual character or player "body" (and virtual Rift target r.o.) according to player input
		return transform.rotation; // this is the same as LookCamera.transform.rotation since the LB is parent of LC
	}
	
	public Quaternion GetPhysicalRotation() { // returns OCEA's parent's rotation (= physical Rift rotation relative to camera rig)
		Quaternion riftRotation = Quaternion.identity;
		if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == true)) {
			// NOTE: Although similar, this is NOT equivalent to riftCameraController.eyeAnchor.rotation (sans parent)
			riftRotation = riftCameraController.transform.localRotation;
		}
		return riftRotation;
	}
	
	public Vector3 GetEffectivePosition(bool useCache = true) { // queries and returns new Rift position rendered in game if Rift is on
		if(useCache && (Time.frameCount == cachedEffectivePositionFromFrameCount)) {
			return cachedEffectivePosition;
		}
		// Falls back to this transform when the rig is absent or inactive.
		Vector3 effectivePosition = transform.position;
		if((riftCameraController != null) && (riftCameraController.gameObject.activeSelf == true)) {
			effectivePosition = riftCameraController.centerEyeAnchor.position; // return new OCE
		}
		cachedEffectivePosition = effectivePosition;
		cachedEffectivePositionFromFrameCount = Time.frameCount;
		return effectivePosition;
	}
	
	public Vector3 GetEffectiveForwardVectorInWorldSpace(bool exaggerate = false, bool useCache = true) { // get forward vector in world space:
		if(exaggerate == false) {
			return (GetEffectiveRotation(useCache) * Vector3.forward);
		} else {
			// this method forces velocity to be parallel to forward vector of drone by returning the drone's
			// forward vector PLUS a scaled vector between the current forward vector of the drone and the
			// effective forward vector:
			Vector3 rawDirection = GetEffectiveForwardVectorInWorldSpace(false, useCache);
			Vector3 baseDirection = transform.forward;
			// The factor scales the difference between view and body forward; 1 returns the view
			// direction, 0 returns the body's forward, and 2 overshoots past the view before
			// normalizing.
			Vector3 vectorAmplificationAdjustment = rawDirection - baseDirection;
			vectorAmplificationAdjustment *= forwardVectorExaggerationFactor;
			return (baseDirection + vectorAmplificationAdjustment).normalized;
		}
	}
	
	public Vector3 GetEffectiveUpVectorInWorldSpace() { // get up vector in world space:
		return (GetEffectiveRotation() * Vector3.up);
	}
	
	public Camera GetEffectiveObserver() { // Instead of calling sender.GetComponent<Camera>() in Flight Inspectors, call this instead:
		// @return [Camera] the Camera providing the observation point (left eye center Camera in stereoscopic mode)
		// doesn't matter whether CameraBase component or FlightCamera/LookCamera (on active camera) is being
		// referenced because this method checks whether Rift mode is on.
		if((riftCameraController != null) && riftCameraController.gameObject.activeSelf) {
			// Only active cameras are returned, and the first child camera in hierarchy order is
			// taken as the observer.
			Camera[] cameras = riftCameraController.GetComponentsInChildren<Camera>(); // grab the left-eye camera
			if(cameras.Length > 0) {
				return cameras[0];
			}
		} else if((nonStereoscopicCamera != null) && (nonStereoscopicCamera.gameObject.activeSelf == true)) { // using classic MMTN / single camera object:
			return nonStereoscopicCamera;
		}
		return null;
	}
	
	public void ReturnToLauncher() { // legacy method; calls OVRHelper.ReturnToLauncher()
		OVRHelper.ReturnToLauncher();
	}
	
	public float GetNeckHeight() { // returns current neck height from active OVRManager Profile
		// Reads the OVR profile directly and does not depend on whether Rift mode is active.
		return OVRManager.profile.neckHeight;
	}
	
	public void SetNeckHeight(float neckHeight) { // sets neck height on active OVRManager Profile
		OVRManager.profile.neckHeight = neckHeight;
	}

	public OVRCameraRig GetRiftCameraController() { // returns reference to OVRCameraRig
		return riftCameraController;
	}
	
	public bool startInRiftMode;
	public bool forceRiftModeOnEnable; // whether or not CameraBase forces Rift Mode to be turned on when this CameraBase is activated/enabled
	public bool resetRiftForwardOrientationWhenEnabled; // whether Rift orientation is recentered when this CameraBase is enabled
	public OVRCameraRig riftCameraController; // reference to OVR Camera Rig / stereoscopic camera prefab for VR mode
	public Camera nonStereoscopicCamera; // reference to current flat camera
	public static bool? globalRiftMode; // whether Rift mode is currently on globally; representative of whether stereoscopic camera should be active
	public float tiltForwardVectorDownByDegrees;
	public string toggleVRModeFunction = "ToggleVRMode"; // string reference to the function map entry for toggling VR mode
	private bool riftMode; // whether Rift mode is currently on (locally) for THIS CameraBase
	private FlightCamera flightCamera;
	private LookCamera lookCamera;
}
