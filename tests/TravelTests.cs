/*
 * Tests travel on the example tour and on a minimal tour built by TweenPath. Proceed keys set
 * TimeController's multiplier and arrival resets it. R resets the tour, D switches routes, and
 * paths trigger tweens, sounds and music. Time keys move the multiplier and its gauge. ReadyTour
 * builds the example scene and waits past startup. Multiplier reads the singleton TimeController
 * on each use.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Tour travel options, time control, tweens and trigger zones.
public class TravelTests : SceneTest
{
	private TourScene ReadyTour()
	{
		TourScene scene = TourExample.BuildScene();
		Start();
		Seconds(5.5f);
		return scene;
	}

	private static float Multiplier { get { return Singleton<TimeController>.Instance.TimeMultiplier; } }

	[Fact]
	public void FastProceedsSetTheJourneyTimeAndArrivalDropsTheMultiplierBackToOne()
	{
		TourScene scene = ReadyTour();
		Press(KeyCode.F);
		// F sets the multiplier to 8/3; arrival follows within 3.1 s, and the multiplier is then
		// back to 1.
		Assert.Equal(8f / 3f, Multiplier, 3);
		Seconds(3.1f);
		Assert.StartsWith("The Moon", scene.infoLabel.Text);
		Assert.Equal(1f, Multiplier);

		Seconds(1.1f);
		Press(KeyCode.V);
		Assert.Equal(8f, Multiplier, 3);
		Press(KeyCode.F);
		// V sets 8 and a later F sets 8/3 again, so each proceed key sets the value rather than
		// scaling it.
		Assert.Equal(8f / 3f, Multiplier, 3);
	}

	[Fact]
	public void ASlowedMultiplierStaysAfterArrival()
	{
		TourScene scene = ReadyTour();
		Input.SetKey(KeyCode.Z, true);
		Seconds(1);
		Input.SetKey(KeyCode.Z, false);
		// Holding Z for a second takes the multiplier from 1 to about 0.5.
		Assert.InRange(Multiplier, 0.45f, 0.55f);
		Press(KeyCode.Space);
		Seconds(17);
		Assert.StartsWith("The Moon", scene.infoLabel.Text);
		// The slowed journey needs the longer wait, and the slowed value survives arrival.
		Assert.InRange(Multiplier, 0.45f, 0.55f);
	}

	[Fact]
	public void ResetTourRestoresTweenedObjectsAndThePlayersStartingPose()
	{
		TourScene scene = ReadyTour();
		GameObjectTween tween = Add<GameObjectTween>("Satellite");
		tween.targetPosition = new Vector3(5, 0, 0);
		scene.pathThere.tweensToTrigger = new GameObjectTween[] { tween };
		Press(KeyCode.Space);
		Seconds(2);
		// A tween in the path's trigger list reaches its target within 2 seconds of departure.
		Assert.Equal(new Vector3(5, 0, 0), tween.transform.localPosition);
		Assert.NotEqual(Vector3.zero, scene.player.transform.position);
		// R returns both the tween and the player to where they started.
		Press(KeyCode.R);
		Assert.Equal(Vector3.zero, tween.transform.localPosition);
		Assert.Equal(Vector3.zero, scene.player.transform.position);
	}

	[Fact]
	public void TheDKeySwitchesTheRouteAndDisabledPathsAreSkipped()
	{
		TourScene scene = ReadyTour();
		Press(KeyCode.D);
		Assert.Equal("DemoLoop", scene.tourController.currentRouteID);
		// The first stop has no path for DemoLoop.
		Assert.Null(scene.firstStop.GetPathByRouteID("DemoLoop"));
		Frames(1);
		Press(KeyCode.D);
		Assert.Equal("Classic", scene.tourController.currentRouteID);
		Assert.Same(scene.pathThere, scene.firstStop.GetPathByRouteID("Classic"));
		scene.pathThere.enabled = false;
		// A disabled path is not returned, so this Space finds nothing to follow; once it is
		// enabled again, the next Space engages.
		Assert.Null(scene.firstStop.GetPathByRouteID("Classic"));
		Press(KeyCode.Space);
		scene.pathThere.enabled = true;
		Frames(1);
		Press(KeyCode.Space);
		Assert.Equal("Autopilot engaged.", scene.statusLabel.Text);
	}

	/// <summary>
	/// Builds a two-stop tour with one Classic path and no animator, whose tweens of the given
	/// durations carry the travel. The second stop sets the info label to text ID 7 on arrival, so
	/// the label's textID shows when arrival happened. Startup is cut to 0.1 s and waited out.
	/// </summary>
	private TourPath TweenPath(bool waitForTweens, params float[] durations)
	{
		Bind("Proceed", KeyCode.Space, "VeryFastProceed", KeyCode.V);
		TourStop first = Add<TourStop>("First");
		TourStop second = Add<TourStop>("Second");
		TourPath path = Add<TourPath>("Path");
		path.routeIDs.Add("Classic");
		path.tourStopAtEndOfPath = second;
		path.waitForTweens = waitForTweens;
		List<GameObjectTween> tweens = new List<GameObjectTween>();
		foreach (float duration in durations)
		{
			GameObjectTween tween = Add<GameObjectTween>("Tween" + duration);
			tween.tweenDurationInSeconds = duration;
			tweens.Add(tween);
		}
		path.tweensToTrigger = tweens.ToArray();
		first.paths.Add(path);
		second.arrivalTextID = 7;
		TourController tour = Add<TourController>("Tour");
		tour.playerObject = Add<Transform>("Player").gameObject;
		tour.initialStop = first;
		tour.currentRouteID = "Classic";
		tour.infoTextLabel = Add<TextLabel>("Info");
		second.updateInfoTextOnArrival = true;
		tour.startupDurationInSeconds = 0.1f;
		Start();
		Seconds(0.5f);
		return path;
	}

	[Fact]
	public void APathWithoutAnAnimatorTravelsByItsTweensAndWaitsForThem()
	{
		TweenPath(true, 2f, 4f);
		Press(KeyCode.V);
		// V sets 4 here.
		Assert.Equal(4f, Multiplier);
		Seconds(0.5f);
		Assert.Equal(-1, Singleton<TourController>.Instance.infoTextLabel.textID);
		Seconds(0.6f);
		// Waiting on the 2 s and 4 s tweens, arrival comes between 0.5 s and 1.1 s, which matches
		// the 4 s tween at multiplier 4.
		Assert.Equal(7, Singleton<TourController>.Instance.infoTextLabel.textID);
	}

	[Fact]
	public void WithoutWaitForTweensThePathArrivesAtOnce()
	{
		TweenPath(false, 4f);
		Press(KeyCode.Space);
		Frames(2);
		// Without waiting, arrival comes within two frames although the tween lasts 4 s.
		Assert.Equal(7, Singleton<TourController>.Instance.infoTextLabel.textID);
	}

	[Fact]
	public void PathSoundsAndMusic()
	{
		TourScene scene = ReadyTour();
		MusicSource music = Add<MusicSource>("Music");
		// 441000 samples at 44100 Hz is a 10-second clip.
		music.audio.clip = AudioClip.Create("theme", 441000, 1, 44100, false);
		scene.pathThere.updateMusic = true;
		scene.pathThere.musicToPlay = music;
		scene.pathThere.audioClipToPlayAtPathStart = AudioClip.Create("whoosh", 44100, 1, 44100, false);
		scene.pathThere.audioClipToPlayAtPathEnd = AudioClip.Create("ding", 44100, 1, 44100, false);
		Press(KeyCode.Space);
		// The start clip plays through a temporary OneShotAudio object.
		Assert.NotNull(GameObject.Find("OneShotAudio"));
		Seconds(1);
		// Within a second the path's music is current on track 0.
		Assert.Same(music, Singleton<AudioController>.Instance.GetCurrentlyPlayingMusicByTrack(0));
		Seconds(8);
		// After arrival the end clip has made another OneShotAudio.
		Assert.NotNull(GameObject.Find("OneShotAudio"));

		scene.pathBack.updateMusic = true;
		Seconds(1);
		Press(KeyCode.Space);
		// pathBack updates music but names none, so proceeding sets the playing music's target
		// volume to 0.
		Assert.Equal(0f, music.targetVolume);
	}

	[Fact]
	public void HoldingTimeKeysMovesTheMultiplierAndTheGauge()
	{
		Bind("SlowDownTime", KeyCode.Z, "SpeedUpTime", KeyCode.X);
		TimeController time = Add<TimeController>("Time");
		time.targetFrameRate = 75;
		time.timeMultiplierGaugeObject = Add<Transform>("Gauge").gameObject;
		time.timeMultiplierGaugeAudioSource = Add<AudioSource>("GaugeSound");
		time.timeMultiplierGaugeAudioSource.clip = AudioClip.Create("hum", 44100, 1, 44100, false);
		time.timeMultiplierGaugeAudioSource.loop = true;
		Start();
		// Start applies targetFrameRate to Application.
		Assert.Equal(75, Application.targetFrameRate);
		Frames(1);
		Input.SetKey(KeyCode.Z, true);
		Seconds(1);
		Assert.Equal(0.5f, time.TimeMultiplier, 2);
		Assert.Equal(Frame, time.DeltaTime, 4);
		Assert.Equal(time.DeltaTime * time.TimeMultiplier, time.ManagedDeltaTime, 3);
		Assert.Equal(0.05f, time.timeMultiplierGaugeObject.transform.localScale.x, 3);
		Assert.True(time.timeMultiplierGaugeAudioSource.isPlaying);
		Assert.Equal(1f, time.timeMultiplierGaugeAudioSource.volume);
		// One second of Z takes the multiplier to 0.5 and ManagedDeltaTime is the frame time
		// scaled by it. The gauge scale reads 0.05, and the gauge sound plays at full volume with
		// pitch 1.75.
		Assert.Equal(1.75f, time.timeMultiplierGaugeAudioSource.pitch, 2);
		Seconds(2);
		// Two more seconds hold it at 0.
		Assert.Equal(0f, time.TimeMultiplier);
		Input.SetKey(KeyCode.Z, false);
		Seconds(0.5f);
		// Half a second after release the gauge sound is silent.
		Assert.Equal(0f, time.timeMultiplierGaugeAudioSource.volume);
		Input.SetKey(KeyCode.X, true);
		Seconds(3);
		// Three seconds of X bring it back up to 1.
		Assert.Equal(1f, time.TimeMultiplier);
	}

	[Fact]
	public void RotatingSelfSpinsAboutItsLocalOrTheWorldAxis()
	{
		// The multiplier is 0.5, and only World uses managed time.
		Add<TimeController>("Time").TimeMultiplier = 0.5f;
		Transform parent = Add<Transform>("Tilted");
		parent.rotation = Quaternion.Euler(0, 0, 90);
		RotatingSelf local = Add<RotatingSelf>("Local");
		local.transform.parent = parent;
		// A speed of π for one second turns Local 180° about its own y axis.
		local.rotationSpeed = Mathf.PI;
		RotatingSelf world = Add<RotatingSelf>("World");
		world.transform.parent = parent;
		world.originalBehavior = false;
		world.rotationSpeed = 90;
		world.useManagedTime = true;
		local.transform.localRotation = world.transform.localRotation = Quaternion.identity;
		Start();
		Seconds(1);
		Assert.Equal(180f, local.transform.localEulerAngles.y, 0);
		// World turns 90 per second at multiplier 0.5, which is 45° about world up, applied ahead
		// of the parent's 90° tilt.
		Near((Quaternion.AngleAxis(45, Vector3.up) * parent.rotation).eulerAngles, world.transform.rotation.eulerAngles, 0.1f);
	}
}
