/*
 * Drives the frame-rate, vsync, screenshot, quit and small effect components through the player
 * loop, then checks what they visibly produce: label text and colour, log lines, saved
 * preferences, written files and quit requests. Each test adds components, calls Start, advances
 * frames or presses keys, and then asserts. The constructor and Dispose reset the static state
 * these tests change, because xUnit builds a fresh instance for every test and calls Dispose after
 * it.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

// Frame rate, screenshots, quitting and the small components.
public class FrameTests : SceneTest
{
	/// <summary>
	/// Clearing the static frame rate and forcing rift mode off gives every test the same starting
	/// point.
	/// </summary>
	public FrameTests()
	{
		FramerateManager.currentFrameRate = 0;
		CameraBase.globalRiftMode = false;
	}

	/// <summary>
	/// Restores the statics the tests alter: rift mode back to unset, the platform UI flag used by
	/// the quit test, and the cursor state that HideMouse changes.
	/// </summary>
	public override void Dispose()
	{
		CameraBase.globalRiftMode = null;
		PlatformUIManager.platformUIInProgress = false;
		Screen.showCursor = true;
		Screen.lockCursor = false;
		base.Dispose();
	}

	/// <summary>
	/// Runs Math.Round(fps × seconds) frames of 1/fps seconds each. For example, 60 fps for 1.1 s
	/// gives 66 frames of about 16.7 ms, and 52 fps for 2.1 s gives 109.2 frames, which rounds to
	/// 109.
	/// </summary>
	private static void FramesAt(float fps, float seconds)
	{
		for (int i = 0; i < Math.Round(fps * seconds); i++)
		{
			PlayerLoop.RunFrame(1f / fps);
		}
	}

	[Fact]
	public void FrameRateIsMeasuredEachIntervalAndTheLabelIsColouredByIt()
	{
		FramerateManager manager = Add<FramerateManager>("Framerate");
		manager.logLowFPS = true;
		TextLabel label = Add<CCText>("FPS").gameObject.AddComponent<TextLabel>();
		label.gameObject.AddComponent<FramerateIndicator>();
		Start();
		// Running a little over one second lets at least one measuring interval end before the
		// label is read.
		FramesAt(60, 1.1f);
		Assert.Equal(60f, FramerateManager.currentFrameRate, 0);
		// The rate is shown zero-padded to three digits, and 60 fps is expected to be green.
		Assert.Equal("060 FPS", label.Text);
		Assert.Equal(Color.green, label.GetTextColor());
		Assert.Contains("Running in DX11 mode.", TakeLog());
		manager.showFramerate = false;
		FramesAt(60, 1);
		Assert.Equal(string.Empty, label.Text);
		// With logLowFPS set, 52 fps is expected to turn the label yellow and to be logged; 40 fps
		// turns it red.
		FramesAt(52, 2.1f);
		Assert.Equal("052 FPS", label.Text);
		Assert.Equal(Color.yellow, label.GetTextColor());
		Assert.Contains("FPS: 52", TakeLog());
		FramesAt(40, 1);
		Assert.Equal(Color.red, label.GetTextColor());
	}

	[Fact]
	public void FramerateFunctionsToggleFPSVsyncAndPrediction()
	{
		Bind("ToggleFPS", KeyCode.F, "ToggleVsync", KeyCode.V, "DecreasePredictionValue", KeyCode.Minus, "IncreasePredictionValue", KeyCode.Equals);
		Add<OVRManager>("OVR");
		FramerateManager manager = Add<FramerateManager>("Framerate");
		manager.nonVsyncPredictionValue = 0.0015f;
		Start();
		Frames(1);
		Assert.False(OVRHelper.IsVsyncing);
		Press(KeyCode.F);
		Assert.False(manager.showFramerate);
		Assert.Equal(0, PlayerPrefs.GetInt("alwaysShowFPS", 1));
		Press(KeyCode.V);
		Assert.True(OVRHelper.IsVsyncing);
		// Two decrements from 0.0015 are expected to stop at 0, and one increment from there gives
		// 0.001.
		Press(KeyCode.Minus);
		Frames(1);
		Press(KeyCode.Minus);
		Assert.Equal(0f, manager.nonVsyncPredictionValue);
		Press(KeyCode.Equals);
		Assert.Equal(0.001f, manager.nonVsyncPredictionValue, 5);

		// On a mobile build the vsync toggle is expected to leave vsync on. ResetPreferences turns
		// both the counter and vsync off on mobile, but turns both on on desktop and saves
		// vsyncEnabled as 1.
		Singleton<MobileBuild>.Instance.isMobileBuild = true;
		Frames(1);
		Press(KeyCode.V);
		Assert.True(OVRHelper.IsVsyncing);
		manager.ResetPreferences();
		Assert.False(manager.showFramerate || manager.vsyncEnabled);
		Singleton<MobileBuild>.Instance.isMobileBuild = false;
		manager.ResetPreferences();
		Assert.True(manager.showFramerate && manager.vsyncEnabled);
		Assert.Equal(1, PlayerPrefs.GetInt("vsyncEnabled"));
	}

	[Fact]
	public void VsyncToggleIsRestoredAfterARestart()
	{
		Bind("ToggleVsync", KeyCode.V);
		Add<OVRManager>("OVR");
		Add<FramerateManager>("Framerate");
		Start();
		Frames(1);
		Press(KeyCode.V);
		// Quit followed by PlayerLoop.Reset acts as a restart, and the recreated FramerateManager
		// is expected to restore vsync from the saved preference.
		Application.Quit();
		PlayerLoop.Reset();
		new GameObject("OVR", typeof(OVRManager));
		FramerateManager restarted = new GameObject("Framerate", typeof(FramerateManager)).GetComponent<FramerateManager>();
		Frames(1);
		Assert.True(restarted.vsyncEnabled);
		Assert.True(OVRHelper.IsVsyncing);
	}

	[Fact]
	public void ForceD3D9OnTheCommandLineMeansDX9Mode()
	{
		// Runs the Example program in its own process so that the -force-d3d9 switch is read at
		// startup.
		ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " -force-d3d9");
		start.RedirectStandardInput = start.RedirectStandardOutput = true;
		using (Process example = Process.Start(start))
		{
			// Escape on standard input is expected to end the program. ReadToEnd comes before
			// WaitForExit because waiting first can deadlock once the redirected output buffer
			// fills.
			example.StandardInput.WriteLine("Escape");
			string output = example.StandardOutput.ReadToEnd();
			example.WaitForExit();
			Assert.Contains("Running in DX9 mode.", output);
		}
	}

	/// <summary>
	/// Reads the width from the PNG header. The 8-byte signature is followed by the IHDR chunk's
	/// length and type, so bytes 16 to 19 hold the width in big-endian order; a width of 128 is
	/// stored as 0, 0, 0, 0x80.
	/// </summary>
	private static int PngWidth(string path)
	{
		byte[] png = File.ReadAllBytes(path);
		return (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
	}

	[Fact]
	public void ScreenshotsAreNumberedAfterTheHighestExistingOne()
	{
		string folder = Path.Combine(dataPath, "Screenshots");
		ScreenshotCapture capture = Add<ScreenshotCapture>("Capture");
		// With superScaling 2 on a 64×32 screen, the first screenshot is expected to be 128 pixels
		// wide.
		capture.superScaling = 2;
		Screen.SetResolution(64, 32, false, 60);
		Start();
		Frames(1);
		Press(KeyCode.F12);
		Assert.Equal(128, PngWidth(Path.Combine(folder, "screenshot-1.png")));

		// Of these empty files only screenshot-7 carries a plain number, so the next capture is
		// expected to be numbered 8, ignoring screenshot-9-old and screenshot-x.
		File.WriteAllText(Path.Combine(folder, "screenshot-7.png"), string.Empty);
		File.WriteAllText(Path.Combine(folder, "screenshot-9-old.png"), string.Empty);
		File.WriteAllText(Path.Combine(folder, "screenshot-x.png"), string.Empty);
		ScreenshotCapture second = Add<ScreenshotCapture>("Second");
		// Clearing the first capture's hotkey means only the second one answers F12. Its image is
		// expected to be 64 pixels wide, and the folder then holds five files.
		capture.hotkeyForScreenshotCapture = KeyCode.None;
		Frames(1);
		Press(KeyCode.F12);
		Assert.Equal(64, PngWidth(Path.Combine(folder, "screenshot-8.png")));
		Assert.Equal(5, Directory.GetFiles(folder).Length);
	}

	[Fact]
	public void EscapeAndConfirmQuitEndTheGameButNotOnMobile()
	{
		Bind("ConfirmQuit", KeyCode.Q, "LaunchPlatformUI", KeyCode.P);
		ESCToQuit escape = Add<ESCToQuit>("Escape");
		// The escape component's own key is cleared, so the first Escape press cannot quit through
		// it.
		escape.keyToQuit = KeyCode.None;
		PlatformUIManager platform = Add<PlatformUIManager>("Platform");
		// On a mobile build, Escape, the platform UI key and ConfirmQuit are all expected to leave
		// quitting unrequested.
		Singleton<MobileBuild>.Instance.isMobileBuild = true;
		Start();
		Press(KeyCode.Escape);
		Press(KeyCode.P);
		Press(KeyCode.Q);
		Assert.False(PlayerLoop.QuitRequested);
		Singleton<MobileBuild>.Instance.isMobileBuild = false;
		// ConfirmQuit is ignored while the platform UI is in progress. Regaining focus clears that
		// flag, after which Q quits.
		PlatformUIManager.platformUIInProgress = true;
		Frames(1);
		Press(KeyCode.Q);
		Assert.False(PlayerLoop.QuitRequested);
		PlayerLoop.Focus(true);
		Assert.False(PlatformUIManager.platformUIInProgress);
		Frames(1);
		Press(KeyCode.Q);
		Assert.True(PlayerLoop.QuitRequested);

		PlayerLoop.Reset();
		new GameObject("Escape", typeof(ESCToQuit));
		Press(KeyCode.Escape);
		Assert.True(PlayerLoop.QuitRequested);
	}

	[Fact]
	public void SmallComponentsHideTheMouseResaturateReparentAndLoadResources()
	{
		Add<HideMouse>("HideMouse");
		Resaturate resaturate = Add<Resaturate>("Resaturate");
		ColorCorrectionCurves slow = Add<ColorCorrectionCurves>("Slow");
		ColorCorrectionCurves fast = Add<ColorCorrectionCurves>("Fast");
		slow.saturation = 0f;
		fast.saturation = 0.5f;
		// The expected values fit each curve rising by 0.5 per second from its own start once the
		// 1 s delay ends. Slow reads 0.25 at 0.5 s and about 0.55 at 1.1 s, while fast starts at
		// 0.5 and has reached 1 by 1.1 s.
		resaturate.colorCorrectionCurves = new ColorCorrectionCurves[] { slow, fast };
		resaturate.delayBeforeResaturating = 1f;
		resaturate.resaturationDurationInSeconds = 2f;
		StaticGeometry geometry = Add<StaticGeometry>("Geometry");
		geometry.intendedParent = Add<Transform>("World");
		geometry.initiallyActive = false;
		LoadResources resources = Add<LoadResources>("Resources");
		resources.assetPath = "Fonts";
		resources.outputDebugInfo = true;
		// LoadResources is expected to log the asset name without its .txt extension.
		Directory.CreateDirectory(Path.Combine(dataPath, "Resources", "Fonts"));
		File.WriteAllText(Path.Combine(dataPath, "Resources", "Fonts", "Title.txt"), "font");
		Start();
		Frames(1);
		// HideMouse hides and locks the cursor, and StaticGeometry is moved under its intended
		// parent and left inactive.
		Assert.False(Screen.showCursor);
		Assert.True(Screen.lockCursor);
		Assert.Same(geometry.intendedParent, geometry.transform.parent);
		Assert.False(geometry.gameObject.activeSelf);
		Assert.Contains("loaded: Title", TakeLog());

		Seconds(1);
		Assert.InRange(slow.saturation, 0f, 0.02f);
		Seconds(0.5f);
		Assert.InRange(slow.saturation, 0.23f, 0.27f);
		Seconds(0.6f);
		Assert.Equal(1f, fast.saturation);
		Assert.True(resaturate.enabled);
		Assert.InRange(slow.saturation, 0.5f, 0.6f);
		// Once every curve has reached 1, the component is expected to disable itself.
		Seconds(1);
		Assert.Equal(1f, slow.saturation);
		Assert.False(resaturate.enabled);
	}
}
