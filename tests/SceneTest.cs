using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the scripts hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The shared scene helper: each test starts from an empty scene with its own data folder, and builds its
/// objects under an inactive root that it activates, as Unity loads a scene.
/// </summary>
public abstract class SceneTest : IDisposable
{
	public const float Frame = 1f / 60f;
	protected readonly string dataPath;
	protected readonly GameObject root;
	private TextWriter console;
	private StringWriter log;

	protected SceneTest()
	{
		PlayerLoop.Reset();
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		dataPath = Path.Combine(Path.GetTempPath(), "tour-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Application.dataPath = dataPath;
		Application.systemLanguage = SystemLanguage.English;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Screen.SetResolution(1920, 1080, true, 60);
		root = new GameObject("Scene");
		root.SetActive(false);
		console = Console.Out;
		log = new StringWriter();
		Console.SetOut(log);
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		Console.SetOut(console);
		Directory.Delete(dataPath, true);
	}

	// What Debug wrote since the last call.
	protected string TakeLog()
	{
		string text = log.ToString();
		log.GetStringBuilder().Clear();
		return text;
	}

	protected T Add<T>(string name) where T : Component
	{
		GameObject child = new GameObject(name);
		child.transform.parent = root.transform;
		return child.GetComponent<T>() ?? child.AddComponent<T>();
	}

	protected InputBindings Bind(params object[] functionsAndKeys)
	{
		if (root.GetComponentsInChildren<InputHelper>(true).Length == 0)
		{
			root.AddComponent<InputHelper>();
		}
		InputBindings bindings = Add<InputBindings>("Bindings");
		for (int i = 0; i < functionsAndKeys.Length; i += 2)
		{
			InputHelper.InputBinding binding = new InputHelper.InputBinding((KeyCode)functionsAndKeys[i + 1]);
			binding.function = (string)functionsAndKeys[i];
			bindings.bindings.Add(binding);
		}
		return bindings;
	}

	protected void Start()
	{
		root.SetActive(true);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			PlayerLoop.RunFrame(Frame);
		}
	}

	protected static void Seconds(float seconds)
	{
		Frames((int)Math.Round(seconds / Frame));
	}

	protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
	}

	protected static void Press(params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			Input.SetKey(key, true);
		}
		PlayerLoop.RunFrame(Frame);
		foreach (KeyCode key in keys)
		{
			Input.SetKey(key, false);
		}
	}
}
