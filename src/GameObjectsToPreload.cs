/*
 * Data-only component holding an inspector-set GameObject array and a float array.
 */
using UnityEngine;

public class GameObjectsToPreload : MonoBehaviour 
{
	public GameObject[] gameObjectsToLoad;
	public float[] gameObjectDistancesInFrontOfObserver;
}
