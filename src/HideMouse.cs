/*
 * Hides and locks the system cursor once, when the component starts.
 */
using UnityEngine;

public class HideMouse : MonoBehaviour
{
	private void Start()
	{
		Screen.showCursor = false;
		Screen.lockCursor = true;
	}
}
