/*
 * Singleton that measures frame rate and manages vsync and FPS-display settings. Start loads saved
 * settings from PlayerPrefs, detects DX9 from the command line, applies vsync through OVRHelper
 * and starts a brief vsync off-and-on cycle for a headset. LateUpdate handles the toggle keys,
 * keeps OVRHelper in step with vsyncEnabled and publishes an interval-averaged rate to the static
 * currentFrameRate.
 */
using UnityEngine;
using System.Collections;

/*
Key Game Play Attributes:
- Calculates the FPS.
*/
public class FramerateManager : Singleton<FramerateManager>
{
	/// <summary>
	/// Stays 0 until the first interval completes, then holds that interval's average.
	/// </summary>
	public static float currentFrameRate = 0;

	public string toggleVsyncFunction = "ToggleVsync";
	public bool vsyncEnabled = false;
	public bool showFramerate = true;
	public string toggleFPSFunction = "ToggleFPS";
	public float showAtScreenPercentageFromLeft = 0.9f;
	public float showAtScreenPercentageFromTop = 0.05f;

	public float nonVsyncPredictionValue = 0.021f;

	public float updateFPSIntervalInSeconds = 1.0f;

	public string decreasePredictionValueFunction = "DecreasePredictionValue";
	public string increasePredictionValueFunction = "IncreasePredictionValue";
	public bool logLowFPS = false;

	private float counter = 0.0f;
	private int frames = 0;
	private float fps = 0.0f;

	private float lastRealTimeSinceStartup = 0.0f;

	private string alwaysShowFPSKey = "alwaysShowFPS";
	private string vsyncEnabledKey = "vsyncEnabled";

	private bool isDX11Mode = false;

	/// <summary>
	/// The cycle ends with vsync on whatever vsyncEnabled says; on non-mobile builds LateUpdate
	/// then restores the setting where the rift condition allows it.
	/// </summary>
	private IEnumerator RemoveTearingAtStartup()
	{
		//Remove screen tearing at startup
		if (OVRManager.capiHmd != null && isDX11Mode)
		{
			yield return new WaitForSeconds(1.5f);
			OVRHelper.IsVsyncing = false;
			yield return new WaitForSeconds(0.5f);
			OVRHelper.IsVsyncing = true;
		}
	}

	public void Start()
	{
		if (PlayerPrefs.HasKey(alwaysShowFPSKey))
		{
			showFramerate = PlayerPrefs.GetInt(alwaysShowFPSKey, 0) == 0 ? false : true;
		}
		if (PlayerPrefs.HasKey(vsyncEnabledKey))
		{
			vsyncEnabled = PlayerPrefs.GetInt(vsyncEnabledKey, 0) == 0 ? false : true;
		}

		isDX11Mode = true;

		string[] args = System.Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++)
		{
			// Matched case-insensitively; without this argument DX11 is assumed.
			if (args[i].ToLower() == "-force-d3d9")
			{
				isDX11Mode = false;
				break;
			}
		}

		if (isDX11Mode)
			Debug.Log("Running in DX11 mode.");
		else
			Debug.Log("Running in DX9 mode.");

		OVRHelper.IsVsyncing = vsyncEnabled;

		StartCoroutine(RemoveTearingAtStartup());
	}

	public bool ShouldVsyncBeLocked()
	{
		return false;
	}

	private void LateUpdate()
	{
		if (InputHelper.WasFunctionPressed(toggleFPSFunction))
		{
			showFramerate = !showFramerate;
			PlayerPrefs.SetInt(alwaysShowFPSKey, showFramerate ? 1 : 0);
		}

		if (!Singleton<MobileBuild>.Instance.isMobileBuild &&
			(CameraBase.globalRiftMode == false || (CameraBase.globalRiftMode == true && !Singleton<FramerateManager>.Instance.ShouldVsyncBeLocked())))
		{
			if (InputHelper.WasFunctionPressed(toggleVsyncFunction))
			{
				vsyncEnabled = !vsyncEnabled;
				PlayerPrefs.SetInt(vsyncEnabledKey, vsyncEnabled ? 1 : 0);
			}

			// Checked every frame, so a change made elsewhere to OVRHelper.IsVsyncing is reverted
			// to vsyncEnabled.
			if (vsyncEnabled && !OVRHelper.IsVsyncing)
			{
				OVRHelper.IsVsyncing = true;
			}
			else if (!vsyncEnabled && OVRHelper.IsVsyncing)
			{
				OVRHelper.IsVsyncing = false;
			}
		}

		if (InputHelper.WasFunctionPressed(decreasePredictionValueFunction))
		{
			// Steps of 0.001 are floored at 0 with no upper cap; if both keys fire in one frame
			// only the decrease applies.
			nonVsyncPredictionValue = Mathf.Max(0.0f, nonVsyncPredictionValue - 0.001f);
		}
		else if (InputHelper.WasFunctionPressed(increasePredictionValueFunction))
		{
			nonVsyncPredictionValue += 0.001f;
		}

		//Update every frame:
		SetPredictionTime();

		// Real time ignores time scale. Since lastRealTimeSinceStartup starts at 0, the first
		// interval also counts startup time and reads low; for example, 61 frames over 1.02 s
		// gives about 59.8.
		counter += Time.realtimeSinceStartup - lastRealTimeSinceStartup;
		lastRealTimeSinceStartup = Time.realtimeSinceStartup;

		frames++;

		if (counter >= updateFPSIntervalInSeconds)
		{
			fps = frames / counter;
			currentFrameRate = fps;

			counter = 0;
			frames = 0;
		}

		// While logging is on this logs every frame below 59, including the 0 before the first
		// reading.
		if (logLowFPS && currentFrameRate < 59.0f)
		{
			Debug.Log("FPS: " + currentFrameRate);
		}
	}

	private void SetPredictionTime()
	{
	}

	/// <summary>
	/// Mobile builds get both settings off and others both on; vsync reaches OVRHelper only through
	/// LateUpdate, which applies it on non-mobile builds.
	/// </summary>
	public void ResetPreferences()
	{
		if (Singleton<MobileBuild>.Instance.isMobileBuild)
		{
			showFramerate = false;
		}
		else
		{
			showFramerate = true;
		}
		PlayerPrefs.SetInt(alwaysShowFPSKey, showFramerate ? 1 : 0);

		if (Singleton<MobileBuild>.Instance.isMobileBuild)
		{
			vsyncEnabled = false;
		}
		else
		{
			vsyncEnabled = true;
		}
		PlayerPrefs.SetInt(vsyncEnabledKey, vsyncEnabled ? 1 : 0);
	}
}
