/*
 * Loads every asset under the Resources subfolder named by assetPath when the object starts,
 * logging each loaded name when outputDebugInfo is set.
 */
using UnityEngine;

public class LoadResources : MonoBehaviour {
	public string assetPath;
	public bool outputDebugInfo = false;

	void Start() {
		if (outputDebugInfo) {
			Debug.Log("loading 'Assets/Resources/" + assetPath + "'...");
		}
		Object[] assets = Resources.LoadAll(assetPath);
		if (outputDebugInfo) {
			if (assets != null) {
				foreach (Object asset in assets) {
					Debug.Log("loaded: " + asset.name);
				}
			} else {
				Debug.Log("nothing loaded");
			}
		}
	}
}
