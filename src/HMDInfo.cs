/*
 * Singleton answering headset questions. LateUpdate polls until a headset is present, then caches
 * its pixels per degree once in currentPPD and sets isInitialized. The type checks read the
 * headset description on every call and return false when no headset is present.
 */
using UnityEngine;

/*
This is a utility script for accessing HMD info conveniently from other scripts.
*/
public class HMDInfo : Singleton<HMDInfo>
{
	[HideInInspector]
	public bool isInitialized = false;
	[HideInInspector]
	public float currentPPD = 8.0f; //Default to approximating PixelsPerDegree for OVR Rev 3

	private void LateUpdate()
	{
		if (!isInitialized && OVRHelper.IsHMDPresent())
		{
			currentPPD = OVRHelper.GetPixelsPerDegree();
			isInitialized = true;
		}
	}

	public bool IsDK2OrNewer()
	{
		if (OVRHelper.IsHMDPresent())
		{
			return !(OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.DK1 || OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.DKHD);
		}

		return false;
	}

	public bool IsDK1()
	{
		if (OVRHelper.IsHMDPresent())
		{
			return OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.DK1;
		}

		return false;
	}

	public bool Is1080p()
	{
		if (OVRHelper.IsHMDPresent())
		{
			return OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.DK2 || OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.DKHD;
		}

		return false;
	}

	public bool IsHigherThan1080p()
	{
		if (OVRHelper.IsHMDPresent())
		{
			// Before the cached reading arrives, the 8.0 default fails the 14 test, so only type
			// Other passes.
			return currentPPD > 14.0f || OVRManager.capiHmd.GetDesc().Type == Ovr.HmdType.Other;
		}

		return false;
	}
}
