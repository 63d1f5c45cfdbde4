/*
 * Loads, selects and serves the game's localized text. Start copies text assets from a scene
 * LanguageBundle into the supportedLanguages entries, initializes each one, and picks the current
 * index from saved prefs or the system language. It then either downloads a cached asset bundle
 * with newer text or goes straight to applying loose translation files from the data folder.
 * Getters read strings and font settings through currentLanguageIndex or defaultLanguageIndex.
 * LanguageUpdatedEvent passes the current language name whenever the languages are reloaded or the
 * index changes between frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/*  LanguageManager works with Language to display specified in-game text strings
 */

public class LanguageManager : Singleton<LanguageManager>
{
	public delegate void LanguageUpdatedHandler(string languageName);
	/// <summary>
	/// Raised from ReloadLanguages on every call and from Update when the index differs from the
	/// previous frame's, so one reload can produce two notifications.
	/// </summary>
	public static event LanguageUpdatedHandler LanguageUpdatedEvent;
	
	public Language[] supportedLanguages;
	/// <summary>
	/// Index into supportedLanguages; ReloadLanguages overwrites it from prefs or the system
	/// language, and OnApplicationQuit saves it.
	/// </summary>
	public int currentLanguageIndex = 0;
	/// <summary>
	/// Second lookup for GetTextByID when the current language lacks an ID, and the target of every
	/// useDefaultLanguage getter.
	/// </summary>
	public int defaultLanguageIndex = 0;

	/// <summary>
	/// The download path runs only when this is set and both URLs are non-empty; otherwise local
	/// translations load immediately.
	/// </summary>
	public bool retrieveExternalLanguagePack = true;
	public string latestTextDescriptorURL = string.Empty;
	public string latestTextURL = string.Empty;
	
	public bool showDebugInfo = false;
	public bool showAllUnusedTextStringIDs = false;

	/// <summary>
	/// When set, files for indices 1 to 11 are written laid out like index 0's text file.
	/// </summary>
	public bool outputFormattedNonEnglishFiles = false;

	/// <summary>
	/// Starts at -1, so the first Update sees a change and raises the event once if there is a
	/// subscriber.
	/// </summary>
	private int previousLanguageIndex = -1;
	private string languageKey = "language";

	private GameObject languageBundleObject;

	/// <summary>
	/// ReloadLanguages must run first so every Language has its dictionary before downloaded text
	/// or local overrides replace it.
	/// </summary>
	void Start() {
		hideFlags = HideFlags.None;		// we want the components to save as we switch languages in between Play sessions

		// look for a language bundle to load as a defaul set of strings
		GameObject defaultLanguageBundleObject = GameObject.Find("DefaultLanguageBundle");
		
		if (defaultLanguageBundleObject != null) {
			// If the object lacks a LanguageBundle component this is null, and ReloadLanguages
			// then just initializes the existing assets.
			LanguageBundle languageBundle = defaultLanguageBundleObject.GetComponent<LanguageBundle>();

			// reload the supported languages based on the contents of the language bundle
			ReloadLanguages ( languageBundle );
		} else {
			// if there's no bundle to load, just initialize what we already got from the settings object
			ReloadLanguages ( null );
		}

		// Both branches end in LoadLocalTranslations, so local files are always applied last.
		if ( retrieveExternalLanguagePack && !string.IsNullOrEmpty ( latestTextDescriptorURL ) && !string.IsNullOrEmpty ( latestTextURL ) ) {
			StartCoroutine(CheckForUpdate());
		} else {
			LoadLocalTranslations();
		}
	}

	/// <summary>
	/// Coroutine that asks the descriptor URL for a newer version, then always fetches the bundle
	/// through Unity's cache keyed by latestVersion. An unchanged version number lets
	/// LoadFromCacheOrDownload reuse the cached copy.
	/// </summary>
	private IEnumerator CheckForUpdate () {
		GameObject languageBundleObject = null;
		int currentVersion = PlayerPrefs.GetInt ( "langpackversion", 0 );
		if (showDebugInfo) {
			Debug.Log ( "currentVersion: " + currentVersion );
		}
		
		int latestVersion = currentVersion;
		int updateSizeInKB = 0;
		
		// Builds the bundle file name from the base URL, e.g. ".../text" becomes
		// ".../text_standalone.unity3d".
		latestTextURL += "_standalone";
		
		latestTextURL += ".unity3d";
		
		string updateInfo = string.Empty;
		
		// The descriptor is fetched only on LAN reachability; on carrier data or with no network
		// the download below is attempted with the stored version.
		if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
			using ( WWW languageBundleUpdateChecker = new WWW ( latestTextDescriptorURL ) ) {
				yield return languageBundleUpdateChecker;
				if (string.IsNullOrEmpty(languageBundleUpdateChecker.error)) {
					updateInfo = languageBundleUpdateChecker.text;
				} else {
					Debug.LogWarning ( "Could not check for update: " + languageBundleUpdateChecker.error );
				}
			}

			if ( !string.IsNullOrEmpty ( updateInfo ) ) {
				if (showDebugInfo) {
					Debug.Log ( "Update info: " + updateInfo );
				}
				// The descriptor is "version|sizeKB", e.g. "7|120" with stored version 5 sets
				// latestVersion to 7 and logs 120KB. Fewer than two tokens or a non-numeric
				// version keeps the stored one.
				string[] tokens = updateInfo.Split('|');
				// Only a newer version replaces the stored one as the version to fetch.
				if ( tokens.Length >= 2 ) {
					int reportedVersion;
					if ( int.TryParse ( tokens[ 0 ], out reportedVersion ) ) {
						if ( reportedVersion > currentVersion ) {
							latestVersion = reportedVersion;
							if ( int.TryParse ( tokens[ 1 ], out updateSizeInKB ) ) {
								Debug.Log ( "Language bundle update pending (" + updateSizeInKB + "KB)" );
							}
						} else {
							Debug.Log ( "Language bundle is up to date." );
						}
					}
				}
			}
		} else {
			if ( showDebugInfo ) {
				Debug.Log ( "No LAN, pulling up current language bundle" );
			}
		}
		
		if (showDebugInfo) {
			Debug.Log ( "Waiting for Caching system to be ready..." );
		}
		
		// LoadFromCacheOrDownload needs the cache ready, so this waits one frame at a time.
		while (!Caching.ready) {
			yield return null;
		}
		
		if (showDebugInfo) {
			Debug.Log("Starting download of version " + latestVersion + " from " + latestTextURL + "...");
		}

		using (WWW languageBundleUpdateDownloader = WWW.LoadFromCacheOrDownload ( latestTextURL, latestVersion ) ) {
			yield return languageBundleUpdateDownloader;
			if (string.IsNullOrEmpty(languageBundleUpdateDownloader.error)) {
				if (showDebugInfo) {
					Debug.Log ( "Finished downloading update." );
				}

				// The version is recorded as soon as the download succeeds, before the bundle
				// contents are checked.
				PlayerPrefs.SetInt ( "langpackversion", latestVersion );

				AssetBundle languageAssetBundle = languageBundleUpdateDownloader.assetBundle;
				if ( languageAssetBundle != null ) {
					// The bundle's main asset is expected to be a GameObject carrying a
					// LanguageBundle.
					languageBundleObject = ( GameObject )Instantiate ( languageAssetBundle.mainAsset );
					if ( languageBundleObject != null ) {
						LanguageBundle languageBundle = languageBundleObject.GetComponent<LanguageBundle>();
						// Re-initializes every language with the downloaded text and raises
						// LanguageUpdatedEvent again.
						ReloadLanguages ( languageBundle );
					}
				}
			} else {
				Debug.LogWarning ( "Failed to download update: " + languageBundleUpdateDownloader.error );
			}
		}

		LoadLocalTranslations();
	}

	/// <summary>
	/// Position i in the bundle's arrays replaces supportedLanguages[i]'s asset; null entries and
	/// positions past the end of supportedLanguages keep the existing asset. Every language is then
	/// re-initialized and the current index chosen.
	/// </summary>
	public void ReloadLanguages ( LanguageBundle languageBundle ) {
		if (languageBundle != null) {
			// check all of visible language texts
			for (int i = 0; i < languageBundle.languageTexts.Length; i++ ) {
				if ( languageBundle.languageTexts[ i ] != null && supportedLanguages.Length > i ) {
					supportedLanguages[ i ].textStrings = languageBundle.languageTexts[ i ];
				}
			}

			// check all of the mobile overlays too
			for (int i = 0; i < languageBundle.mobileOverlays.Length; i++ ) {
				if ( languageBundle.mobileOverlays[ i ] != null && supportedLanguages.Length > i ) {
					supportedLanguages[ i ].mobileTextOverlay = languageBundle.mobileOverlays[ i ];
				}
			}

			if ( showDebugInfo ) {
				Debug.Log ( "Language bundle loaded." );
			}
		}

		// since every text and overlay is loaded at once, init the supported languages as required
		foreach (Language language in supportedLanguages) {
			// Init with no override rebuilds each dictionary from textStrings, discarding any
			// earlier local override, which is why LoadLocalTranslations runs afterwards.
			language.Init();
		}				

		if (PlayerPrefs.HasKey(languageKey)) {
			int savedLanguageIndex = PlayerPrefs.GetInt(languageKey);
			// A saved index outside the array is ignored, leaving currentLanguageIndex as it was.
			if ( savedLanguageIndex >= 0 && savedLanguageIndex < supportedLanguages.Length ) {
				currentLanguageIndex = savedLanguageIndex;
			}
		} else {
			// guess the language based on the application language
			SystemLanguage language = Application.systemLanguage;
			// Only used when no choice was saved; both Chinese and ChineseSimplified map to 7, and
			// any language not listed maps to 0.
			switch (language) {
				case SystemLanguage.Chinese:
				case SystemLanguage.ChineseSimplified:
					currentLanguageIndex = 7;		// simplified chinese
					break;
				case SystemLanguage.English:
					currentLanguageIndex = 0;
					break;
				case SystemLanguage.French:
					currentLanguageIndex = 11;
					break;
				case SystemLanguage.German:
					currentLanguageIndex = 3;
					break;
				case SystemLanguage.Italian:
					currentLanguageIndex = 8;
					break;
				case SystemLanguage.Japanese:
					currentLanguageIndex = 4;
					break;
				case SystemLanguage.Korean:
					currentLanguageIndex = 2;
					break;
				case SystemLanguage.Portuguese:
					currentLanguageIndex = 1;
					break;
				case SystemLanguage.Russian:
					currentLanguageIndex = 5;
					break;
				case SystemLanguage.Spanish:
					currentLanguageIndex = 6;
					break;
				case SystemLanguage.ChineseTraditional:
					currentLanguageIndex = 10;
					break;
				default:
					currentLanguageIndex = 0;
					break;
			}

			Debug.Log("Language set based on system language: " + language);
		}

		if (LanguageUpdatedEvent != null) {
			LanguageUpdatedEvent(GetCurrentLanguageName());
		}
	}

	/// <summary>
	/// Logs every supported language that lacks the ID; IDs of 0 or below are skipped.
	/// </summary>
	private void CheckForMissingTextID(int textID) {
		if (textID > 0) {
			string temp = string.Empty;

			foreach (Language language in supportedLanguages) {
				if (!language.GetTextByID(textID, out temp)) {
					Debug.Log("Missing text ID in " + language.name + ": #" + textID);
				}
			}
		}
	}

	/// <summary>
	/// Same check for a single language.
	/// </summary>
	private void CheckForMissingTextID(Language language, int textID) {
		if (textID > 0) {
			string temp = string.Empty;
			if (!language.GetTextByID(textID, out temp)) {
				Debug.Log("Missing text ID in " + language.name + ": #" + textID);
			}
		}
	}

	/// <summary>
	/// On non-mobile builds, each .txt file in the data folder's translations directory replaces
	/// the text of the language whose name, lowercased with spaces and parentheses removed, equals
	/// the file name lowercased. For example "Chinese (Simplified)" matches
	/// "chinesesimplified.txt". The override only takes effect for a language that has a
	/// textStrings asset, because Language ignores override text otherwise.
	/// </summary>
	private void LoadLocalTranslations() {
		if ( !Singleton<MobileBuild>.Instance.isMobileBuild ) {
			string translationsPath = Application.dataPath + "/translations";
			if ( Directory.Exists ( translationsPath ) ) {
				string[] translationPaths = Directory.GetFiles ( translationsPath, "*.txt" );
				for ( int i = 0; i < translationPaths.Length; i++ ) {
					for ( int j = 0; j < supportedLanguages.Length; j++ ) {
						if ( supportedLanguages[ j ].languageName.ToLower().Replace ( " ", string.Empty ).Replace ( "(", string.Empty ).Replace ( ")", string.Empty ) == Path.GetFileNameWithoutExtension ( translationPaths[ i ] ).ToLower() ) {
							supportedLanguages[ j ].Init ( File.ReadAllText ( translationPaths[ i ] ) );

							if ( showDebugInfo ) {
								Debug.Log ( "Local language override loaded for " + supportedLanguages[ j ].languageName + "." );
							}
						}
					}
				}
			} else if ( !Singleton<MobileBuild>.Instance.isMobileBuild ) {
				// Creates the folder so translation files can be dropped in for the next run.
				Directory.CreateDirectory ( translationsPath );
			}
		}

		if ( outputFormattedNonEnglishFiles ) {
			// Index 0's file provides the ID lines and blank-line counts that every other
			// language's output copies.
			Language.TextProfileElement [] textProfile = supportedLanguages[ 0 ].GetTextProfileNoOverlay();

			for (int i = 1; i < supportedLanguages.Length; i++) {
				// Indices 12 and above are never written.
				if ( i >= 12 ) {
					// vietnamese
					continue;
				}
				// IDs that are missing or empty in language i take index 0's text.
				string reformattedText = supportedLanguages[ i ].ReformatUsingTextProfile ( textProfile, supportedLanguages[ 0 ] );

				// Uses the asset name, not languageName, for the output file.
				string reformattedPath = Application.dataPath + "/" + supportedLanguages[ i ].name + "_reformatted.txt";
				File.WriteAllText ( reformattedPath, reformattedText );
				Debug.Log ( "Generated '" + reformattedPath + "'." );
			}
		}
	}
	
	private void OnApplicationQuit() {
		// Saved only on quit; ReloadLanguages reads it back at the next start.
		PlayerPrefs.SetInt(languageKey, currentLanguageIndex);
	}

	/// <summary>
	/// Returns an empty string when the chosen index is outside supportedLanguages.
	/// </summary>
	public string GetCurrentLanguageName(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].languageName;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].languageName;
			}
		}

		return string.Empty;
	}
	
	/// <summary>
	/// Lookup order is the current language, then the default language, then a placeholder such as
	/// "missing text for *42!". A negative ID or an out-of-range index returns an empty string. An
	/// ID stored with empty text counts as found, so the empty text is returned without falling
	/// back.
	/// </summary>
	public string GetTextByID(int textID, bool useDefaultLanguage = false) {
		if (textID >= 0) {
			string temp;

			if (!useDefaultLanguage) {
				if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
					if (supportedLanguages[currentLanguageIndex].GetTextByID(textID, out temp)) {
						return temp;
					}
					else if (supportedLanguages[defaultLanguageIndex].GetTextByID(textID, out temp)) {
						return temp;
					}
					return "missing text for *" + textID + "!";
				}
			} else {
				if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
					if (supportedLanguages[defaultLanguageIndex].GetTextByID(textID, out temp)) {
						return temp;
					}
					return "missing text for *" + textID + "!";
				}
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// These getters share one pattern: read the field from the current or default language, or
	/// return a fixed value when that index is outside the array.
	/// </summary>
	public CCFont GetCurrentCCFont(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].fontInfo;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].fontInfo;
			}
		}

		return null;
	}

	public Texture2D GetCurrentFontTexture(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].fontDistanceMap;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].fontDistanceMap;
			}
		}

		return null;
	}

	/// <summary>
	/// Out-of-range fallback is 0.1.
	/// </summary>
	public float GetCurrentFontOutlineMinimum(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].outlineMinimum;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].outlineMinimum;
			}
		}

		return 0.1f;
	}

	/// <summary>
	/// Out-of-range fallback is 0.35.
	/// </summary>
	public float GetCurrentFontOutlineMaximum(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].outlineMaximum;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].outlineMaximum;
			}
		}

		return 0.35f;
	}

	/// <summary>
	/// Out-of-range fallback is 0.1.
	/// </summary>
	public float GetCurrentFontEdgeMinimum(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].edgeMinimum;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].edgeMinimum;
			}
		}

		return 0.1f;
	}

	/// <summary>
	/// Out-of-range fallback is 0.35.
	/// </summary>
	public float GetCurrentFontEdgeMaximum(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].edgeMaximum;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].edgeMaximum;
			}
		}

		return 0.35f;
	}

	/// <summary>
	/// Out-of-range fallback is Vector3.one.
	/// </summary>
	public Vector3 GetCurrentLabelScaleFactor(bool useDefaultLanguage = false) {
		if (!useDefaultLanguage) {
			if (currentLanguageIndex >= 0 && currentLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[currentLanguageIndex].labelScaleFactor;
			}
		} else {
			if (defaultLanguageIndex >= 0 && defaultLanguageIndex < supportedLanguages.Length) {
				return supportedLanguages[defaultLanguageIndex].labelScaleFactor;
			}
		}
		
		return Vector3.one;
	}

	/// <summary>
	/// The number-row keys do not follow index order. Because the event check compares against the
	/// previous frame, a change made to currentLanguageIndex by any code, not only these keys,
	/// raises the event on the next Update.
	/// </summary>
	private void Update() {	// 0 = English (US), 1 = Portuguese, 2 = Korean, 3 = German, 4 = Japanese, 5 = Russian, 6 = Spanish, 7 = Chinese (Simplified), 8 = Italian, 9 = Polish, 10 = Chinese (Traditional)
		if (Input.GetKeyDown(KeyCode.Alpha1)) {
			currentLanguageIndex = 0;	// English (US)
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2)) {
			currentLanguageIndex = 8;	// Italian
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3)) {
			currentLanguageIndex = 6;	// Spanish
		}
		else if (Input.GetKeyDown(KeyCode.Alpha4)) {
			currentLanguageIndex = 4;	// Japanese
		}
		else if (Input.GetKeyDown(KeyCode.Alpha5)) {
			currentLanguageIndex = 1;	// Portuguese
		}
		else if (Input.GetKeyDown(KeyCode.Alpha6)) {
			currentLanguageIndex = 2;	// Korean
		}
		else if (Input.GetKeyDown(KeyCode.Alpha7)) {
			currentLanguageIndex = 5;	// Russian
		}
		else if (Input.GetKeyDown(KeyCode.Alpha8)) {
			currentLanguageIndex = 3;	// German
		}
		else if (Input.GetKeyDown(KeyCode.Alpha9)) {
			currentLanguageIndex = 7;	// Chinese (Simplified)
		}
		else if (Input.GetKeyDown(KeyCode.Alpha0)) {
			currentLanguageIndex = 10;	// Chinese (Traditional)
		}
		else if (Input.GetKeyDown(KeyCode.Minus)) {
			currentLanguageIndex = 11;	// French
		}
		else if (Input.GetKeyDown(KeyCode.Equals)) {
			currentLanguageIndex = 12;	// Vietnamese
		}

		if (currentLanguageIndex != previousLanguageIndex && LanguageUpdatedEvent != null) {
			LanguageUpdatedEvent(GetCurrentLanguageName());
		}
		previousLanguageIndex = currentLanguageIndex;
	}
}
