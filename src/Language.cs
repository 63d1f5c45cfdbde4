using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.IO;

/*  Language stores all of the info needed to display text in a desired language.
 */

public class Language : ScriptableObject {
	public string languageName;
	public CCFont fontInfo;
	public Texture2D fontDistanceMap;
	public TextAsset textStrings;
	public TextAsset mobileTextOverlay;
	public string authorCredit;
	public float outlineMinimum = 0.1f;
	public float outlineMaximum = 0.35f;
	public float lineHeight = 1;
	public float edgeMinimum = 0.45f;
	public float edgeMaximum = 0.55f;
	public Vector3 labelScaleFactor = Vector3.one;

	public bool showDebugInfo = false;

	private Dictionary<int, string> textStringsByID;

	/// <summary>
	/// Rebuilds the whole lookup on every call. A non-empty override text replaces
	/// textStrings.text, but it is only read when textStrings itself is assigned.
	/// </summary>
	public void Init(string textStringsOverrideText = null) {
		hideFlags = HideFlags.None;	// we want to be able to save the language settings if running in the editor, so we specifically want to clear the DontSave value...
		
		if (textStrings != null)	// ...but only if there's a valid textStrings to mark, so that we don't load in extra language files
			textStrings.hideFlags = HideFlags.None;
		if (mobileTextOverlay != null)
			mobileTextOverlay.hideFlags = HideFlags.None;

		LoadTextStrings(textStringsOverrideText);
	}
	
	/// <summary>
	/// Returns false for an unknown ID, and also before Init has built the lookup.
	/// </summary>
	public bool GetTextByID(int textID, out string text) {
		text = string.Empty;

		if (textStringsByID != null) {
			if (textStringsByID.ContainsKey(textID)) {
				text = textStringsByID[textID];
				return true;
			}
		}

		// if nothing found, output an empty string instead of null
		return false;
	}

	/// <summary>
	/// Call only after Init, because this enumerates the lookup directly.
	/// </summary>
	public int[] GetDefinedTextIDs() {
		List<int> result = new List<int>();

		foreach (int i in textStringsByID.Keys) {
			result.Add(i);
		}

		return result.ToArray();
	}

	public class TextProfileElement {
		public int textID;
		public string textIDLine;
		public int trailingEmptyLineCount;

		public TextProfileElement(int textID, string textIDLine, int trailingEmptyLineCount) {
			this.textID = textID;
			this.textIDLine = textIDLine;
			this.trailingEmptyLineCount = trailingEmptyLineCount;
		}
	}

	/// <summary>
	/// Records each ID's header line, in order, and how many blank lines end its block, so that
	/// another language can be written out in the same layout. The mobile overlay is ignored here.
	/// Only negative IDs are skipped, so an ID that fails to parse reads as 0 and is kept.
	/// </summary>
	public TextProfileElement[] GetTextProfileNoOverlay() {
		List<TextProfileElement> result = new List<TextProfileElement>();

		if (textStrings != null) {
			string text = textStrings.text;
			using (TextReader textReader = new StringReader(text)) {
				string inputLine = null;
				int textID = -1;
				string textIDLine = string.Empty;
				int emptyLineCount = 0;
				while ((inputLine = textReader.ReadLine()) != null) {
					if (inputLine.StartsWith("!")) {
						if (textID >= 0) {
							result.Add(new TextProfileElement(textID, textIDLine, emptyLineCount));
						}

						textID = -1;
						textIDLine = string.Empty;
						emptyLineCount = 0;

						// read in the new text ID
						int splitIndex = inputLine.IndexOf(' ');
						string textIDString = string.Empty;
						// "!42 Title" gives "42", and "!42" with no space takes the rest of the
						// line. "! 42" has its space at index 1, so it also takes the remainder,
						// which trims to "42".
						if (splitIndex > 1) {
							textIDString = inputLine.Substring(1, splitIndex - 1).Trim();
						} else {
							textIDString = inputLine.Substring(1, inputLine.Length - 1).Trim();
						}
						if (!int.TryParse(textIDString, out textID)) {
							Debug.Log(languageName + ": Unable to read text ID from '" + inputLine);
						}

						textIDLine = inputLine;
					} else {
						if (textID >= 0) {
							// A non-blank line resets the count, so only blank lines after the
							// block's last text line count as trailing.
							if (string.IsNullOrEmpty(inputLine.Trim())) {
								emptyLineCount++;
							} else {
								emptyLineCount = 0;
							}
						}
					}
				}

				if (textID >= 0) {
					result.Add(new TextProfileElement(textID, textIDLine, emptyLineCount));
				}
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// For each profile entry, writes the header, then this language's text, or the fallback's when
	/// that text is missing or empty, then the recorded blank lines. fallbackLanguage must not be
	/// null. A header with no text in either language is written with no text line.
	/// </summary>
	public string ReformatUsingTextProfile(TextProfileElement[] textProfile, Language fallbackLanguage) {
		StringBuilder stringBuilder = new StringBuilder();

		for (int i = 0; i < textProfile.Length; i++) {
			stringBuilder.AppendLine(textProfile[i].textIDLine);
			string text = string.Empty;

			bool foundInSelf = GetTextByID(textProfile[i].textID, out text);
			if (foundInSelf && !string.IsNullOrEmpty(text)) {
				stringBuilder.AppendLine(text);
			} else {
				if (fallbackLanguage.GetTextByID(textProfile[i].textID, out text)) {
					stringBuilder.AppendLine(text);
				} else {
					Debug.LogError("fallback language does not have textID #" + textProfile[i].textID);
				}
			}

			for (int j = 0; j < textProfile[i].trailingEmptyLineCount; j++) {
				stringBuilder.AppendLine(string.Empty);
			}
		}

		return stringBuilder.ToString();
	}
	
	/// <summary>
	/// Entries are "!ID" header lines followed by text lines. Each text line is trimmed and joined
	/// with \n, and the whole value is trimmed. Only IDs above 0 are stored, and the first
	/// occurrence of a duplicate ID wins.
	/// </summary>
	private void LoadTextStrings(string textStringsOverrideText = null) {
		textStringsByID = new Dictionary<int, string>();

		if (textStrings != null) {
			string text = textStrings.text;
			if (!string.IsNullOrEmpty(textStringsOverrideText)) {
				text = textStringsOverrideText;
			}

			using (TextReader textReader = new StringReader(text)) {
				string inputLine = null;
				int textID = 0;
				string textValue = string.Empty;
				while ((inputLine = textReader.ReadLine()) != null) {
					if (inputLine.StartsWith("!")) {		// if we've reached the start of a new id/value pair in the input string
															// ...first, save the values we just read for this id...
						if (textID > 0) {
							if (!textStringsByID.ContainsKey(textID)) {
								textStringsByID.Add(textID, textValue.Trim());
							}
							textID = 0;
							textValue = string.Empty;
						}
						
						// then read in the id for the next pair and continue reading in values from there
						int splitIndex = inputLine.IndexOf(' ');
						string textIDString = string.Empty;
						if (splitIndex > 1) {
							textIDString = inputLine.Substring(1, splitIndex - 1).Trim();
						} else {
							textIDString = inputLine.Substring(1, inputLine.Length - 1).Trim();
						}
						if (!int.TryParse(textIDString, out textID)) {
							Debug.Log(languageName + ": Unable to read text ID from '" + inputLine);
						}
					} else {
						if (textID > 0) {
							// reformat \n characters as needed while reading in
							textValue += inputLine.Trim() + "\n";
						}
					}
				}

				// save the last read-in value
				if (textID > 0) {
					if (!textStringsByID.ContainsKey(textID)) {
						textStringsByID.Add(textID, textValue.Trim());
					}
					textID = 0;
					textValue = string.Empty;
				}
			}
		}

		// The overlay is applied after the main strings and only on mobile builds. Unlike the main
		// text, its entries replace existing IDs, and it is read even when textStrings is null.
		int mobileTextOverlayCount = 0;
		if (Singleton<MobileBuild>.Instance.isMobileBuild && mobileTextOverlay != null) {
			using (TextReader textReader = new StringReader(mobileTextOverlay.text)) {
				string inputLine = null;
				int textID = 0;
				string textValue = string.Empty;
				while ((inputLine = textReader.ReadLine()) != null) {
					if (inputLine.StartsWith("!")) {		// if we've reached the start of a new id/value pair in the input string
						// ...first, save the values we just read for this id...
						if (textID > 0) {
							if (!textStringsByID.ContainsKey(textID)) {
								textStringsByID.Add(textID, textValue.Trim());
							} else {
								textStringsByID[textID] = textValue.Trim();
							}
							textID = 0;
							textValue = string.Empty;
							mobileTextOverlayCount++;
						}

						// then read in the id for the next pair and continue reading in values from there
						// as in the main text, anything after the ID on the header line is ignored
						string textIDString = inputLine.Substring(1, inputLine.Length - 1).Trim().Split(' ')[0];
						if (!int.TryParse(textIDString, out textID)) {
							Debug.Log("Unable to read text ID from '" + inputLine);
						}
					} else {
						if (textID > 0) {
							// reformat \n characters as needed while reading in
							textValue += inputLine.Trim() + "\n";
						}
					}
				}

				// save the last read-in value
				if (textID > 0) {
					if (!textStringsByID.ContainsKey(textID)) {
						textStringsByID.Add(textID, textValue.Trim());
					} else {
						textStringsByID[textID] = textValue.Trim();
					}
					textID = 0;
					textValue = string.Empty;
					mobileTextOverlayCount++;
				}
			}
		}

		if (showDebugInfo) {
			Debug.Log("Loaded " + textStringsByID.Count + " text strings (" + mobileTextOverlayCount + " overlays) for '" + languageName + "'.");
		}
	}
}
