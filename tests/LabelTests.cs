/*
 * Checks TextLabel on CCText boxes: text looked up by ID in the active Language, font and material
 * settings taken from that language, per-label overrides, hideable labels, distance fade,
 * per-language scaling and default text in edit mode. Languages are built with LanguageTests.Lang
 * and registered on a LanguageManager before Start.
 */
using UnityEngine;
using Xunit;

// TextLabel: localized text on a CCText box.
public class LabelTests : SceneTest
{
	/// <summary>
	/// Adds a CCText object, puts a TextLabel on the same object and sets its text ID.
	/// </summary>
	private TextLabel Label(string name, int textID)
	{
		TextLabel label = Add<CCText>(name).gameObject.AddComponent<TextLabel>();
		label.textID = textID;
		return label;
	}

	[Fact]
	public void LabelShowsItsTextInTheCurrentLanguageWithItsFont()
	{
		// Each "!" line gives an ID and the next line gives its text, so ID 1 is Hello and ID 2 is
		// Second; Portuguese has ID 1 only.
		Language english = LanguageTests.Lang("English", "!1\nHello\n!2\nSecond\n");
		english.fontInfo = ScriptableObject.CreateInstance<CCFont>();
		english.fontDistanceMap = new Texture2D(1, 1);
		english.edgeMaximum = 0.7f;
		Language portuguese = LanguageTests.Lang("Portuguese", "!1\nOlá\n");
		Add<LanguageManager>("LanguageManager").supportedLanguages = new Language[] { english, portuguese };
		MeshRenderer renderer = Add<CCText>("Label").gameObject.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material(new Shader("Text", "_Opacity", "_OutlineColor"));
		// Opacity is preset to 0.5 so the assertion can show that the label raises it to 1.
		renderer.sharedMaterial.SetFloat("_Opacity", 0.5f);
		TextLabel label = renderer.gameObject.AddComponent<TextLabel>();
		label.textID = 1;
		// Portuguese lacks ID 2, so this label is expected to start empty.
		TextLabel overridden = Label("Overridden", 2);
		overridden.languageOverride = portuguese;
		Start();
		Frames(2);
		CCText box = label.GetComponent<CCText>();
		Assert.Equal("Hello", box.Text);
		Assert.Same(english.fontInfo, box.Font);
		Assert.Same(english.fontDistanceMap, renderer.material.mainTexture);
		Assert.Equal(0.7f, renderer.material.GetFloat("_EdgeMax"));
		Assert.Equal(1f, renderer.material.GetFloat("_Opacity"));
		Assert.Equal(new Color(1f / 255f, 1f / 255f, 1f / 255f), renderer.material.GetColor("_OutlineColor"));
		Assert.Equal(string.Empty, overridden.Text);

		// Alpha5 is expected to switch to Portuguese and Alpha1 back to English, which the scale
		// test also relies on.
		Press(KeyCode.Alpha5);
		Assert.Equal("Olá", label.Text);
		// The property applies at once. The field below is set directly, so OnLanguageChanged is
		// called to make the label read its text again.
		label.AlwaysUseDefaultLanguage = true;
		Assert.Equal("Hello", label.Text);
		overridden.SetTextID(1);
		Assert.Equal("Olá", overridden.Text);
		overridden.alwaysUseDefaultLanguage = true;
		overridden.OnLanguageChanged("Portuguese");
		Assert.Equal("Hello", overridden.Text);

		label.SetTextID(2);
		Assert.Equal("Second", label.Text);
		// Setting Text writes through to the CCText box.
		label.Text = "Custom";
		Assert.Equal("Custom", box.Text);
		label.SetTextColor(Color.red);
		Assert.Equal(Color.red, label.GetTextColor());
	}

	[Fact]
	public void HideableLabelsFollowTheSharedSwitch()
	{
		TextLabel label = Add<MeshRenderer>("Label").gameObject.AddComponent<CCText>().gameObject.AddComponent<TextLabel>();
		label.isHideableLabel = true;
		Start();
		Frames(1);
		MeshRenderer renderer = label.GetComponent<MeshRenderer>();
		Assert.True(renderer.enabled);
		// The switch is static, so the finally block restores it even when the assertion fails.
		TextLabel.showHideableLabels = false;
		try
		{
			Frames(1);
			Assert.False(renderer.enabled);
		}
		finally
		{
			TextLabel.showHideableLabels = true;
		}
		label.enabled = false;
		Assert.False(renderer.enabled);
	}

	[Fact]
	public void DistanceFadeFollowsTheViewerAndShowsTheLabelAgainInRange()
	{
		CameraBase viewer = Add<CameraBase>("Viewer");
		MeshRenderer renderer = Add<CCText>("Label").gameObject.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material(new Shader("Text", "_Opacity"));
		renderer.gameObject.AddComponent<TextLabel>().fadeWithDistance = true;
		Start();
		// At distance 50 the label is fully opaque, and at 110 opacity is expected to be 1 −
		// 2100/4400 ≈ 0.523. At 130 it is 0, so the renderer is off and _Opacity is not read.
		// Moving back to 50 shows the label again.
		float[] distances = { 50f, 110f, 130f, 50f };
		float[] opacities = { 1f, 1f - 2100f / 4400f, 0f, 1f };
		for (int i = 0; i < distances.Length; i++)
		{
			viewer.transform.position = new Vector3(0, 0, distances[i]);
			Frames(1);
			Assert.Equal(opacities[i] > 0f, renderer.enabled);
			if (renderer.enabled)
			{
				Assert.Equal(opacities[i], renderer.material.GetFloat("_Opacity"), 4);
			}
		}
	}

	[Fact]
	public void LabelsScaleTheirOriginalScaleByTheLanguagesFactor()
	{
		Language english = LanguageTests.Lang("English", "!1\nHello\n");
		Language portuguese = LanguageTests.Lang("Portuguese", "!1\nOlá\n");
		portuguese.labelScaleFactor = new Vector3(2, 2, 2);
		Add<LanguageManager>("LanguageManager").supportedLanguages = new Language[] { english, portuguese };
		TextLabel label = Label("Label", 1);
		// The factor scales the label's starting scale: 0.5 × 2 = 1 in Portuguese, and switching
		// to English brings back 0.5 rather than scaling 1.
		label.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		Start();
		Frames(1);
		Press(KeyCode.Alpha5);
		Assert.Equal(Vector3.one, label.transform.localScale);
		Press(KeyCode.Alpha1);
		Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), label.transform.localScale);
	}

	[Fact]
	public void InEditModeTheLabelShowsItsDefaultText()
	{
		// In edit mode the label shows defaultText instead of looking up its ID. With
		// setDefaultTextFromUnderlyingTextBox set, text typed into the box is copied back into
		// defaultText.
		PlayerLoop.EditMode = true;
		TextLabel label = Label("Label", 1);
		label.defaultText = "Default";
		Start();
		Frames(1);
		Assert.Equal("Default", label.GetComponent<CCText>().Text);
		label.GetComponent<CCText>().Text = "Typed";
		label.setDefaultTextFromUnderlyingTextBox = true;
		Frames(1);
		Assert.Equal("Typed", label.defaultText);
	}
}
