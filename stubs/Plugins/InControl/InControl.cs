// Stand-in for the InControl gamepad library: a small working replacement. With no gamepad attached the active
// device's controls read zero; a stand-in gamepad that the host attaches reports the values the host gives it.
using System;
using System.Collections.Generic;

namespace InControl
{
	public enum InputControlType
	{
		None,
		LeftStickX, LeftStickY, RightStickX, RightStickY,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		Action1, Action2, Action3, Action4,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		LeftStickButton, RightStickButton,
		Start, Back
	}

	public enum LogMessageType
	{
		Info,
		Warning,
		Error
	}

	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}

	public static class Logger
	{
		public static event Action<LogMessage> OnLogMessage;

		internal static void Log(string text, LogMessageType type)
		{
			if (OnLogMessage != null)
			{
				OnLogMessage(new LogMessage { text = text, type = type });
			}
		}
	}

	public class InputControl
	{
		private bool pressedAtLastUpdate;

		public float Value { get; internal set; }
		public bool IsPressed { get { return Value != 0f; } }

		// True for the one InputManager.Update after the control became pressed.
		public bool WasPressed { get; private set; }

		internal void Update()
		{
			WasPressed = IsPressed && !pressedAtLastUpdate;
			pressedAtLastUpdate = IsPressed;
		}
	}

	public class InputDevice
	{
		private Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

		public string Name { get; private set; }

		public InputDevice(string name)
		{
			Name = name;
		}

		public InputControl GetControl(InputControlType controlType)
		{
			InputControl control;
			if (!controls.TryGetValue(controlType, out control))
			{
				control = new InputControl();
				controls.Add(controlType, control);
			}
			return control;
		}

		// Host control: the value the stand-in gamepad reports for a control.
		public void SetValue(InputControlType controlType, float value)
		{
			GetControl(controlType).Value = value;
		}

		internal void Update()
		{
			foreach (InputControl control in controls.Values)
			{
				control.Update();
			}
		}
	}

	public static class InputManager
	{
		private static InputDevice nullDevice = new InputDevice("None");
		private static List<InputDevice> devices = new List<InputDevice>();

		public static InputDevice ActiveDevice { get { return devices.Count > 0 ? devices[devices.Count - 1] : nullDevice; } }

		public static void Setup()
		{
			Logger.Log("InControl: set up with " + devices.Count + " device(s) attached.", LogMessageType.Info);
		}

		public static void Update()
		{
			foreach (InputDevice device in devices)
			{
				device.Update();
			}
		}

		// Host control: attaches a stand-in gamepad, which becomes the active device.
		public static void AttachDevice(InputDevice device)
		{
			devices.Add(device);
			Logger.Log("InControl: attached device " + device.Name + ".", LogMessageType.Info);
		}

		public static void DetachDevice(InputDevice device)
		{
			if (devices.Remove(device))
			{
				Logger.Log("InControl: detached device " + device.Name + ".", LogMessageType.Warning);
			}
		}
	}
}
