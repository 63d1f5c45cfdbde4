using UnityEngine;

/// <summary>
/// Reparents the object and sets its active state when play starts.
/// </summary>
public class StaticGeometry : MonoBehaviour
{
	public Transform intendedParent;
	public bool initiallyActive = true;

	// Use this for initialization
	void Start ()
	{
		// restore the original parent of the static mesh
		// (it was doing slow transform-updates at runtime when it wasn't meant to)
		transform.parent = intendedParent;
		gameObject.SetActive(initiallyActive);
	}
}
