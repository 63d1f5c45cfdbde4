/*
 * Holds per-language text assets, matched to supported languages by array index.
 */
using UnityEngine;

public class LanguageBundle : MonoBehaviour {
	public TextAsset[] languageTexts;
	public TextAsset[] mobileOverlays;
}
