/*
 * Spins its transform every frame around rotationAxis by rotationSpeed times the TimeController's
 * delta time. The rotation uses local space when originalBehavior is set and world space
 * otherwise.
 */
using UnityEngine;

public class RotatingSelf : MonoBehaviour
{
	public bool useManagedTime;
	public bool rotateAroundRandomAxis;
	public float rotationSpeed = 1f;
	public Vector3 rotationAxis = Vector3.up;
	public bool originalBehavior = true;

	// Use this for initialization
	void Start ()
	{
		if (rotateAroundRandomAxis)
		{
			// Uses the Euler angles of a random rotation directly as the axis vector.
			rotationAxis = UnityEngine.Random.rotation.eulerAngles;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (originalBehavior)
		{
			transform.RotateAroundLocal(rotationAxis, rotationSpeed * Singleton<TimeController>.Instance.GetDeltaTime(useManagedTime));
		}
		else
		{
			transform.Rotate(rotationAxis, rotationSpeed * Singleton<TimeController>.Instance.GetDeltaTime(useManagedTime), Space.World);
		}
	}
}
