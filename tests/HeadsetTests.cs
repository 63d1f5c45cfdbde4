/*
 * Checks headset components against OVRManager and OVRHelper state. The areas covered are settings
 * restored from and saved to PlayerPrefs, body and seat cycling, headset type queries, the
 * collision warning, tracking-loss blur, recentring and stereo separation. The constructor builds
 * one player: a CameraBase set to start in rift mode, with an OVRCameraRig parented under it and
 * assigned as its controller, plus the TimeController and the OVRManager that every test reads.
 * Rift mode is static, so it is cleared both before and after each test.
 */
using UnityEngine;
using Xunit;

// Headset settings, recentring and stereo separation on the stand-in Rift.
public class HeadsetTests : SceneTest
{
	private readonly OVRManager manager;
	private readonly CameraBase cameraBase;
	private readonly OVRCameraRig rig;

	public HeadsetTests()
	{
		CameraBase.globalRiftMode = null;
		Add<TimeController>("Time");
		manager = Add<OVRManager>("OVR");
		cameraBase = Add<CameraBase>("Player");
		cameraBase.startInRiftMode = true;
		rig = Add<OVRCameraRig>("Rig");
		rig.transform.parent = cameraBase.transform;
		cameraBase.riftCameraController = rig;
	}

	public override void Dispose()
	{
		CameraBase.globalRiftMode = null;
		base.Dispose();
	}

	/// <summary>
	/// Returns true when the cap's bit is set in the headset's enabled-caps mask.
	/// </summary>
	private static bool HasCap(Ovr.HmdCaps cap)
	{
		return (OVRManager.capiHmd.GetEnabledCaps() & (uint)cap) != 0;
	}

	[Fact]
	public void SettingsAreRestoredPushedToggledAndSaved()
	{
		// These values are saved before Start so the settings manager restores them: mirroring off
		// and vignette on, while the other settings take their initial values.
		PlayerPrefs.SetInt("mirroringEnabled", 0);
		PlayerPrefs.SetInt("vignetteEnabled", 1);
		Bind("ToggleLowPersistence", KeyCode.L, "ToggleMirroring", KeyCode.M, "ToggleTimeWarp", KeyCode.T,
			"TogglePositionalTracking", KeyCode.P, "ToggleVignette", KeyCode.V, "ToggleHQDistortion", KeyCode.H,
			"ToggleOverdrive", KeyCode.O, "CycleBodyAndSeat", KeyCode.B);
		DK2SettingsManager settings = Add<DK2SettingsManager>("Settings");
		GameObject body = Add<Transform>("Body").gameObject;
		GameObject seat = Add<Transform>("Seat").gameObject;
		settings.bodyObjects = new GameObject[] { body };
		settings.seatObjects = new GameObject[] { seat };
		settings.initiallyUsingHQDistortion = true;
		settings.objectToActivateWhileTimeWarpIsOn = Add<Transform>("TimeWarpSign").gameObject;
		Start();
		Frames(2);
		Assert.False(OVRHelper.IsMirroring);
		Assert.True(OVRHelper.IsApplyingVignette);
		Assert.True(OVRHelper.IsLowPersistenceMode);
		Assert.True(OVRHelper.IsUsingHQDistortion);
		Assert.False(OVRHelper.IsUsingOverdrive);
		Assert.True(manager.timeWarp && manager.usePositionTracking);
		Assert.True(settings.objectToActivateWhileTimeWarpIsOn.activeSelf);

		// One press per toggle flips each setting, and the low persistence and overdrive choices
		// are also written to PlayerPrefs.
		foreach (KeyCode key in new KeyCode[] { KeyCode.L, KeyCode.M, KeyCode.T, KeyCode.P, KeyCode.V, KeyCode.H, KeyCode.O })
		{
			Press(key);
		}
		Assert.False(HasCap(Ovr.HmdCaps.LowPersistence));
		Assert.True(OVRManager.display.mirrorMode);
		Assert.False(manager.timeWarp);
		Assert.False(manager.usePositionTracking);
		Assert.False(OVRHelper.IsApplyingVignette);
		Assert.False(OVRHelper.IsUsingHQDistortion);
		Assert.True(OVRHelper.IsUsingOverdrive);
		Assert.Equal(0, PlayerPrefs.GetInt("lowPersistenceEnabled"));
		Assert.Equal(1, PlayerPrefs.GetInt("overdriveEnabled"));
		// The time-warp sign follows the setting one frame later.
		Frames(1);
		Assert.False(settings.objectToActivateWhileTimeWarpIsOn.activeSelf);

		// The first press hides the body and shows the seat, the second hides the seat and saves
		// mode 2, and the third shows both again. A frame separates each press.
		Press(KeyCode.B);
		Assert.False(body.activeSelf);
		Assert.True(seat.activeSelf);
		Frames(1);
		Press(KeyCode.B);
		Assert.False(seat.activeSelf);
		Assert.Equal(2, PlayerPrefs.GetInt("bodySeatMode"));
		Frames(1);
		Press(KeyCode.B);
		Assert.True(body.activeSelf && seat.activeSelf);

		// ResetPreferences returns to the defaults: low persistence, mirroring, time warp and HQ
		// distortion on, overdrive off, and positional tracking saved as on.
		settings.ResetPreferences();
		Assert.True(OVRHelper.IsLowPersistenceMode && OVRHelper.IsMirroring && manager.timeWarp && OVRHelper.IsUsingHQDistortion);
		Assert.False(OVRHelper.IsUsingOverdrive);
		Assert.Equal(1, PlayerPrefs.GetInt("positionalTrackingEnabled"));
	}

	[Fact]
	public void SavedBodyModeAndDK2OnlyObjectsFollowTheHeadset()
	{
		// Saved mode 1 is expected to hide the body objects at startup.
		PlayerPrefs.SetInt("bodySeatMode", 1);
		DK2SettingsManager settings = Add<DK2SettingsManager>("Settings");
		GameObject body = Add<Transform>("Body").gameObject;
		GameObject dk2Only = Add<Transform>("DK2Only").gameObject;
		settings.bodyObjects = new GameObject[] { body };
		// The null slot checks that empty entries in the DK2-only list are passed over without
		// error.
		settings.objectsToActivateOnlyForDK2AndLater = new GameObject[] { null, dk2Only };
		Start();
		OVRManager.capiHmd.type = Ovr.HmdType.DK1;
		Frames(1);
		Assert.False(body.activeSelf);
		Assert.False(dk2Only.activeSelf);
		HMDInfo info = Singleton<HMDInfo>.Instance;
		Assert.True(info.IsDK1());
		Assert.False(info.IsDK2OrNewer());
		Assert.False(info.Is1080p());
		// HMDInfo reads the headset type on every query, so a change takes effect without a frame.
		// DK2 counts as 1080p and DK2 or newer, while Other, unlike DK2, counts as higher than
		// 1080p.
		OVRManager.capiHmd.type = Ovr.HmdType.DK2;
		Assert.True(info.Is1080p() && info.IsDK2OrNewer());
		Frames(1);
		Assert.True(info.isInitialized);
		Assert.Equal(OVRHelper.GetPixelsPerDegree(), info.currentPPD);
		Assert.False(info.IsHigherThan1080p());
		OVRManager.capiHmd.type = Ovr.HmdType.Other;
		Assert.True(info.IsHigherThan1080p());
		// This is 2·atan(1.5) in degrees, about 112.62°.
		Assert.Equal(2f * Mathf.Atan(1.5f) * Mathf.Rad2Deg, OVRHelper.GetIdealVFOV(), 2);
	}

	[Fact]
	public void CollisionWarningStepsOnTheCheckedLayersOnly()
	{
		DK2SettingsManager settings = Add<DK2SettingsManager>("Settings");
		settings.cameraBase = cameraBase;
		// The mask 1 << 8 = 256 selects layer 8 alone, so the box on the default layer is ignored
		// until it is moved to layer 8.
		settings.layersToCheck = 1 << 8;
		settings.collisionWarningRenderer = Add<MeshRenderer>("Warning");
		settings.collisionWarningRenderer.sharedMaterial = new Material((Shader)null);
		SphereCollider wall = Add<SphereCollider>("Wall");
		wall.radius = 0f;
		wall.transform.position = new Vector3(0, 0, 0.12f);
		wall.gameObject.layer = 8;
		BoxCollider ignored = Add<BoxCollider>("Ignored");
		ignored.size = new Vector3(0.1f, 0.1f, 0.1f);
		Start();
		Frames(2);
		// The zero-radius wall alone gives opacity 0.5 and adding the box gives 1. With both gone,
		// opacity drops to 0 and the renderer is switched off.
		Assert.Equal(0.5f, settings.collisionWarningRenderer.sharedMaterial.GetFloat("_Opacity"));
		Assert.True(settings.collisionWarningRenderer.enabled);
		ignored.gameObject.layer = 8;
		Frames(1);
		Assert.Equal(1f, settings.collisionWarningRenderer.sharedMaterial.GetFloat("_Opacity"));
		ignored.enabled = false;
		wall.gameObject.SetActive(false);
		Frames(1);
		Assert.Equal(0f, settings.collisionWarningRenderer.sharedMaterial.GetFloat("_Opacity"));
		Assert.False(settings.collisionWarningRenderer.enabled);
	}

	[Fact]
	public void TrackingLossBlurEasesToSixWhilePositionIsUntracked()
	{
		DK2SettingsManager settings = Add<DK2SettingsManager>("Settings");
		Blur blur = Add<Blur>("Blur");
		settings.trackingLossBlurEffects = new Blur[] { blur };
		Start();
		Frames(1);
		// Losing positional tracking eases the blur up: partway after three frames, then 6 after a
		// further second. Regaining tracking eases it back to 0 and disables the blur.
		OVRManager.capiHmd.positionTracked = false;
		Frames(3);
		Assert.InRange(blur.blurSize, 0.5f, 5.9f);
		Seconds(1);
		Assert.Equal(6f, blur.blurSize);
		Assert.True(blur.enabled);
		OVRManager.capiHmd.positionTracked = true;
		Seconds(1);
		Assert.Equal(0f, blur.blurSize);
		Assert.False(blur.enabled);
	}

	[Fact]
	public void RecentringByFunctionAndOnceAtStartup()
	{
		Bind("ResetOrientation", KeyCode.R);
		ResetOrientation reset = Add<ResetOrientation>("Reset");
		reset.resetAtStartup = true;
		reset.resetAfterFrameCount = 3;
		Start();
		// The anchor is rotated after Start so the startup reset has something to undo, and that
		// reset is expected on the third frame, not before.
		rig.centerEyeAnchor.localRotation = Quaternion.Euler(0, 50, 0);
		Frames(2);
		Assert.NotEqual(Quaternion.identity, rig.centerEyeAnchor.localRotation);
		Frames(1);
		Assert.Equal(Quaternion.identity, rig.centerEyeAnchor.localRotation);
		Assert.Contains("Orientation reset at startup", TakeLog());
		rig.centerEyeAnchor.localPosition = Vector3.one;
		// The bound ResetOrientation function also recentres position, with no frame needed.
		Press(KeyCode.R);
		Assert.Equal(Vector3.zero, rig.centerEyeAnchor.localPosition);
	}

	[Fact]
	public void StereoSeparationAndTheMonoscopicFade()
	{
		Bind("IncreaseICDScale", KeyCode.I, "DecreaseICDScale", KeyCode.K, "ResetICDScale", KeyCode.O, "ToggleMonoscopicDisplayMode", KeyCode.M);
		ICDManager icd = Add<ICDManager>("ICD");
		icd.transitionObject = Add<MeshRenderer>("Fade").gameObject;
		icd.transitionObject.SetActive(false);
		cameraBase.transform.position = new Vector3(0, 2, 0);
		Start();
		Frames(1);
		Assert.True(icd.transitionObject.activeSelf);
		MeshRenderer fade = icd.transitionObject.GetComponent<MeshRenderer>();
		Assert.False(fade.enabled);
		// One increase raises the target by 0.25 from 1, and the scale eases toward it over time
		// rather than jumping.
		Press(KeyCode.I);
		Seconds(0.2f);
		Assert.InRange(icd.CurrentICDScale, 1.01f, 1.24f);
		Seconds(3);
		Assert.Equal(1.25f, icd.CurrentICDScale);
		// At that step, six decreases would pass below zero, yet the scale is expected to settle
		// at 0. Reset then brings it back to 1.
		for (int i = 0; i < 6; i++)
		{
			Press(KeyCode.K);
			Frames(1);
		}
		Seconds(4);
		Assert.Equal(0f, icd.CurrentICDScale);
		Press(KeyCode.O);
		Seconds(4);
		Assert.Equal(1f, icd.CurrentICDScale);

		// Entering monoscopic mode fades through black. The fade object stays active, but its
		// renderer is enabled only during the fade, placed at the player's position. About 1 s in,
		// the mode switches and separation is 0; after a further 1.1 s the fade is off at opacity
		// 0.
		Press(KeyCode.M);
		Seconds(0.5f);
		Assert.True(fade.enabled);
		Assert.InRange(fade.material.GetFloat("_Opacity"), 0.45f, 0.6f);
		Assert.Equal(Color.black, fade.material.GetColor("_Color"));
		Assert.Equal(new Vector3(0, 2, 0), icd.transitionObject.transform.position);
		Seconds(0.55f);
		Assert.True(icd.monoscopicDisplayMode);
		Assert.Equal(0f, icd.CurrentICDScale);
		Seconds(1.1f);
		Assert.False(fade.enabled);
		Assert.Equal(0f, fade.material.GetFloat("_Opacity"));

		// A target set while monoscopic is kept: leaving the mode brings the scale to 0.5, not to
		// the value it had before entering.
		Press(KeyCode.I);
		icd.SetTargetICDScale(0.5f);
		Frames(1);
		Press(KeyCode.M);
		Seconds(1.1f);
		Assert.False(icd.monoscopicDisplayMode);
		Assert.Equal(0.5f, icd.CurrentICDScale);
	}
}
