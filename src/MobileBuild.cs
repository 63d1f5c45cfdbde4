/*
 * Switches two groups of input bindings at start: the first group is enabled only on a mobile
 * build, the second only on other builds.
 */
using UnityEngine;

public class MobileBuild : Singleton<MobileBuild>
{
	public bool isMobileBuild = false;
	public InputBindings[] inputBindingsToEnableForMobile = null;
	public InputBindings[] inputBindingsToDisableForMobile = null;
	
	
	private void Start()
	{
		for(int i = 0; i < inputBindingsToEnableForMobile.Length; ++i)
		{
			inputBindingsToEnableForMobile[i].enabled = isMobileBuild;
		}
		for(int i = 0; i < inputBindingsToDisableForMobile.Length; ++i)
		{
			inputBindingsToDisableForMobile[i].enabled = !isMobileBuild;
		}
	}
}
