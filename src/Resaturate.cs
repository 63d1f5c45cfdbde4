using UnityEngine;

/// <summary>
/// Raises saturation linearly on every curve from its current value to maxSaturation after an
/// initial delay.
/// </summary>
public class Resaturate : MonoBehaviour
{
	public ColorCorrectionCurves[] colorCorrectionCurves;
	public float delayBeforeResaturating = 0f;
	private float timeRemainingUntilResaturation = 0f;
	public float resaturationDurationInSeconds = 5f;
	public float maxSaturation = 1.0f;

	// Use this for initialization
	private void Start ()
	{
		timeRemainingUntilResaturation = delayBeforeResaturating;
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if (timeRemainingUntilResaturation > 0f)
		{
			timeRemainingUntilResaturation -= Time.deltaTime;
		}
		else
		{
			// Rate per second is maxSaturation / duration: with 1 over 5 s, saturation rises 0.2
			// each second.
			float satDelta = Time.deltaTime * (maxSaturation/resaturationDurationInSeconds);
			bool allAtMaxSaturation = true;
			foreach (var colorCorrectionCurve in colorCorrectionCurves)
			{
				colorCorrectionCurve.saturation = Mathf.Clamp(colorCorrectionCurve.saturation+satDelta, 0f, maxSaturation);

				if (colorCorrectionCurve.saturation < maxSaturation)
				{
					allAtMaxSaturation = false;
				}
			}

			// The component disables itself once every curve has reached the maximum.
			if (allAtMaxSaturation)
			{
				this.enabled = false;
			}
		}
	}
}
