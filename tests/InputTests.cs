/*
 * Exercises InputHelper's static binding table: functions bound to keys, modifier combinations,
 * mouse buttons and InControl controls, queried as just pressed, held or as analog values. Tests
 * set key or control state, advance frames so InputHelper updates, and then query by function
 * name. Bindings persist in the static table between tests, so Dispose removes the functions used
 * here, detaches the shared pad and turns consumable key states back off.
 */
using InControl;
using UnityEngine;
using Xunit;

// Input functions and bindings, through InputHelper, InputBindings, MobileBuild and the InControl replacement.
public class InputTests : SceneTest
{
	private readonly InputHelper helper;
	/// <summary>
	/// Each test instance gets a fresh device, which is attached only by tests that call AttachPad.
	/// </summary>
	private readonly InputDevice pad = new InputDevice("Pad");

	public InputTests()
	{
		helper = Add<InputHelper>("Input");
	}

	private void AttachPad()
	{
		InputManager.AttachDevice(pad);
	}

	public override void Dispose()
	{
		foreach (string function in new string[] { "KeyJump", "KeySave", "SplitFire", "Removable", "PadFire", "PadBoost", "PadSteer", "PadThrust", "PadBrake" })
		{
			InputHelper.RemoveBindingsForFunction(function);
		}
		InputManager.DetachDevice(pad);
		InputHelper.supportConsumableKeyStates = false;
		base.Dispose();
	}

	[Fact]
	public void KeyBindingsWithModifiersAndSeveralBindingsPerFunction()
	{
		// With two keys on one function, either key triggers it.
		InputHelper.AddInputBinding("KeyJump", KeyCode.Space);
		InputHelper.AddInputBinding("KeyJump", KeyCode.J);
		// LeftControl acts as a modifier: S alone does not trigger KeySave, and releasing Control
		// ends the held state.
		InputHelper.AddInputBinding("KeySave", KeyCode.LeftControl, KeyCode.S);
		Start();
		Press(KeyCode.J);
		Assert.True(InputHelper.WasFunctionPressed("KeyJump"));
		Assert.True(InputHelper.IsFunctionPressed("KeyJump"));
		Press(KeyCode.S);
		Assert.False(InputHelper.WasFunctionPressed("KeySave"));
		Input.SetKey(KeyCode.LeftControl, true);
		Frames(1);
		Press(KeyCode.S);
		Assert.True(InputHelper.WasFunctionPressed("KeySave"));
		Assert.True(InputHelper.IsFunctionPressed("KeySave"));
		Input.SetKey(KeyCode.LeftControl, false);
		Frames(1);
		Assert.False(InputHelper.IsFunctionPressed("KeySave"));
	}

	[Fact]
	public void KeyAndMouseVariantsSplitOnMouseKeys()
	{
		// Mouse0 counts only for the ByMouse queries and F only for the ByKey ones.
		InputHelper.AddInputBinding("SplitFire", KeyCode.Mouse0);
		InputHelper.AddInputBinding("SplitFire", KeyCode.F);
		Start();
		Press(KeyCode.Mouse0);
		Assert.True(InputHelper.WasFunctionPressedByMouse("SplitFire"));
		Assert.True(InputHelper.IsFunctionPressedByMouse("SplitFire"));
		Assert.False(InputHelper.WasFunctionPressedByKey("SplitFire"));
		Assert.False(InputHelper.IsFunctionPressedByKey("SplitFire"));
		Press(KeyCode.F);
		Assert.True(InputHelper.WasFunctionPressedByKey("SplitFire"));
		Assert.True(InputHelper.IsFunctionPressedByKey("SplitFire"));
		Assert.False(InputHelper.IsFunctionPressedByMouse("SplitFire"));
	}

	[Fact]
	public void BindingsAreRemovedByIDOrByFunction()
	{
		// The copy starts with K and is then changed to L. Removing that one instance leaves kept
		// in force, and a removal takes effect without a frame.
		InputHelper.InputBinding kept = new InputHelper.InputBinding(KeyCode.K);
		InputHelper.InputBinding removed = new InputHelper.InputBinding(kept);
		removed.keyCode = KeyCode.L;
		InputHelper.AddInputBinding("Removable", kept);
		InputHelper.AddInputBinding("Removable", removed);
		InputHelper.AddInputBinding("Gone", KeyCode.G);
		Start();
		InputHelper.RemoveBinding(removed);
		InputHelper.RemoveBindingsForFunction("Gone");
		Input.SetKey(KeyCode.K, true);
		Input.SetKey(KeyCode.L, true);
		Input.SetKey(KeyCode.G, true);
		Frames(1);
		Assert.True(InputHelper.IsFunctionPressed("Removable"));
		InputHelper.RemoveBinding(kept);
		Assert.False(InputHelper.IsFunctionPressed("Removable"));
		Assert.False(InputHelper.IsFunctionPressed("Gone"));
	}

	[Fact]
	public void GamepadControlsPressHoldAndGiveAnalogValues()
	{
		InputHelper.AddInputBinding("PadFire", InputControlType.Action1);
		// Action2 counts only when LeftBumper is already held as it goes down. Action2 pressed
		// alone, or before the bumper, does not count.
		InputHelper.AddInputBinding("PadBoost", InputControlType.LeftBumper, InputControlType.Action2);
		InputHelper.AddInputBinding("PadSteer", InputControlType.LeftStickX);
		AttachPad();
		Start();
		pad.SetValue(InputControlType.Action1, 1f);
		Frames(1);
		// WasFunctionPressed is true only on the first frame of the hold, while IsFunctionPressed
		// stays true.
		Assert.True(InputHelper.WasFunctionPressed("PadFire"));
		Assert.True(InputHelper.WasFunctionPressedByController("PadFire"));
		Frames(1);
		Assert.False(InputHelper.WasFunctionPressed("PadFire"));
		Assert.True(InputHelper.IsFunctionPressed("PadFire"));

		pad.SetValue(InputControlType.Action2, 1f);
		Frames(1);
		Assert.False(InputHelper.WasFunctionPressedByController("PadBoost"));
		pad.SetValue(InputControlType.Action2, 0f);
		pad.SetValue(InputControlType.LeftBumper, 1f);
		Frames(1);
		pad.SetValue(InputControlType.Action2, 1f);
		Frames(1);
		Assert.True(InputHelper.WasFunctionPressedByController("PadBoost"));
		Assert.True(InputHelper.IsFunctionPressed("PadBoost"));

		pad.SetValue(InputControlType.LeftStickX, -0.6f);
		// Analog values are read at query time, so no frame is needed.
		Assert.Equal(-0.6f, InputHelper.GetAnalogValue("PadSteer"));
	}

	[Fact]
	public void AnalogValuesTakeTheStrongestBindingPerSign()
	{
		// The expected values fit summing each function's strongest positive and strongest
		// negative input, with a trailing true flipping a binding's sign. At first: 0.3 + (−0.5) =
		// −0.2, since the stick is ignored without Back. With Back held the flipped stick gives
		// +0.9, so 0.9 − 0.5 = 0.4, and Q, filtered to negative only, changes nothing. With W at
		// 1: 1 − 0.5 = 0.5. Two functions add: 0.5 + (−1 from the flipped B) = −0.5.
		InputHelper.AddInputBinding("PadThrust", InputControlType.RightTrigger);
		InputHelper.AddInputBinding("PadThrust", InputControlType.LeftTrigger, InputHelper.InputBindingSignFilter.BothPositiveAndNegative, true);
		InputHelper.AddInputBinding("PadThrust", KeyCode.W);
		InputHelper.AddInputBinding("PadThrust", KeyCode.Q, InputHelper.InputBindingSignFilter.NegativeOnly);
		InputHelper.AddInputBinding("PadThrust", InputControlType.Back, InputControlType.LeftStickY, InputHelper.InputBindingSignFilter.PositiveOnly, true);
		InputHelper.AddInputBinding("PadBrake", KeyCode.B, InputHelper.InputBindingSignFilter.BothPositiveAndNegative, true);
		AttachPad();
		Start();
		pad.SetValue(InputControlType.RightTrigger, 0.3f);
		pad.SetValue(InputControlType.LeftTrigger, 0.5f);
		pad.SetValue(InputControlType.LeftStickY, -0.9f);
		Frames(1);
		Assert.Equal(0.3f - 0.5f, InputHelper.GetAnalogValue("PadThrust"), 4);
		pad.SetValue(InputControlType.Back, 1f);
		Input.SetKey(KeyCode.Q, true);
		Frames(1);
		Assert.Equal(0.9f - 0.5f, InputHelper.GetAnalogValue("PadThrust"), 4);
		Input.SetKey(KeyCode.W, true);
		Input.SetKey(KeyCode.B, true);
		Frames(1);
		Assert.Equal(0.5f, InputHelper.GetAnalogValue("PadThrust"), 4);
		Assert.Equal(-0.5f, InputHelper.GetAnalogValue("PadThrust", "PadBrake"), 4);
	}

	[Fact]
	public void MouseAxesAreReadByName()
	{
		// Mouse axes are named in lowercase, and z is the scroll wheel.
		Input.SetAxis("mouse x", 2f);
		Input.SetAxis("mouse y", -1f);
		Input.SetAxis("mouse z", 0.5f);
		Assert.Equal(2f, InputHelper.GetMouseX());
		Assert.Equal(-1f, InputHelper.GetMouseY());
		Assert.Equal(0.5f, InputHelper.GetMouseScrollWheel());
	}

	[Fact]
	public void FakedPressesCountForTheFrameAfterTheNextUpdate()
	{
		Start();
		Frames(1);
		// Faked presses sent between updates show only after the next update, count as controller
		// presses and last one frame. A faked was-press also reads as held, but a faked is-press
		// does not read as just pressed.
		InputHelper.SendFakedFunctionWasPressed("FakeWas");
		InputHelper.SendFakedFunctionIsPressed("FakeIs");
		Assert.False(InputHelper.WasFunctionPressed("FakeWas"));
		Frames(1);
		Assert.True(InputHelper.WasFunctionPressed("FakeWas"));
		Assert.True(InputHelper.WasFunctionPressedByController("FakeWas"));
		Assert.True(InputHelper.IsFunctionPressed("FakeWas"));
		Assert.True(InputHelper.IsFunctionPressed("FakeIs"));
		Assert.False(InputHelper.WasFunctionPressed("FakeIs"));
		Frames(1);
		Assert.False(InputHelper.WasFunctionPressed("FakeWas"));
		Assert.False(InputHelper.IsFunctionPressed("FakeIs"));
	}

	[Fact]
	public void ConsumedKeysReadFalseForTheRestOfTheFrame()
	{
		// A consumed key reads false for the rest of the frame. Passing true to WasKeyPressed
		// consumes E but not H, ConsumeAllKeyInput clears H for both overloads, and the next frame
		// reads H again.
		InputHelper.supportConsumableKeyStates = true;
		Start();
		Input.SetKey(KeyCode.E, true);
		Input.SetKey(KeyCode.H, true);
		Frames(1);
		Assert.True(InputHelper.WasKeyPressed(new KeyCode[] { KeyCode.E, KeyCode.A }, true));
		Assert.False(InputHelper.IsKeyPressed(KeyCode.E));
		Assert.True(InputHelper.IsKeyPressed(KeyCode.H));
		Input.SetKey(KeyCode.E, false);
		Frames(1);
		Assert.True(InputHelper.WasKeyReleased(KeyCode.E));
		InputHelper.ConsumeAllKeyInput();
		Assert.False(InputHelper.IsKeyPressed(KeyCode.H));
		Assert.False(InputHelper.IsKeyPressed(new KeyCode[] { KeyCode.H }));
		Frames(1);
		Assert.True(InputHelper.IsKeyPressed(KeyCode.H));
	}

	[Fact]
	public void MobileBuildEnablesOneBindingSetAndDisablesTheOther()
	{
		// Outside a mobile build the mobile set is expected to be disabled, and disabling an
		// InputBindings component drops its functions at once.
		InputBindings mobile = Bind("MobileOnly", KeyCode.M);
		InputBindings desktop = Bind("DesktopOnly", KeyCode.D);
		MobileBuild build = Add<MobileBuild>("MobileBuild");
		build.inputBindingsToEnableForMobile = new InputBindings[] { mobile };
		build.inputBindingsToDisableForMobile = new InputBindings[] { desktop };
		Start();
		Input.SetKey(KeyCode.M, true);
		Input.SetKey(KeyCode.D, true);
		Frames(1);
		Assert.False(mobile.enabled);
		Assert.False(InputHelper.IsFunctionPressed("MobileOnly"));
		Assert.True(InputHelper.IsFunctionPressed("DesktopOnly"));
		desktop.enabled = false;
		Assert.False(InputHelper.IsFunctionPressed("DesktopOnly"));
	}

	[Fact]
	public void InControlMessagesReachDebugOnlyWithShowDebugInfo()
	{
		Start();
		Frames(1);
		// Without showDebugInfo, attaching logs nothing; with it, both the detach and the attach
		// are logged.
		AttachPad();
		Assert.DoesNotContain("attached device Pad", TakeLog());
		helper.showDebugInfo = true;
		InputManager.DetachDevice(pad);
		AttachPad();
		string log = TakeLog();
		Assert.Contains("detached device Pad", log);
		Assert.Contains("attached device Pad", log);
	}
}
