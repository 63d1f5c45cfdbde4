/*
 * Each frame colours and fills a TextLabel from FramerateManager.currentFrameRate against the
 * display refresh rate. A rate within 2 of it is green and shown only while showFramerate is on,
 * within 10 is yellow, and lower is red; yellow and red show even with showFramerate off. At 60
 * Hz, 58 is green, 55 yellow and 49 red.
 */
using UnityEngine;

/*
Simple script that simply displays the current frame rate.
*/
public class FramerateIndicator : MonoBehaviour
{
	private const string fpsFormat = "{0:000} FPS";

	private TextLabel textLabel;

	private void Awake()
	{
		textLabel = GetComponent<TextLabel>();
	}

	private void Update()
	{
		if (FramerateManager.currentFrameRate >= (Screen.currentResolution.refreshRate - 2))
		{
			if (Singleton<FramerateManager>.Instance.showFramerate)
			{
				textLabel.SetTextColor(Color.green);
				textLabel.Text = string.Format(fpsFormat, FramerateManager.currentFrameRate);
			}
			else
			{
				textLabel.Text = string.Empty;
			}
		}
		else if (FramerateManager.currentFrameRate >= (Screen.currentResolution.refreshRate - 10))
		{
			textLabel.SetTextColor(Color.yellow);
			textLabel.Text = string.Format(fpsFormat, FramerateManager.currentFrameRate);
		}
		else
		{
			textLabel.Text = string.Format(fpsFormat, FramerateManager.currentFrameRate);
			textLabel.SetTextColor(Color.red);
		}
	}
}
