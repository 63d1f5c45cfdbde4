// Stand-in for the Unity image effects ColorCorrectionCurves and Blur: renderers, not rebuilt; they hold their values.
using UnityEngine;

public class ColorCorrectionCurves : MonoBehaviour
{
	public float saturation = 1f;
}

public class Blur : MonoBehaviour
{
	public float blurSize;
}
