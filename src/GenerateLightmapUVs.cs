/*
 * Runs in the editor too; Update reads the generateNow inspector flag each frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GenerateLightmapUVs : MonoBehaviour
{
	public bool generateNow = false;

	private void Update()
	{
		if (generateNow)
		{
		}
	}
}
