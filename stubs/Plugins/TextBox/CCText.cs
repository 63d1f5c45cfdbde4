// Stand-in for the text box plug-in's CCText and CCFont: a text renderer, not rebuilt; it holds its text, font and colour.
using UnityEngine;

public class CCFont : ScriptableObject
{
}

public class CCText : MonoBehaviour
{
	public string Text = string.Empty;
	public CCFont Font;
	public Color Color = Color.white;
}
