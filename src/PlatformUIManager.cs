/*
 * Each frame, unless platformUIInProgress is set, polls two named input functions and calls
 * LaunchPlatformUI or ConfirmQuit; the launch check wins if both fire in the same frame.
 * ConfirmQuit quits the application only when the MobileBuild singleton is absent or reports a
 * non-mobile build. OnApplicationFocus clears the flag.
 */
using UnityEngine;

public class PlatformUIManager : Singleton<PlatformUIManager>
{
	public string showConfirmQuitFunction = "ConfirmQuit";
	public string launchPlatformUIFunction = "LaunchPlatformUI";
	/// <summary>
	/// Static, so it is shared by every instance; while it is true, Update ignores both inputs.
	/// </summary>
	public static bool platformUIInProgress = false;
		
	// Update is called once per frame
	void Update ()
	{
		if (!platformUIInProgress)
		{
			if (InputHelper.WasFunctionPressed(launchPlatformUIFunction))
			{
				LaunchPlatformUI();
			}
			else
			if (InputHelper.WasFunctionPressed(showConfirmQuitFunction))
			{
				ConfirmQuit();
			}
		}
	}

	public void LaunchPlatformUI()
	{
		if (Singleton<MobileBuild>.Instance != null &&
		    Singleton<MobileBuild>.Instance.isMobileBuild)
		{
		}
		
	}

    public void ConfirmQuit()
	{
		if (Singleton<MobileBuild>.Instance != null &&
		    Singleton<MobileBuild>.Instance.isMobileBuild)
		{
		}
		else
		{
			Application.Quit();
		}
	}
	
	void OnApplicationFocus()
	{
		platformUIInProgress = false;
	}
}
