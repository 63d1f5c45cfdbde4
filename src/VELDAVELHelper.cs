using UnityEngine;

public static class VELDAVELHelper
{
	/// <summary>
	/// True when a and b differ by no more than threshold.
	/// </summary>
	public static bool Approximately(float a, float b, float threshold)
	{
		return Mathf.Abs(a - b) <= threshold;
	}
}
