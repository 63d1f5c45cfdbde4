// Stand-in for part of Unity: Input and Time. The host holds keys and sets axes; PlayerLoop.RunFrame advances them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
		private static HashSet<KeyCode> thisFrame = new HashSet<KeyCode>();
		private static HashSet<KeyCode> lastFrame = new HashSet<KeyCode>();
		private static Dictionary<string, float> axes = new Dictionary<string, float>();

		// Host control: holds or releases a key from the next frame on.
		public static void SetKey(KeyCode key, bool held)
		{
			if (held)
			{
				heldKeys.Add(key);
			}
			else
			{
				heldKeys.Remove(key);
			}
		}

		// Host control: the value GetAxis returns for this axis name.
		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		internal static void NextFrame()
		{
			lastFrame = thisFrame;
			thisFrame = new HashSet<KeyCode>(heldKeys);
		}

		internal static void Clear()
		{
			heldKeys.Clear();
			thisFrame.Clear();
			lastFrame.Clear();
			axes.Clear();
		}

		public static bool GetKey(KeyCode key) { return thisFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return thisFrame.Contains(key) && !lastFrame.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !thisFrame.Contains(key) && lastFrame.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }

		private static KeyCode KeyFromName(string name)
		{
			KeyCode key;
			if (!Enum.TryParse(name.Replace(" ", string.Empty), true, out key))
			{
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			}
			return key;
		}

		/// <summary>
		/// An axis name the host never set returns 0 here, unlike Unity, which throws an
		/// ArgumentException for an axis not set up.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float value;
			return axes.TryGetValue(axisName, out value) ? value : 0f;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance(float delta)
		{
			smoothDeltaTime = frameCount == 0 ? delta : smoothDeltaTime + (delta - smoothDeltaTime) * 0.2f;
			frameCount++;
			deltaTime = delta;
			time += delta;
			// This grows by each frame's delta, so it always equals time here, unlike Unity, where
			// it follows the wall clock.
			realtimeSinceStartup += delta;
		}

		internal static void Clear()
		{
			deltaTime = smoothDeltaTime = time = realtimeSinceStartup = 0;
			frameCount = 0;
		}
	}
}
