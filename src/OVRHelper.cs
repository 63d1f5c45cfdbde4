/*
 * Wraps OVRManager's display, capiHmd and instance so callers can read and toggle headset settings
 * without their own null checks. Most getters return false, or a fixed default, when the object
 * they need is null, and the setters then do nothing. Each flag property reads the current bit
 * mask, sets or clears one bit and writes the whole mask back, so the other bits keep their
 * values. The extension methods read an OVRCameraRig's center eye anchor or its own transform. The
 * field-of-view helpers use only the first eye's default FOV from the HMD description.
 */
using UnityEngine;

public static class OVRHelper
{
	public static bool IsMirroring {
		get {
			if (OVRManager.display != null) {
				return OVRManager.display.mirrorMode;
			}
			
			return false;
		}
		set {
			if (OVRManager.display != null) {
				OVRManager.display.mirrorMode = value;
			}
		}
	}
	
	/// <summary>
	/// Does nothing when there is no display.
	/// </summary>
	public static void ResetOrientation() {
		if (OVRManager.display != null) {
			OVRManager.display.RecenterPose();
		}
	}

	/// <summary>
	/// Has the same effect as ResetOrientation, which it simply calls.
	/// </summary>
	public static void RecenterPose()
	{
		ResetOrientation();
	}

	/// <summary>
	/// Returns the world position of the center eye anchor, or the origin when no anchor is
	/// assigned; the rig itself must not be null.
	/// </summary>
	public static Vector3 GetCameraPosition(this OVRCameraRig riftCameraController) {
		if (riftCameraController.centerEyeAnchor != null) {
			return riftCameraController.centerEyeAnchor.position;
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Returns the rig's own transform rotation, without the eye anchor's tracked rotation.
	/// </summary>
	public static Quaternion GetOrientationOffset(this OVRCameraRig riftCameraController) {
		return riftCameraController.transform.rotation;
	}
	
	/// <summary>
	/// Unlike GetCameraPosition, this does not check centerEyeAnchor for null.
	/// </summary>
	public static Quaternion GetCameraOrientation(this OVRCameraRig riftCameraController) {
		return riftCameraController.centerEyeAnchor.rotation;
	}
	
	public static void ReturnToLauncher() {
		Application.Quit();
	}
	
	public static bool IsLowPersistenceMode {
		get {
			if (OVRManager.capiHmd == null) {
				return false;
			}
			// LowPersistence is one bit of the enabled HMD caps mask; any nonzero result of the
			// AND means it is on.
			uint currentCaps = OVRManager.capiHmd.GetEnabledCaps();
			return ((currentCaps & (uint)Ovr.HmdCaps.LowPersistence) != 0);
		}
		set {
			if (OVRManager.capiHmd != null) {
	            // Read-modify-write, so only the LowPersistence bit changes and the other enabled
	            // caps keep their values.
	            var hmdCaps = OVRManager.capiHmd.GetEnabledCaps();
				if (value) {
					hmdCaps = hmdCaps | (uint)Ovr.HmdCaps.LowPersistence; // enable LowPersistenceMode
				} else {
					hmdCaps = hmdCaps & ~(uint)Ovr.HmdCaps.LowPersistence; // disable LowPersistenceMode
				}
				OVRManager.capiHmd.SetEnabledCaps(hmdCaps);
			}
		}
	}
	
	/// <summary>
	/// Without an OVRManager instance, the getter reports false and the setter has no effect.
	/// </summary>
	public static bool IsTimeWarping {
		get {
			if (OVRManager.instance != null) {
				return OVRManager.instance.timeWarp;
			}
			return false;
		}
		set {
			if (OVRManager.instance != null) {
				OVRManager.instance.timeWarp = value;
			}
		}
	}
	
	public static bool IsTrackingPosition {
		get {
			if (OVRManager.instance != null) {
				return OVRManager.instance.usePositionTracking;
			}
			return false;
		}
		set {
			if (OVRManager.instance != null) {
				OVRManager.instance.usePositionTracking = value;
			}
		}
	}
	
	/// <summary>
	/// Vignette is one bit of the display's distortionCaps; the setter rewrites the whole mask with
	/// only that bit changed.
	/// </summary>
	public static bool IsApplyingVignette {
		get {
			if (OVRManager.display != null) {
				uint currentCaps = OVRManager.display.distortionCaps;
				return ((currentCaps & (uint)Ovr.DistortionCaps.Vignette) != 0);
			}
			
			return false;
		}
		set {
			if (OVRManager.display != null) {
				var distortionCaps = OVRManager.display.distortionCaps;
				if (value) {
					distortionCaps = distortionCaps | (uint)Ovr.DistortionCaps.Vignette; // enable vignette
				} else {
					distortionCaps = distortionCaps & ~(uint)Ovr.DistortionCaps.Vignette; // disable vignette
				}
				
				OVRManager.display.distortionCaps = distortionCaps;
			}
		}
	}

	public static bool IsUsingHQDistortion {
		get {
			if (OVRManager.display != null) {
				uint currentCaps = OVRManager.display.distortionCaps;
				return ((currentCaps & (uint)Ovr.DistortionCaps.HqDistortion) != 0);
			}
			
			return false;
		}
		set {
			if (OVRManager.display != null) {
				var distortionCaps = OVRManager.display.distortionCaps;
				if (value) {
					distortionCaps = distortionCaps | (uint)Ovr.DistortionCaps.HqDistortion; // enable
				} else {
					distortionCaps = distortionCaps & ~(uint)Ovr.DistortionCaps.HqDistortion; // disable
				}
				
				OVRManager.display.distortionCaps = distortionCaps;
			}
		}
	}

	public static bool IsUsingOverdrive {
		get {
			if (OVRManager.display != null) {
				uint currentCaps = OVRManager.display.distortionCaps;
				return ((currentCaps & (uint)Ovr.DistortionCaps.Overdrive) != 0);
			}
			
			return false;
		}
		set {
			if (OVRManager.display != null) {
				var distortionCaps = OVRManager.display.distortionCaps;
				if (value) {
					distortionCaps = distortionCaps | (uint)Ovr.DistortionCaps.Overdrive; // enable
				} else {
					distortionCaps = distortionCaps & ~(uint)Ovr.DistortionCaps.Overdrive; // disable
				}
				
				OVRManager.display.distortionCaps = distortionCaps;
			}
		}
	}
	
	public static bool IsCorrectingChromaticAberration {
		get {
			if (OVRManager.display != null) {
				uint currentCaps = OVRManager.display.distortionCaps;
				return ((currentCaps & (uint)Ovr.DistortionCaps.Chromatic) != 0);
			}
			
			return false;
		}
		set {
			if (OVRManager.display != null) {
				var distortionCaps = OVRManager.display.distortionCaps;
				if (value) {
					distortionCaps = distortionCaps | (uint)Ovr.DistortionCaps.Chromatic; // enable
				} else {
					distortionCaps = distortionCaps & ~(uint)Ovr.DistortionCaps.Chromatic; // disable
				}
				
				OVRManager.display.distortionCaps = distortionCaps;
			}
		}
	}

	/// <summary>
	/// Inverted flag: the mask holds a NoVSync bit, so vsync counts as on when that bit is clear.
	/// Setting true clears the bit and setting false sets it. With no HMD the getter reports false.
	/// </summary>
	public static bool IsVsyncing {
		get {
			if (OVRManager.capiHmd != null) {
				uint currentCaps = OVRManager.capiHmd.GetEnabledCaps();
				return ((currentCaps & (uint)Ovr.HmdCaps.NoVSync) == 0);
			}
			
			return false;
		}
		set {
			if (OVRManager.capiHmd != null) {
				var hmdCaps = OVRManager.capiHmd.GetEnabledCaps();
				if (value) {
					hmdCaps = hmdCaps & ~(uint)Ovr.HmdCaps.NoVSync; // disable
				} else {
					hmdCaps = hmdCaps | (uint)Ovr.HmdCaps.NoVSync; // enable
				}
				OVRManager.capiHmd.SetEnabledCaps(hmdCaps);
			}
		}
	}

	/// <summary>
	/// Reports false when there is no display.
	/// </summary>
	public static bool IsHMDPresent() {
		if (OVRManager.display != null) {
			return OVRManager.display.isPresent;
		}
		
		return false;
	}
	
	/// <summary>
	/// Makes the vertical FOV symmetric by taking the larger of the up and down tangents. It then
	/// adds the two arctangents and converts radians to degrees, since 57.29578 is about 180/π. For
	/// example, UpTan 1 and DownTan 0.8 both become 1, giving 45 + 45 = 90 degrees. Falls back to
	/// 90 with no HMD.
	/// </summary>
	public static float GetIdealVFOV() {
		if (OVRManager.capiHmd != null) {
			var hmdDesc = OVRManager.capiHmd.GetDesc();
    		var fovPort = hmdDesc.DefaultEyeFov[0];
			fovPort.LeftTan = fovPort.RightTan = Mathf.Max(fovPort.LeftTan, fovPort.RightTan);
			fovPort.UpTan = fovPort.DownTan = Mathf.Max(fovPort.UpTan, fovPort.DownTan);
			return 57.29578f * (Mathf.Atan(fovPort.UpTan) + Mathf.Atan(fovPort.DownTan));	
		}
		
		return 90f;
	}

	
	/// <summary>
	/// Averages the horizontal and vertical ratios of panel resolution to the first eye's FOV in
	/// degrees. For example, width 1920 over fovX 100 gives 19.2, and height 1080 over fovY 100
	/// gives 10.8, for a result of 15. Returns 1 with no HMD.
	/// </summary>
	public static float GetPixelsPerDegree() {
		if (OVRManager.capiHmd != null) {
			var hmdDesc = OVRManager.capiHmd.GetDesc();
			var fovPort = hmdDesc.DefaultEyeFov[0];
			float fovX = 57.29578f * (Mathf.Atan(fovPort.LeftTan) + Mathf.Atan(fovPort.RightTan));
			float fovY = 57.29578f * (Mathf.Atan(fovPort.UpTan) + Mathf.Atan(fovPort.DownTan));
            float resX = hmdDesc.Resolution.w / fovX;
            float resY = hmdDesc.Resolution.h / fovY;
            return (resX + resY) * 0.5f;
		}
		
		return 1f;
	}
}
