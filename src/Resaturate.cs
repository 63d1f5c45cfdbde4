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
			foreach (var colorCorrectionCurve in colorCorrectionCurves)
			{
				colorCorrectionCurve.saturation = Mathf.Clamp(colorCorrectionCurve.saturation+satDelta, 0f, maxSaturation);

				if (colorCorrectionCurve.saturation >= maxSaturation)
				{
					// The component disables itself as soon as any one curve reaches the maximum,
					// even if others are still lower.
					this.enabled = false;
				}
			}
		}
	}
}
