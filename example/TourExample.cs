/*
 * Builds a small two-stop tour scene in code and drives it frame by frame from text commands on
 * standard input. BuildScene creates every object under an inactive root, wires the tour
 * controller, stops and Bezier paths to one another, and only then activates the root. The
 * TourScene it returns keeps the objects that Describe reads. Main runs frames of a fixed 1/60 s,
 * either holding keys for one frame or waiting whole seconds, and after each command prints one
 * status line with the game time, both labels' text and the player's position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The parts of the tour's scene that the host reads.
/// </summary>
public class TourScene
{
	public GameObject root;
	public GameObject player;
	public TourController tourController;
	public TextLabel statusLabel;
	public TextLabel infoLabel;
	public TourStop firstStop;
	public TourStop secondStop;
	public TourPath pathThere;
	public TourPath pathBack;
}

/// <summary>
/// Plays Unity's part: builds the tour's scene as Unity would load it, then runs frames from commands read on
/// standard input.
/// </summary>
public static class TourExample
{
	/// <summary>
	/// Every frame Main runs has this fixed length, so "wait S" becomes S / FrameTime frames and 60
	/// frames make one simulated second.
	/// </summary>
	public const float FrameTime = 1f / 60f;

	public static TourScene BuildScene()
	{
		TourScene scene = new TourScene();
		// Loaded as Unity loads a scene: objects under an inactive root, fields set, then the root activated.
		scene.root = new GameObject("Scene");
		scene.root.SetActive(false);

		Child(scene.root, "InputHelper").AddComponent<InputHelper>();
		InputBindings bindings = Child(scene.root, "InputBindings").AddComponent<InputBindings>();
		// Each binding pairs a function name with a key. Main presses keys by KeyCode name, so an
		// input line "space" holds the key bound here to "Proceed".
		bindings.bindings.Add(Binding("Proceed", KeyCode.Space));
		bindings.bindings.Add(Binding("FastProceed", KeyCode.F));
		bindings.bindings.Add(Binding("VeryFastProceed", KeyCode.V));
		bindings.bindings.Add(Binding("ResetTour", KeyCode.R));
		bindings.bindings.Add(Binding("SlowDownTime", KeyCode.Z));
		bindings.bindings.Add(Binding("SpeedUpTime", KeyCode.X));

		Child(scene.root, "TimeController").AddComponent<TimeController>();
		Child(scene.root, "AudioController").AddComponent<AudioController>();
		Child(scene.root, "GameObjectTweenManager").AddComponent<GameObjectTweenManager>();
		Child(scene.root, "MobileBuild").AddComponent<MobileBuild>();

		// The language's strings come from the assembly's embedded resource "English.txt". If that
		// resource is absent, GetManifestResourceStream gives null and the StreamReader
		// constructor throws, so BuildScene stops before the root is activated.
		Language english = ScriptableObject.CreateInstance<Language>();
		english.name = "English";
		english.languageName = "English";
		using (StreamReader reader = new StreamReader(typeof(TourExample).Assembly.GetManifestResourceStream("English.txt")))
		{
			english.textStrings = new TextAsset(reader.ReadToEnd());
		}
		LanguageManager languageManager = Child(scene.root, "LanguageManager").AddComponent<LanguageManager>();
		languageManager.supportedLanguages = new Language[] { english };

		scene.player = Child(scene.root, "Player");
		scene.statusLabel = Label(scene.root, "StatusText");
		scene.infoLabel = Label(scene.root, "InfoText");

		// The stops are created before the paths because Path needs the stop each path ends at,
		// and Stop then needs the path. The result is a loop: Earth's path ends at the Moon, and
		// the Moon's path ends back at Earth.
		scene.firstStop = Child(scene.root, "Earth").AddComponent<TourStop>();
		scene.secondStop = Child(scene.root, "Moon").AddComponent<TourStop>();
		// Each path has three control points, which give two Bezier segments. The way back runs
		// through the mirrored midpoint (-30, -10, 60), so the two legs do not overlap.
		scene.pathThere = Path(scene.root, "EarthToMoon", scene.secondStop, new Vector3(0, 0, 0), new Vector3(30, 10, 60), new Vector3(0, 0, 120));
		scene.pathBack = Path(scene.root, "MoonToEarth", scene.firstStop, new Vector3(0, 0, 120), new Vector3(-30, -10, 60), new Vector3(0, 0, 0));
		Stop(scene.firstStop, scene.pathThere, 10);
		Stop(scene.secondStop, scene.pathBack, 11);

		scene.tourController = Child(scene.root, "TourController").AddComponent<TourController>();
		scene.tourController.playerObject = scene.player;
		scene.tourController.initialStop = scene.firstStop;
		scene.tourController.statusTextLabel = scene.statusLabel;
		scene.tourController.infoTextLabel = scene.infoLabel;
		// "Classic" matches the single route ID that Path gives every TourPath.
		scene.tourController.currentRouteID = "Classic";
		scene.tourController.startingUpTextID = 1;
		scene.tourController.readyTextID = 2;
		scene.tourController.autopilotTextID = 3;
		scene.tourController.warningTextID = 4;

		GameObject tools = Child(scene.root, "Tools");
		tools.AddComponent<ESCToQuit>();
		tools.AddComponent<ScreenshotCapture>();
		tools.AddComponent<FramerateManager>();

		scene.root.SetActive(true);
		return scene;
	}

	/// <summary>
	/// Parenting through the transform puts every object under the root, so the single
	/// SetActive(true) at the end of BuildScene reaches all of them.
	/// </summary>
	private static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		return child;
	}

	private static InputHelper.InputBinding Binding(string function, KeyCode key)
	{
		InputHelper.InputBinding binding = new InputHelper.InputBinding(key);
		binding.function = function;
		return binding;
	}

	private static TextLabel Label(GameObject parent, string name)
	{
		GameObject label = Child(parent, name);
		label.AddComponent<CCText>();
		label.AddComponent<MeshRenderer>();
		return label.AddComponent<TextLabel>();
	}

	/// <summary>
	/// Builds one child object per point, named Point0, Point1 and so on, placed at the given world
	/// position. The Bezier, animator and TourPath all sit on the same path object.
	/// </summary>
	private static TourPath Path(GameObject parent, string name, TourStop end, params Vector3[] points)
	{
		GameObject pathObject = Child(parent, name);
		CameraPathBezier bezier = pathObject.AddComponent<CameraPathBezier>();
		List<CameraPathBezierControlPoint> controlPoints = new List<CameraPathBezierControlPoint>();
		for (int i = 0; i < points.Length; i++)
		{
			GameObject point = Child(pathObject, "Point" + i);
			point.transform.position = points[i];
			controlPoints.Add(point.AddComponent<CameraPathBezierControlPoint>());
		}
		bezier.controlPoints = controlPoints.ToArray();
		// The animator's percentage grows by deltaTime × TimeMultiplier / pathTime each frame. At
		// a multiplier of 1, a leg therefore takes 8 s, which is 480 frames of FrameTime.
		pathObject.AddComponent<CameraPathBezierAnimator>().pathTime = 8f;
		TourPath tourPath = pathObject.AddComponent<TourPath>();
		tourPath.path = bezier;
		tourPath.routeIDs.Add("Classic");
		tourPath.tourStopAtEndOfPath = end;
		return tourPath;
	}

	private static void Stop(TourStop stop, TourPath path, int arrivalTextID)
	{
		stop.paths.Add(path);
		stop.arrivalTextID = arrivalTextID;
		stop.updateInfoTextOnArrival = true;
	}

	/// <summary>
	/// Newlines in the label text are flattened to spaces so that every report stays on one output
	/// line. Time is shown with two decimals in the invariant culture.
	/// </summary>
	public static string Describe(TourScene scene)
	{
		return string.Format(CultureInfo.InvariantCulture, "[{0:F2}s] status: {1} | info: {2} | player: {3}",
			Time.time, OneLine(scene.statusLabel.Text), OneLine(scene.infoLabel.Text), scene.player.transform.position);
	}

	private static string OneLine(string text)
	{
		return text.Replace("\n", " ");
	}

	// One command a line: key names held for one frame, an empty line for one frame, "wait S" for S seconds.
	public static void Main()
	{
		TourScene scene = BuildScene();
		string line;
		// Reading stops at the end of input, when ReadLine gives null, or as soon as a quit has
		// been requested, including partway through a wait.
		while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 2 && words[0] == "wait")
			{
				// For example, "wait 2.5" gives 2.5 / (1/60) = 150 frames. Rounding absorbs float
				// error, as in 0.5 / FrameTime = 29.99… becoming 30. A zero or negative time runs
				// no frames. A number that cannot be parsed makes float.Parse throw, which ends
				// Main. "wait" with any other word count goes to the key branch instead.
				int frames = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime);
				for (int i = 1; i <= frames && !PlayerLoop.QuitRequested; i++)
				{
					PlayerLoop.RunFrame(FrameTime);
					// Prints a progress line every 60 frames except on the last frame, because the
					// line after the command prints that one. For 150 frames, reports come at
					// frames 60 and 120 and then at the end.
					if (i % 60 == 0 && i < frames)
					{
						Console.WriteLine(Describe(scene));
					}
				}
			}
			else
			{
				List<KeyCode> keys = new List<KeyCode>();
				foreach (string word in words)
				{
					KeyCode key;
					// Parsing ignores case, so "space" and "Space" both work, and Enum.TryParse
					// also accepts numeric strings. Unknown words are reported, but the frame
					// still runs with the keys that did parse. An empty line runs one frame with
					// no key held.
					if (Enum.TryParse(word, true, out key))
					{
						keys.Add(key);
					}
					else
					{
						Console.WriteLine("unknown key: " + word);
					}
				}
				// The keys are held only for this one frame: they are set before RunFrame and
				// released right after it.
				keys.ForEach(key => Input.SetKey(key, true));
				PlayerLoop.RunFrame(FrameTime);
				keys.ForEach(key => Input.SetKey(key, false));
			}
			Console.WriteLine(Describe(scene));
		}
	}
}
