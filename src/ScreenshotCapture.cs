/*
 * Saves numbered PNG screenshots into a Screenshots folder under Application.dataPath when the
 * hotkey is pressed. Start creates the folder if needed and scans the existing screenshot-N.png
 * files, so numbering continues after the highest N found. Update then captures one shot per key
 * press and advances the counter.
 */
using UnityEngine;
using System;
using System.IO;

public class ScreenshotCapture : MonoBehaviour
{
	public KeyCode hotkeyForScreenshotCapture = KeyCode.F12;
	/// <summary>
	/// Passed as the supersize factor, so 2 captures at twice the screen resolution.
	/// </summary>
	public int superScaling = 1;
	private string relativeScreenshotPath;
	private string fullScreenshotPath;
	private int nextScreenshotNumber = 1;

	// Use this for initialization
	void Start ()
	{
		relativeScreenshotPath = "Screenshots";
		
		fullScreenshotPath = Application.dataPath + "/" + relativeScreenshotPath;
		if (!Directory.Exists(fullScreenshotPath))
		{
			Directory.CreateDirectory(fullScreenshotPath);
		}

		string[] existingScreenshotPaths = Directory.GetFiles(fullScreenshotPath, "screenshot-*.png");
		
		// find what the largest screenshot number that already exists
		int maxNumberFound = 0;
		for (int i=0; i<existingScreenshotPaths.Length; i++)
		{
			string fileNameNoExtension = Path.GetFileNameWithoutExtension(existingScreenshotPaths[i]);
			string[] nameParts = fileNameNoExtension.Split(new char[] {'-'});
			int number;
			// Only names that split into exactly two parts with an integer second part count;
			// "screenshot-12" yields 12, while "screenshot-12-b" is skipped.
			if (nameParts.Length == 2 && int.TryParse(nameParts[1], out number))
			{
				if (number > maxNumberFound)
				{
					maxNumberFound = number;
				}
			}
		}

		// put the next screenshot number 1 higher than the largest number found
		if (maxNumberFound > 0)
		{
			// Files 3 and 7 give next number 8; with no numbered files, numbering stays at 1.
			nextScreenshotNumber = maxNumberFound + 1;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Setting the hotkey to KeyCode.None turns capture off.
		if (hotkeyForScreenshotCapture != KeyCode.None && Input.GetKeyDown(hotkeyForScreenshotCapture))
		{
			string nextFileName = fullScreenshotPath + "/screenshot-" + nextScreenshotNumber + ".png";
			Debug.Log("Screenshot @ '" + nextFileName + "'");
			Application.CaptureScreenshot(nextFileName, superScaling);
			nextScreenshotNumber++;
		}
	}
}
