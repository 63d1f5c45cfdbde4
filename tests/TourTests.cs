/*
 * Runs the example tour end to end, and checks that Singleton returns the scene's component or
 * creates an object named after the type and reuses it.
 */
using UnityEngine;
using Xunit;

public class TourTests : SceneTest
{
	[Fact]
	public void GuidedTourTravelsFromTheFirstStopToTheSecond()
	{
		TourScene scene = TourExample.BuildScene();
		Frames(1);
		Assert.Equal("Starting up...", scene.statusLabel.Text);
		// 5.5 seconds of frames waits out the startup message.
		Seconds(5.5f);
		Assert.StartsWith("Ready", scene.statusLabel.Text);
		Assert.StartsWith("Earth", scene.infoLabel.Text);

		Press(KeyCode.Space);
		Assert.Equal("Autopilot engaged.", scene.statusLabel.Text);
		Seconds(4);
		Vector3 halfway = scene.player.transform.position;
		Assert.InRange(halfway.z, 40f, 80f);
		// Halfway through, the player is off the straight line between the stops (x > 10).
		Assert.True(halfway.x > 10f);

		Seconds(5);
		Assert.StartsWith("The Moon", scene.infoLabel.Text);
		Assert.StartsWith("Ready", scene.statusLabel.Text);
		// Arrival puts the player exactly at the second stop.
		Assert.Equal(new Vector3(0, 0, 120), scene.player.transform.position);
	}

	[Fact]
	public void SingletonIsTheScenesInstanceOrANewOne()
	{
		TimeController inScene = Add<TimeController>("Clock");
		Start();
		Assert.Same(inScene, Singleton<TimeController>.Instance);

		AudioController made = Singleton<AudioController>.Instance;
		Assert.Equal("AudioController", made.gameObject.name);
		Assert.Same(made, Singleton<AudioController>.Instance);
		Assert.Same(made, UnityEngine.Object.FindObjectOfType(typeof(AudioController)));
	}
}
