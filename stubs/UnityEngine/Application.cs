// Stand-in for part of Unity: Application, Screen, Debug, PlayerPrefs, Resources and the enums they use.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic, Indonesian, Italian, Japanese,
		Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
		Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional,
		Unknown
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		private static string dataFolder;

		// A Unity player's data folder: "Data" beside the running program unless the host sets another.
		public static string dataPath
		{
			get { return dataFolder ?? Path.Combine(AppContext.BaseDirectory, "Data"); }
			set { dataFolder = value; }
		}

		public static bool isPlaying { get { return !PlayerLoop.EditMode; } }
		/// <summary>
		/// The value is only stored here; the host runs the frames, unlike Unity, which paces
		/// rendering to the target frame rate.
		/// </summary>
		public static int targetFrameRate { get; set; }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static void Quit()
		{
			PlayerLoop.Quit();
		}

		// The renderer is not rebuilt: the screenshot is a blank PNG of the screen's size times superSize.
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			Texture2D blank = new Texture2D(Screen.width * scale, Screen.height * scale);
			File.WriteAllBytes(filename, blank.EncodeToPNG());
		}
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen
	{
		private static Resolution resolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get { return resolution.width; } }
		public static int height { get { return resolution.height; } }
		public static Resolution currentResolution { get { return resolution; } }
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }

		/// <summary>
		/// The fullscreen flag is ignored here, unlike Unity, which also switches fullscreen mode.
		/// The size and refresh rate are just stored.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			resolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		/// <summary>
		/// Warnings and errors go to standard output unmarked, exactly as Log does, unlike Unity,
		/// which tags each message with its severity.
		/// </summary>
		public static void LogWarning(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine(message);
		}
	}

	// Kept in PlayerPrefs.txt in the data folder, written on each change.
	public static class PlayerPrefs
	{
		private static string loadedFrom;
		private static Dictionary<string, int> values = new Dictionary<string, int>();

		private static string FilePath { get { return Path.Combine(Application.dataPath, "PlayerPrefs.txt"); } }

		private static Dictionary<string, int> Values
		{
			get
			{
				if (loadedFrom != FilePath)
				{
					loadedFrom = FilePath;
					values = new Dictionary<string, int>();
					if (File.Exists(loadedFrom))
					{
						foreach (string line in File.ReadAllLines(loadedFrom))
						{
							int split = line.LastIndexOf('=');
							int value;
							if (split > 0 && int.TryParse(line.Substring(split + 1), out value))
							{
								values[line.Substring(0, split)] = value;
							}
						}
					}
				}
				return values;
			}
		}

		private static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> pair in Values)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			Directory.CreateDirectory(Application.dataPath);
			File.WriteAllLines(FilePath, lines);
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
	}

	public static class Resources
	{
		// A TextAsset for each file in <dataPath>/Resources/<path>, named after the file.
		public static Object[] LoadAll(string path)
		{
			string folder = Path.Combine(Application.dataPath, "Resources", path);
			List<Object> assets = new List<Object>();
			if (Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					TextAsset asset = new TextAsset(File.ReadAllText(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					assets.Add(asset);
				}
			}
			return assets.ToArray();
		}
	}
}
