/*
 * Recenters the headset pose through OVRHelper whenever the named input function is pressed.
 * Optionally it also recenters once at startup, after resetAfterFrameCount Updates.
 */
using UnityEngine;

public class ResetOrientation : MonoBehaviour
{
	public string resetOrientationFunction = "ResetOrientation";
	public bool resetAtStartup = false;
	/// <summary>
	/// With the default of 1, the startup reset happens on the first Update; 0 or less behaves the
	/// same way.
	/// </summary>
	public int resetAfterFrameCount = 1;
	private int framesElapsed = 0;
	private bool hasAlreadyResetOrientation = false;
	
	// Update is called once per frame
	private void Update ()
	{
		if (InputHelper.WasFunctionPressed(resetOrientationFunction))
		{
			OVRHelper.ResetOrientation();
		}
		
		if (resetAtStartup && !hasAlreadyResetOrientation)
		{
			framesElapsed++;
			
			if (framesElapsed >= resetAfterFrameCount)
			{
				OVRHelper.ResetOrientation();
				hasAlreadyResetOrientation = true;
				
				Debug.Log("Orientation reset at startup");
			}
		}
	}
}
