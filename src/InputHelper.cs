/*
 * Keeps a static registry that maps function names to lists of key or InControl gamepad bindings,
 * and answers per-frame queries about them. Bindings are added with AddInputBinding, directly or
 * through InputBindings components, and removed by function name or by binding ID. Each frame,
 * Update promotes queued faked presses into the lists the queries read, can snapshot every
 * KeyCode's state so callers can consume keys, then advances InControl's InputManager. A function
 * counts as pressed when any one of its bindings has its main input pressed and, if set, its
 * modifier held.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using InControl;
using System;

// this class stores all of the named "functions" defined in the app.
// Each named function can get its value from a combination of keyboard (mouse, and joystick) and
// mouse (gamepad) inputs.
// This class is responsible for looping through all defined functions and accumulating input states
// for that function based on the bindings for that function in a special dictionary data structure.
// NOTE for keyboard and mouse input, this class provides utility functions for fetching some
// common states such as whether the spacebar or enter keys were pressed on the current frame...
public class InputHelper : MonoBehaviour {

	/// <summary>
	/// Snapshot of one key's three Unity states for the current frame, kept in allKeyCodeStates
	/// only while supportConsumableKeyStates is on.
	/// </summary>
	internal class KeyCodeStates {
		public bool wasPressed;
		public bool isPressed;
		public bool wasReleased;

		public KeyCodeStates(bool wasPressed, bool isPressed, bool wasReleased) { this.wasPressed = wasPressed; this.isPressed = isPressed;  this.wasReleased = wasReleased; }
	}
	/// <summary>
	/// When true, key queries read a per-frame snapshot that callers can consume, so a key taken by
	/// one caller reads false for later queries in the same frame; when false, queries go straight
	/// to Unity's Input and consumeKeyState has no effect.
	/// </summary>
	public static bool supportConsumableKeyStates = false;
	/// <summary>
	/// Filled by UpdateCurrentKeyCodeState; consumption removes single entries and
	/// ConsumeAllKeyInput removes all of them until the next Update rebuilds the map.
	/// </summary>
	private static Dictionary<KeyCode, KeyCodeStates> allKeyCodeStates = new Dictionary<KeyCode, KeyCodeStates>();
	/// <summary>
	/// Cache of every KeyCode enum value, built on the first snapshot so later frames skip
	/// Enum.GetValues.
	/// </summary>
	private static KeyCode[] allKeyCodes = null;

	public enum InputBindingDevice { Key = 0, Controller = 2 }
	public enum InputBindingGamepadConfig { Button, Axis, ButtonWithButtonModifier, ButtonWithAxisModifier, AxisWithButtonModifier, AxisWithAxisModifier }
	/// <summary>
	/// Applied in GetAnalogValue after inversion: PositiveOnly zeroes negative values and
	/// NegativeOnly zeroes positive ones; the boolean pressed queries ignore it.
	/// </summary>
	public enum InputBindingSignFilter { BothPositiveAndNegative, PositiveOnly, NegativeOnly }
	[Serializable]
	public class InputBinding : IComparable {
		public bool foldout;							// foldout state in the inspector
		public string function = string.Empty;			// friendly identifier name

		/// <summary>
		/// Identity used by RemoveBinding; each constructor, the copy constructor included, assigns
		/// a fresh Guid, so a duplicate is a separate binding for removal.
		/// </summary>
		public System.Guid ID;

		public InputBindingDevice bindingDevice;		// either keyboard or controller (actual gamepad control types not handled by an input manager)
		public InputBindingSignFilter signFilter;		// this lets us apply a "deadzone" to the positive or negative edge of this input
		public bool inverted;							// inverts any analog values

		// for keyboard and mouse states
		public KeyCode modifierKeyCode;
		public KeyCode keyCode;

		// for gamepad states
		public bool useControlModifier;						// useful for handling keyboard/mouse <-> gamepad differences
		public InputControlType controlType;				// if defined, we use this control (based on the active gamepad)
		/// <summary>
		/// Ignored unless useControlModifier is true, and then it only has to be held, even for
		/// WasFunctionPressed.
		/// </summary>
		public InputControlType modifierControlType;		// if the control requires a different button on the same gamepad

		public InputBinding() {
			this.ID = System.Guid.NewGuid();
			this.bindingDevice = InputBindingDevice.Key;
			this.signFilter = InputBindingSignFilter.BothPositiveAndNegative;
			this.inverted = false;
			this.modifierKeyCode = KeyCode.None;
			this.keyCode = KeyCode.None;
			this.foldout = true;
		}
		/// <summary>
		/// Copies every setting, including the function name, but takes a new ID and reopens the
		/// foldout, so the copy is added and removed independently of its source.
		/// </summary>
		public InputBinding(InputBinding bindingToDuplicate) {
			ID = System.Guid.NewGuid();
			this.function = bindingToDuplicate.function;
			this.foldout = true;
			this.bindingDevice = bindingToDuplicate.bindingDevice;
			this.signFilter = bindingToDuplicate.signFilter;
			this.inverted = bindingToDuplicate.inverted;
			this.keyCode = bindingToDuplicate.keyCode;
			this.modifierKeyCode = bindingToDuplicate.modifierKeyCode;
			this.useControlModifier = bindingToDuplicate.useControlModifier;
			this.controlType = bindingToDuplicate.controlType;
			this.modifierControlType = bindingToDuplicate.modifierControlType;
		}

		public InputBinding(KeyCode keyCode, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
			this.ID = System.Guid.NewGuid();
			this.bindingDevice = InputBindingDevice.Key;
			this.signFilter = signFilter;
			this.inverted = inverted;
			this.modifierKeyCode = KeyCode.None;
			this.keyCode = keyCode;
		}
		public InputBinding(KeyCode modifierKeyCode, KeyCode keyCode, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
			this.ID = System.Guid.NewGuid();
			this.bindingDevice = InputBindingDevice.Key;
			this.signFilter = signFilter;
			this.inverted = inverted;
			this.modifierKeyCode = modifierKeyCode;
			this.keyCode = keyCode;
		}
			
		public InputBinding(InputControlType controlType, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
			this.ID = System.Guid.NewGuid();
			this.bindingDevice = InputBindingDevice.Controller;
			this.useControlModifier = false;
			this.signFilter = signFilter;
			this.inverted = inverted;
			this.controlType = controlType;
		}
		public InputBinding(InputControlType modifierControlType, InputControlType controlType, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
			this.ID = System.Guid.NewGuid();
			this.bindingDevice = InputBindingDevice.Controller;
			this.useControlModifier = true;
			this.signFilter = signFilter;
			this.inverted = inverted;
			this.modifierControlType = modifierControlType;
			this.controlType = controlType;
		}

		/// <summary>
		/// Orders bindings by their ToString text, so bindings with a function name sort by that
		/// name first. A non-InputBinding argument throws InvalidCastException, and a null one
		/// throws NullReferenceException when its ToString is called.
		/// </summary>
		public int CompareTo(object obj) {
			InputBinding binding = (InputBinding)obj;
			return ToString().CompareTo(binding.ToString());
		}

		/// <summary>
		/// Builds a readable label; e.g. function Jump, modifier LeftShift, key Space, inverted and
		/// PositiveOnly give "'Jump':  Key LeftShift + Space  (Inverted) (+ only)".
		/// </summary>
		public override string ToString () {
			StringBuilder bindingText = new StringBuilder();
			if(!string.IsNullOrEmpty(function)) bindingText.Append("'" + function + "':  ");
			switch(bindingDevice) {
				case InputBindingDevice.Key:
				default:
					bindingText.Append("Key ");
					if(modifierKeyCode != KeyCode.None) {
						bindingText.Append(modifierKeyCode.ToString () + " + " + keyCode.ToString());
					}
					else {
						bindingText.Append(keyCode.ToString ());
					}
					break;
				case InputBindingDevice.Controller:
					bindingText.Append ("Controller ");
					if(useControlModifier) {
						bindingText.Append(modifierControlType.ToString () + " + " + controlType.ToString ());
					}
					else {
						bindingText.Append(controlType.ToString ());
					}
					break;
			}
			if(inverted) bindingText.Append ("  (Inverted)");
			if(signFilter == InputBindingSignFilter.PositiveOnly) bindingText.Append (" (+ only)");
			else if(signFilter == InputBindingSignFilter.NegativeOnly) bindingText.Append (" (- only)");
			return bindingText.ToString ();
		}
	}

	/// <summary>
	/// When set, InControl's log messages are forwarded to the Unity console by HandleOnLogMessage.
	/// </summary>
	public bool showDebugInfo;
	

	/// <summary>
	/// Function name to its bindings; created by the first AddInputBinding, so queries check it for
	/// null and report false or zero until then. The function is active if any one binding in its
	/// list is.
	/// </summary>
	private static Dictionary<string,List<InputBinding>> functionalInputBindings;

	/// <summary>
	/// Faked presses collect in the two queues as they are sent and move into the two lists at the
	/// start of Update; queries read only the lists, so a faked press shows after the next Update
	/// and lasts until the one after.
	/// </summary>
	private static List<string> fakedFunctionIsPressedQueue = new List<string>();
	private static List<string> fakedFunctionWasPressedQueue = new List<string>();
	private static List<string> fakedFunctionIsPressedList = new List<string>();
	private static List<string> fakedFunctionWasPressedList = new List<string>();

	/// <summary>
	/// With consumable states on, takes a first snapshot so queries made before the first Update
	/// have data; logging is hooked before InputManager.Setup so setup messages are forwarded too.
	/// </summary>
	void Start() {
		if(supportConsumableKeyStates) {
			UpdateCurrentKeyCodeState();
		}

		InControl.Logger.OnLogMessage += HandleOnLogMessage;
		InputManager.Setup();
	}

	void HandleOnLogMessage (LogMessage message)
	{
		// Messages are dropped unless showDebugInfo is set; unknown message types are logged as
		// plain info.
		if(showDebugInfo) {
			switch(message.type) {
				case LogMessageType.Info:
				default:
					Debug.Log (message.text);
					break;
				case LogMessageType.Warning:
					Debug.LogWarning(message.text);
					break;
				case LogMessageType.Error:
					Debug.LogError (message.text);
					break;
			}
		}
	}

	// Update is called once per frame
	void Update() {
		// Replace last frame's faked presses with those queued since, then empty the queues so
		// each faked press is reported for one Update cycle only.
		fakedFunctionIsPressedList.Clear();
		fakedFunctionWasPressedList.Clear();
		fakedFunctionIsPressedList.AddRange(fakedFunctionIsPressedQueue);
		fakedFunctionWasPressedList.AddRange(fakedFunctionWasPressedQueue);
		fakedFunctionIsPressedQueue.Clear();
		fakedFunctionWasPressedQueue.Clear();

		// Rebuilding the snapshot also restores any keys consumed during the previous frame.
		if(supportConsumableKeyStates) {
			UpdateCurrentKeyCodeState();
		}
		InputManager.Update();
	}

	private static void UpdateCurrentKeyCodeState() {
		allKeyCodeStates.Clear();

		// handle keyboard / general mouse key input
		if(allKeyCodes == null) {
			System.Array codeArray = System.Enum.GetValues(typeof(KeyCode));
			allKeyCodes = new KeyCode[codeArray.Length];
			int index = 0;
			foreach(KeyCode code in codeArray) {
				allKeyCodes[index] = code;
				index++;
			}
		}
		if(allKeyCodes != null) {
			for(int i = 0; i < allKeyCodes.Length; i++) {
				KeyCode keyCode = allKeyCodes[i];
				// The ContainsKey check keeps Add from throwing if the same KeyCode value appears
				// more than once in the enum's value list.
				if(!allKeyCodeStates.ContainsKey(keyCode)) {
					allKeyCodeStates.Add(keyCode, new KeyCodeStates(Input.GetKeyDown(keyCode), Input.GetKey(keyCode), Input.GetKeyUp(keyCode)));
				}
			}
		}
	}

	/// <summary>
	/// With consumable states on, a key missing from the snapshot, consumed earlier this frame or
	/// cleared by ConsumeAllKeyInput, reads false. Consuming removes the whole entry, so
	/// IsKeyPressed and WasKeyReleased then read false for that key too.
	/// </summary>
	public static bool WasKeyPressed(KeyCode keyCode, bool consumeKeyState = false) {
		if(supportConsumableKeyStates) {
			// this keycode should be in the list according to https://unity3d.com/learn/tutorials/modules/beginner/input/keyboard
			if(allKeyCodeStates.ContainsKey(keyCode)) {
				bool wasPressed = allKeyCodeStates[keyCode].wasPressed;
				if(consumeKeyState) allKeyCodeStates.Remove (keyCode);
				return wasPressed;
			}
			return false;
		}
		return Input.GetKeyDown(keyCode);
	}
	/// <summary>
	/// Checks every key instead of stopping at the first hit, so with consumeKeyState all listed
	/// keys are consumed; an empty array returns false.
	/// </summary>
	public static bool WasKeyPressed(KeyCode[] keyCodes, bool consumeKeyState = false) {
		bool wasPressed = false;
		foreach(KeyCode keyCode in keyCodes) {
			if(WasKeyPressed (keyCode, consumeKeyState)) wasPressed = true;
		}
		return wasPressed;
	}
	public static bool IsKeyPressed(KeyCode keyCode, bool consumeKeyState = false) {
		if(supportConsumableKeyStates) {
			// this keycode should be in the list according to https://unity3d.com/learn/tutorials/modules/beginner/input/keyboard
			if(allKeyCodeStates.ContainsKey(keyCode)) {
				bool isPressed = allKeyCodeStates[keyCode].isPressed;
				if(consumeKeyState) allKeyCodeStates.Remove (keyCode);
				return isPressed;
			}
			return false;
		}
		return Input.GetKey(keyCode);
	}
	/// <summary>
	/// Like the WasKeyPressed overload, every key is queried, so consumption applies to all of
	/// them.
	/// </summary>
	public static bool IsKeyPressed(KeyCode[] keyCodes, bool consumeKeyState = false) {
		bool isPressed = false;
		foreach(KeyCode keyCode in keyCodes) {
			if(IsKeyPressed (keyCode, consumeKeyState)) isPressed = true;
		}
		return isPressed;
	}
	public static bool WasKeyReleased(KeyCode keyCode, bool consumeKeyState = false) {
		if(supportConsumableKeyStates) {
			// this keycode should be in the list according to https://unity3d.com/learn/tutorials/modules/beginner/input/keyboard
			if(allKeyCodeStates.ContainsKey(keyCode)) {
				bool wasReleased = allKeyCodeStates[keyCode].wasReleased;
				if(consumeKeyState) allKeyCodeStates.Remove (keyCode);
				return wasReleased;
			}
			return false;
		}
		return Input.GetKeyUp(keyCode);
	}

	// allow us to tell if a certain keycode is a mouse keycode
	public static bool IsMouseKeyCode(KeyCode keyCode) {
		// Decides by the enum name's prefix, e.g. Mouse0 gives true while Space gives false.
		string keyCodeString = keyCode.ToString();
		if(keyCodeString.StartsWith("mouse") || keyCodeString.StartsWith("Mouse")) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Empties the snapshot, so every key query, and every function query that reads keys, returns
	/// false until the next Update rebuilds it; does nothing when consumable states are off.
	/// </summary>
	public static void ConsumeAllKeyInput() {
		if(supportConsumableKeyStates) {
			allKeyCodeStates.Clear();
		}
	}

	// define key bindings for named functions that can be pressed
	public static void AddInputBinding(string function, InputBinding inputBinding) {
		// A null function name makes the dictionary calls throw ArgumentNullException. The same
		// binding object added twice is stored twice and needs two RemoveBinding calls.
		if(functionalInputBindings == null) functionalInputBindings = new Dictionary<string,List<InputBinding>>();

		// first, make sure that this function has a corresponding list of InputBindings created for it..
		if(!functionalInputBindings.ContainsKey(function)) {
			functionalInputBindings.Add (function, new List<InputBinding>());
		}

		// finally, add the binding to the function's list
		functionalInputBindings[function].Add(inputBinding);
	}
	
	public static void AddInputBinding(string function, KeyCode keyCode, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
		AddInputBinding(function, new InputBinding(keyCode, signFilter, inverted));
	}
	
	// useful for key-combinations like ESC + BACKSPACE or CTRL + ALT + DELETE
	public static void AddInputBinding(string function, KeyCode modifierKeyCode, KeyCode keyCode, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
		AddInputBinding(function, new InputBinding(modifierKeyCode, keyCode, signFilter, inverted));
	}
	
	public static void AddInputBinding(string function, InputControlType controlType, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
		AddInputBinding(function, new InputBinding(controlType, signFilter, inverted));
	}
	
	// useful for defining two-button commands (such as pressing select along with an analog stick
	// on some (XBox) gamepads.  The assumption is that the modifierControlType is usually one of the button controls...
	public static void AddInputBinding(string function, InputControlType modifierControlType, InputControlType controlType, InputBindingSignFilter signFilter = InputBindingSignFilter.BothPositiveAndNegative, bool inverted = false) {
		AddInputBinding(function, new InputBinding(modifierControlType, controlType, signFilter, inverted));
	}
	
	// remove all bindings (regardless of input type) for a given function
	public static void RemoveBindingsForFunction(string function) {
		// Drops the function's whole list; an unknown name does nothing, and later queries for it
		// read false or zero.
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			functionalInputBindings.Remove(function);
		}
	}

	// remove any binding that has the same ID as the given binding
	public static void RemoveBinding(InputBinding bindingToRemove) {
		// Removes at most one entry, the first whose ID matches. If the binding names a registered
		// function, only that function's list is searched, even when no match is found there; with
		// an empty or unregistered name, every list is searched.
		if(functionalInputBindings != null) {
			// first, check within the specified function...
			if(!string.IsNullOrEmpty(bindingToRemove.function) && functionalInputBindings.ContainsKey(bindingToRemove.function)) {
				// find all of those function'd bindings...
				List<InputBinding> bindingsToSearch = functionalInputBindings[bindingToRemove.function];
				for(int i = 0; i < bindingsToSearch.Count; i++) {
					// if this one is the equivalent one to remove; remove it
					if(bindingsToSearch[i].ID == bindingToRemove.ID) {
						bindingsToSearch.RemoveAt(i);
						return;
					}
				}
			}
			else {
				// check all bindings...
				foreach(List<InputBinding> bindingsToSearch in functionalInputBindings.Values) {
					// if this one is the equivalent one to remove; remove it
					for(int i = 0; i < bindingsToSearch.Count; i++) {
						if(bindingsToSearch[i].ID == bindingToRemove.ID) {
							bindingsToSearch.RemoveAt(i);
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks only at key bindings whose main key is not a mouse button; the modifier may be any key
	/// and must be held. Controller bindings never match here, and faked presses are not consulted.
	/// </summary>
	public static bool IsFunctionPressedByKey(string function) {
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			foreach(InputBinding binding in functionalInputBindings[function]) {
				bool modifierDown = true;
				bool keyDown = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierDown = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None && !IsMouseKeyCode(binding.keyCode)) {
							keyDown = IsKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						break;
				}
				if(modifierDown && keyDown) return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Mirror of IsFunctionPressedByKey limited to main keys that are mouse buttons, e.g. a Mouse1
	/// binding matches while its modifier, if any, is held.
	/// </summary>
	public static bool IsFunctionPressedByMouse(string function) {
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			foreach(InputBinding binding in functionalInputBindings[function]) {
				bool modifierDown = true;
				bool keyDown = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierDown = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None && IsMouseKeyCode(binding.keyCode)) {
							keyDown = IsKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						break;
				}
				if(modifierDown && keyDown) return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Faked held presses win first; otherwise key bindings go through IsKeyPressed, so consumed
	/// keys read false, and controller bindings through InControl's active device, returning true
	/// at the first binding whose input and modifier are both held.
	/// </summary>
	public static bool IsFunctionPressed(string function) {
		if(fakedFunctionIsPressedList != null && fakedFunctionIsPressedList.Contains(function)) {
			return true;
		}
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			List<InputBinding> bindingsToCheck = functionalInputBindings[function];
			for(int i = 0; i < bindingsToCheck.Count; i++) {
				InputBinding binding = bindingsToCheck[i];
				bool modifierPressed = true;
				bool inputPressed = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierPressed = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None) {
							inputPressed = IsKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						// A controller modifier is checked only when useControlModifier is set;
						// otherwise modifierPressed stays true.
						if(binding.useControlModifier) {
							modifierPressed = InputManager.ActiveDevice.GetControl(binding.modifierControlType).IsPressed;
						}
						inputPressed = InputManager.ActiveDevice.GetControl(binding.controlType).IsPressed;
						break;
				}
				if(modifierPressed && inputPressed) return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Like IsFunctionPressedByKey, but the main key must have gone down this frame while the
	/// modifier only needs to be held.
	/// </summary>
	public static bool WasFunctionPressedByKey(string function) {
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			foreach(InputBinding binding in functionalInputBindings[function]) {
				bool modifierDown = true;
				bool keyDown = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierDown = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None && !IsMouseKeyCode(binding.keyCode)) {
							keyDown = WasKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						break;
				}
				if(modifierDown && keyDown) return true;
			}
		}
		return false;
	}
	public static bool WasFunctionPressedByMouse(string function) {
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			foreach(InputBinding binding in functionalInputBindings[function]) {
				bool modifierDown = true;
				bool keyDown = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierDown = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None && IsMouseKeyCode(binding.keyCode)) {
							keyDown = WasKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						break;
				}
				if(modifierDown && keyDown) return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Honors faked was-pressed functions, then checks only controller bindings; key bindings leave
	/// inputPressed false and never match.
	/// </summary>
	public static bool WasFunctionPressedByController(string function) {
		if(fakedFunctionWasPressedList != null && fakedFunctionWasPressedList.Contains(function)) {
			return true;
		}
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			List<InputBinding> bindingsToCheck = functionalInputBindings[function];
			for(int i = 0; i < bindingsToCheck.Count; i++) {
				InputBinding binding = bindingsToCheck[i];
				bool modifierPressed = true;
				bool inputPressed = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Controller:
						if(binding.useControlModifier) {
							modifierPressed = InputManager.ActiveDevice.GetControl(binding.modifierControlType).IsPressed;
						}
						inputPressed = InputManager.ActiveDevice.GetControl(binding.controlType).WasPressed;
						break;
					default:
						break;
				}
				if(modifierPressed && inputPressed) return true;
			}
		}
		return false;
	}
	/// <summary>
	/// The main input must go down this frame but the modifier only needs to be held, so holding
	/// LeftShift and then pressing Space fires a LeftShift + Space binding, while pressing Space
	/// first and LeftShift after does not.
	/// </summary>
	public static bool WasFunctionPressed(string function) {
		if(fakedFunctionWasPressedList != null && fakedFunctionWasPressedList.Contains(function)) {
			return true;
		}
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			List<InputBinding> bindingsToCheck = functionalInputBindings[function];
			for(int i = 0; i < bindingsToCheck.Count; i++) {
				InputBinding binding = bindingsToCheck[i];
				bool modifierPressed = true;
				bool inputPressed = false;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierPressed = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None) {
							inputPressed = WasKeyPressed(binding.keyCode);
						}
						break;
					case InputBindingDevice.Controller:
						if(binding.useControlModifier) {
							modifierPressed = InputManager.ActiveDevice.GetControl(binding.modifierControlType).IsPressed;
						}
						inputPressed = InputManager.ActiveDevice.GetControl(binding.controlType).WasPressed;
						break;
				}
				if(modifierPressed && inputPressed) return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Sums two functions' values, e.g. a left key bound inverted to one function and a right key
	/// to the other give -1, 1, or 0 when both are held.
	/// </summary>
	public static float GetAnalogValue(string function1, string function2) {
		float value1 = GetAnalogValue(function1);
		float value2 = GetAnalogValue(function2);
		return value1 + value2;
	}
	/// <summary>
	/// Keys give 1 when held and controls give InControl's value; each value is inverted, then
	/// sign-filtered, and counts only if its modifier is held. The largest positive and most
	/// negative values are added, e.g. 0.6, 1.0 and -0.3 return 0.7. Faked presses are not
	/// included.
	/// </summary>
	public static float GetAnalogValue(string function) {
		float positiveValue = 0.0f;
		float negativeValue = 0.0f;
		if(functionalInputBindings != null && functionalInputBindings.ContainsKey(function)) {
			foreach(InputBinding binding in functionalInputBindings[function]) {
				bool modifierDown = true;
				float analogValue = 0.0f;
				switch(binding.bindingDevice) {
					case InputBindingDevice.Key:
					default:
						if(binding.modifierKeyCode != KeyCode.None) {
							modifierDown = IsKeyPressed(binding.modifierKeyCode);
						}
						if(binding.keyCode != KeyCode.None) {
							analogValue = (IsKeyPressed(binding.keyCode) ? 1.0f : 0.0f);
						}
						break;
					case InputBindingDevice.Controller:
						if(binding.useControlModifier) {
							modifierDown = InputManager.ActiveDevice.GetControl(binding.modifierControlType).IsPressed;
						}
						analogValue = InputManager.ActiveDevice.GetControl(binding.controlType).Value;
						break;
				}
				if(binding.inverted) analogValue = -analogValue;
				if((binding.signFilter == InputBindingSignFilter.PositiveOnly && analogValue < 0) || (binding.signFilter == InputBindingSignFilter.NegativeOnly && analogValue > 0)) {
					analogValue = 0.0f;
				}
				if(modifierDown) {
					if(analogValue > 0 && analogValue > positiveValue) {
						positiveValue = analogValue;
					}
					else if(analogValue < 0 && analogValue < negativeValue) {
						negativeValue = analogValue;
					}
				}
			}
		}
		// With no bindings, or an unknown function, both parts stay 0 and the result is 0.
		return negativeValue + positiveValue;
	}
	
	public static float GetMouseX() {
		return Input.GetAxis("mouse x");
	}
	public static float GetMouseY() {
		return Input.GetAxis("mouse y");
	}
	public static float GetMouseScrollWheel() {
		return Input.GetAxis("mouse z");
	}

	/// <summary>
	/// Queues a held press that IsFunctionPressed reports after the next Update; repeated calls
	/// only add duplicate entries with the same effect.
	/// </summary>
	public static void SendFakedFunctionIsPressed(string function) {
		if(fakedFunctionIsPressedQueue == null) fakedFunctionIsPressedQueue = new List<string>();
		fakedFunctionIsPressedQueue.Add(function);
	}
	/// <summary>
	/// Also queues a held press, so a faked press reads true from WasFunctionPressed,
	/// WasFunctionPressedByController and IsFunctionPressed in the same Update cycle.
	/// </summary>
	public static void SendFakedFunctionWasPressed(string function) {
		if(fakedFunctionWasPressedQueue == null) fakedFunctionWasPressedQueue = new List<string>();
		fakedFunctionWasPressedQueue.Add(function);
		SendFakedFunctionIsPressed(function);
	}
}
