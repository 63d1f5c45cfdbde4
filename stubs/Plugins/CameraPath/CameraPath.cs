// Stand-in for the Camera Path plug-in: a small working replacement. While playing, the animator moves its
// target along cubic Bezier segments through the control points, at the game's TimeController pace.
using UnityEngine;

public class CameraPathBezierControlPoint : MonoBehaviour
{
}

public class CameraPathBezier : MonoBehaviour
{
	public CameraPathBezierControlPoint[] controlPoints;

	// The point at percentage 0..1 of the way, each segment an equal share; handles come from the neighbouring points.
	internal Vector3 GetPathPosition(float percentage)
	{
		int count = controlPoints.Length;
		if (count == 0)
		{
			return transform.position;
		}
		if (count == 1)
		{
			return controlPoints[0].transform.position;
		}
		float along = Mathf.Clamp01(percentage) * (count - 1);
		int segment = Mathf.Min((int)along, count - 2);
		float t = along - segment;
		Vector3 start = controlPoints[segment].transform.position;
		Vector3 end = controlPoints[segment + 1].transform.position;
		Vector3 before = controlPoints[Mathf.Max(segment - 1, 0)].transform.position;
		Vector3 after = controlPoints[Mathf.Min(segment + 2, count - 1)].transform.position;
		Vector3 handleOut = start + (end - before) / 6f;
		Vector3 handleIn = end - (after - start) / 6f;
		float u = 1f - t;
		return start * (u * u * u) + handleOut * (3f * u * u * t) + handleIn * (3f * u * t * t) + end * (t * t * t);
	}
}

public class CameraPathBezierAnimator : MonoBehaviour
{
	public Transform animationTarget;
	public float pathTime = 10f;
	public float percentage;
	public bool isPlaying;

	public void Play()
	{
		percentage = 0f;
		isPlaying = true;
		PlaceTarget();
	}

	private void Update()
	{
		if (isPlaying)
		{
			percentage += Time.deltaTime * Singleton<TimeController>.Instance.TimeMultiplier / pathTime;
			if (percentage >= 1f)
			{
				percentage = 1f;
				isPlaying = false;
			}
			PlaceTarget();
		}
	}

	private void PlaceTarget()
	{
		CameraPathBezier bezier = GetComponent<CameraPathBezier>();
		if (animationTarget != null && bezier != null)
		{
			animationTarget.position = bezier.GetPathPosition(percentage);
		}
	}
}
