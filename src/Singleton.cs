using UnityEngine;

/// <summary>
/// Base of the game's managers. Instance is the scene's T, found once and kept until it is destroyed;
/// where the scene has none, a new GameObject named after T gets one.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return instance;
		}
	}
}
