/*
 * Drives a CCText box from a text ID and the current language; in the editor it shows defaultText
 * instead. Start subscribes to LanguageManager.LanguageUpdatedEvent and calls OnLanguageChanged,
 * which pushes the font, texture, outline and edge values, scale and text from either
 * LanguageManager or languageOverride; OnDestroy unsubscribes. In play mode, Update reloads the
 * text when textID changes, applies the static hideable-label switch and fades opacity by squared
 * distance to the active camera base. Material changes go through the renderer cached in Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextLabel : MonoBehaviour
{
	/// <summary>
	/// previousTextID starts at -2, so this default of -1 differs on the first play-mode Update and
	/// the text is loaded.
	/// </summary>
	public int textID = -1;
	[Multiline]
	public string defaultText = string.Empty;
	/// <summary>
	/// Editor one-shot flag: Update copies the text box's text into defaultText and then clears
	/// this flag.
	/// </summary>
	public bool setDefaultTextFromUnderlyingTextBox = false;

	public bool fadeWithDistance = false;
	public float fadeStartDistance = 100f;
	public float totalFadeDistance = 120f;
	/// <summary>
	/// One-shot flag: the next play-mode Update recomputes the squared fade values from the two
	/// public distances.
	/// </summary>
	public bool updateFadeParamsNow;
	public bool showFadeSphereGizmos = false;

	/// <summary>
	/// Last text pushed to the box; UpdateUnderlyingText compares against it to skip repeated
	/// writes.
	/// </summary>
	private string currentText = string.Empty;
	private int previousTextID = -2;
	private CCText ccTextBox;
	private MeshRenderer textMeshRenderer;

	/// <summary>
	/// Start calls SetFadeParams, so these initial values are replaced before Update reads them.
	/// </summary>
	float sqrFadeStartDistance = 100f;
	float sqrTotalFadeDistance = 120f;
	/// <summary>
	/// Holds 1/(total² − start²); with 100 and 120 that is 1/4400. The start and total distances
	/// must differ.
	/// </summary>
	float sqrFadeRangeInverse = 0.05f;

	string opacityPropertyString = "_Opacity";
	float currentOpacity = 1f;

	public bool isHideableLabel = false;
	/// <summary>
	/// Static, so one switch shows or hides every label that has isHideableLabel set.
	/// </summary>
	public static bool showHideableLabels = true;
	public bool alwaysUseDefaultLanguage = false;
	/// <summary>
	/// The setter reruns OnLanguageChanged only on an actual change, so the font and text switch at
	/// once between the current and the default language.
	/// </summary>
	public bool AlwaysUseDefaultLanguage
	{
		get
		{
			return alwaysUseDefaultLanguage;
		}
		set
		{
			if (alwaysUseDefaultLanguage != value)
			{
				alwaysUseDefaultLanguage = value;

				OnLanguageChanged(Singleton<LanguageManager>.Instance.GetCurrentLanguageName(alwaysUseDefaultLanguage));
			}
		}
	}

	/// <summary>
	/// Caches the squared distances so the per-frame fade avoids a square root; Start and
	/// updateFadeParamsNow call this.
	/// </summary>
	public void SetFadeParams(float fadeStartDistance, float totalFadeDistance)
	{
		this.fadeStartDistance = fadeStartDistance;
		this.totalFadeDistance = totalFadeDistance;
		sqrFadeStartDistance = fadeStartDistance * fadeStartDistance;
		sqrTotalFadeDistance = totalFadeDistance * totalFadeDistance;
		sqrFadeRangeInverse = 1f/(sqrTotalFadeDistance - sqrFadeStartDistance);
	}

	/// <summary>
	/// When set, and alwaysUseDefaultLanguage is false, this language supplies the font and text
	/// instead of LanguageManager.
	/// </summary>
	public Language languageOverride;
	/// <summary>
	/// Scaled by each language's label factor in UpdateUnderlyingFont, so repeated language changes
	/// do not compound the scale.
	/// </summary>
	Vector3 originalLocalScale = Vector3.one;

	private void Awake()
	{
		// The text box is needed in edit mode too, where Update shows defaultText on it.
		ccTextBox = GetComponent<CCText>();

		// The renderer is cached only in play mode; in the editor textMeshRenderer stays null, so
		// every renderer-dependent method does nothing there.
		if (Application.isPlaying)
		{
			// assume opacity starts out at 1
			currentOpacity = 1f;
			
			if (ccTextBox!= null)
			{
				// initialize currentText
				currentText = ccTextBox.Text;
				
				// cache the text box mesh renderer
				textMeshRenderer = GetComponent<MeshRenderer>();
				
				// Starts from the material's real opacity so that UpdateTextOpacity's change check
				// compares against it.
				if (textMeshRenderer != null && textMeshRenderer.material != null && textMeshRenderer.material.HasProperty(opacityPropertyString))
				{
					// assume the initial text opacity is the current opacity
					currentOpacity = textMeshRenderer.material.GetFloat(opacityPropertyString);
				}
				if (textMeshRenderer != null && textMeshRenderer.material != null && textMeshRenderer.material.HasProperty("_OutlineColor"))
				{
					// Sets the outline to 1/255 in each channel on this renderer's own material.
					textMeshRenderer.material.SetColor ("_OutlineColor", new Color(1f/255f, 1f/255f, 1f/255f));
				}
			}
		}


		// Recorded in both modes, before any language scale is applied.
		originalLocalScale = transform.localScale;
	}

	private void Start()
	{
		SetFadeParams(fadeStartDistance, totalFadeDistance);

		// Labels that do not fade are set once to full opacity.
		if (!fadeWithDistance)
		{
			UpdateTextOpacity(1f);
		}

		// Subscribed before the first manual call; OnDestroy removes the handler again.
		LanguageManager.LanguageUpdatedEvent += OnLanguageChanged;

		OnLanguageChanged(Singleton<LanguageManager>.Instance.GetCurrentLanguageName(alwaysUseDefaultLanguage));


	}

	public void OnLanguageChanged(string languageName)
	{
		// The condition reduces to languageOverride being null or alwaysUseDefaultLanguage being
		// true; in both cases everything comes from LanguageManager.
		if (languageOverride == null || (languageOverride != null && alwaysUseDefaultLanguage))
		{
			UpdateUnderlyingFont(Singleton<LanguageManager>.Instance.GetCurrentCCFont(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentFontTexture(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentFontOutlineMinimum(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentFontOutlineMaximum(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentFontEdgeMinimum(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentFontEdgeMaximum(alwaysUseDefaultLanguage),
			                     Singleton<LanguageManager>.Instance.GetCurrentLabelScaleFactor(alwaysUseDefaultLanguage)
			                     );
			UpdateUnderlyingText(Singleton<LanguageManager>.Instance.GetTextByID(textID, alwaysUseDefaultLanguage));
		}
		else
		{
			UpdateUnderlyingFont(languageOverride.fontInfo,
			                     languageOverride.fontDistanceMap,
			                     languageOverride.outlineMinimum,
			                     languageOverride.outlineMaximum,
			                     languageOverride.edgeMinimum,
			                     languageOverride.edgeMaximum,
			                     languageOverride.labelScaleFactor
			                     );

			string overrideText = string.Empty;
			// If the override has no text for textID, the label is cleared rather than falling
			// back to LanguageManager.
			bool gotTextInOverriddenLanguage = languageOverride.GetTextByID(textID, out overrideText);
			if (gotTextInOverriddenLanguage)
			{
				UpdateUnderlyingText(overrideText);
			}
			else
			{
				UpdateUnderlyingText(string.Empty);
			}
		}
	}

	private void OnDestroy()
	{
		LanguageManager.LanguageUpdatedEvent -= OnLanguageChanged;
	}

	private void OnEnable()
	{
		EnableText(true);
	}

	private void OnDisable()
	{
		EnableText(false);
	}

	/// <summary>
	/// Toggles only the cached renderer, so in the editor, where that renderer is null, this has no
	/// effect.
	/// </summary>
	public void EnableText(bool enable)
	{
		if (Application.isPlaying)
		{
			if (textMeshRenderer != null)
			{
				textMeshRenderer.enabled = enable;
			}
		}
	}

	/// <summary>
	/// Edit mode only: the green sphere marks where fading starts and the red one where the text is
	/// fully gone.
	/// </summary>
	private void OnDrawGizmos()
	{
		// don't show the true positions of the static labels in Game mode (to avoid flashing the gizmo on and off while the static text labels are being spawned clientside)
		if (Application.isPlaying) return;

		if (showFadeSphereGizmos)
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, fadeStartDistance);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, totalFadeDistance);
		}
	}
	
	private void Update()
	{
		// In the editor, defaultText is written to the text box every frame.
		if (!Application.isPlaying)
		{
			if (setDefaultTextFromUnderlyingTextBox)
			{
				defaultText = GetUnderlyingText();
				setDefaultTextFromUnderlyingTextBox = false;
			}
			UpdateUnderlyingText(defaultText);
		}
		else
		{
			if (updateFadeParamsNow)
			{
				updateFadeParamsNow = false;
				SetFadeParams(fadeStartDistance, totalFadeDistance);
			}

			// All play-mode work is skipped while the world x scale is zero or negative.
			if (transform.lossyScale.x > 0f)
			{
				if (isHideableLabel)
				{
					if (textMeshRenderer != null)
					{
						// Writes only when the value differs.
						if (textMeshRenderer.enabled != showHideableLabels)
						{
							textMeshRenderer.enabled = showHideableLabels;
						}
					}
				}
				
				// The fade runs on a faded-out label too, so it shows again when the viewer comes
				// back; a hidden hideable label stays hidden.
				if (textMeshRenderer != null && (textMeshRenderer.enabled || !isHideableLabel))
				{
					if (fadeWithDistance)
					{
						// Full opacity within fadeStartDistance of the viewer, none beyond
						// totalFadeDistance, linear in squared distance between them.
						float combinedAlpha = 1f;
						// Without an active camera base, the label stays fully opaque.
						if (CameraBase.activeCameraBase != null)
						{
							// Example with 100 and 120: at distance 110 the squared distance is
							// 12100, and 1 − 2100/4400 gives about 0.52. At 100 or nearer alpha
							// clamps to 1, and at 120 or farther it clamps to 0.
							float sqrDistance = (CameraBase.activeCameraBase.GetEffectivePosition(true) - transform.position).sqrMagnitude;
							combinedAlpha = Mathf.Clamp01(1f - (sqrDistance - sqrFadeStartDistance) * sqrFadeRangeInverse);
						}

						UpdateTextOpacity(combinedAlpha);
					}
				}
			
				// make sure that the following code is only invoked if the text ID has changed since the previous frame
				if (textID != previousTextID)
				{
					// SetTextID still sees the old previousTextID, so it reloads the text; the
					// assignment below then records the new ID.
					SetTextID(textID);
				}
				previousTextID = textID;
			}
		}
	}
	
	public string Text
	{
		get
		{
			return GetUnderlyingText();
		}
		set
		{
			UpdateUnderlyingText(value);
		}
	}

	/// <summary>
	/// Reloads the font and text through OnLanguageChanged only when the new ID differs from the
	/// last one loaded.
	/// </summary>
	public void SetTextID(int newTextID)
	{
		textID = newTextID;
		
		// if the text ID has changed...
		if (textID != previousTextID)
		{
			// update currentText using textID, in the label's own language choice
			OnLanguageChanged(Singleton<LanguageManager>.Instance.GetCurrentLanguageName(alwaysUseDefaultLanguage));
			previousTextID = textID;
		}
	}
	
	public string GetUnderlyingText()
	{
		if (ccTextBox != null)
		{
			return ccTextBox.Text;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Writes to the box only when the text differs from both currentText and the box's own text;
	/// with no box, only currentText changes.
	/// </summary>
	public void UpdateUnderlyingText(string newText)
	{
		// if currentText has been modified since last update...
		if (currentText != newText)
		{
			currentText = newText;
			
			// update CCText
			if (ccTextBox != null && ccTextBox.Text != newText)
			{
				ccTextBox.Text = newText;
			}
		}
	}
	
	/// <summary>
	/// Play mode only. The label scale becomes originalLocalScale multiplied component-wise by
	/// labelScaleFactor, so (2,2,2) with (1,0.5,1) gives (2,1,2).
	/// </summary>
	private void UpdateUnderlyingFont(CCFont ccFont, Texture2D texture, float outlineMinimum, float outlineMaximum, float edgeMinimum, float edgeMaximum, Vector3 labelScaleFactor)
	{
		if (Application.isPlaying)
		{
			if (ccTextBox != null)
			{
				ccTextBox.Font = ccFont;
			}
			
			if (textMeshRenderer != null && textMeshRenderer.material != null)
			{
				textMeshRenderer.material.mainTexture = texture;

				textMeshRenderer.material.SetFloat("_OutlineMin", outlineMinimum);
				textMeshRenderer.material.SetFloat("_OutlineMax", outlineMaximum);
				textMeshRenderer.material.SetFloat("_EdgeMin", edgeMinimum);
				textMeshRenderer.material.SetFloat("_EdgeMax", edgeMaximum);


			}

			transform.localScale = Vector3.Scale(originalLocalScale, labelScaleFactor);
		}
	}
	
	/// <summary>
	/// Zero or less hides the renderer instead of writing the material; a positive value re-enables
	/// it. currentOpacity updates only after a successful write, so a material without _Opacity
	/// logs the warning on every call with a changed value.
	/// </summary>
	private void UpdateTextOpacity(float opacity)
	{
		if (textMeshRenderer != null)
		{
			if (opacity > 0f)
			{
				textMeshRenderer.enabled = true;

				if (opacity != currentOpacity)
				{
					if (textMeshRenderer.material != null && textMeshRenderer.material.HasProperty(opacityPropertyString))
					{
						textMeshRenderer.material.SetFloat(opacityPropertyString, opacity);
						
						currentOpacity = opacity;
					}
					else
					{
						Debug.LogWarning(name + "'s material doesn't have _Opacity property");
					}
				}
			}
			else
			{
				textMeshRenderer.enabled = false;
			}
		}
	}
	

	/// <summary>
	/// Looks up the text box if it is not yet cached, for example when called before Awake.
	/// </summary>
	public void SetTextColor(Color textColor)
	{
		if (ccTextBox == null)
		{
			ccTextBox = GetComponent<CCText>();
		}

		if (ccTextBox != null && ccTextBox.Color != textColor)
		{
			ccTextBox.Color = textColor;
		}
	}

	/// <summary>
	/// Returns white when the object has no CCText.
	/// </summary>
	public Color GetTextColor()
	{
		if (ccTextBox == null)
		{
			ccTextBox = GetComponent<CCText>();
		}
		
		if (ccTextBox != null)
		{
			return ccTextBox.Color;
		}

		return Color.white;
	}
}
