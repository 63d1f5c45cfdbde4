/*
 * Xunit scene tests for GameObjectTween, GameObjectTweenManager and TriggerZoneController, built
 * on the SceneTest helpers. Each test adds components, calls Start before Play or stepping time,
 * then advances seconds, frames or key presses and asserts transforms, flags, logs and volumes.
 */
using UnityEngine;
using Xunit;

// Tweens and trigger zones.
public class TweenTests : SceneTest
{
	[Fact]
	public void TweenWaitsItsManagedDelayThenEasesToTheTarget()
	{
		// With a multiplier of 0.5, managed time runs at half speed. After 0.9 real seconds only
		// 0.45 managed seconds have passed, which is still inside the 0.5 s delay. At 2.0 s it is
		// 1.0 managed, so the tween is 0.5 s into its 1 s run, about halfway. At 3.1 s it is 1.55
		// managed, past the 1.5 s end.
		Add<TimeController>("Time").TimeMultiplier = 0.5f;
		GameObjectTween tween = Add<GameObjectTween>("Tweened");
		tween.delayBeforeTweenStarts = 0.5f;
		tween.tweenDurationInSeconds = 1f;
		tween.targetPosition = new Vector3(10, 0, 0);
		tween.targetLocalScale = new Vector3(2, 2, 2);
		tween.targetRotation = Quaternion.Euler(0, 90, 0);
		Start();
		tween.Play();
		// The Seconds calls add up to 0.9, 2.0 and 3.1 real seconds. Halfway gives position 5 and
		// a scale of 1.5, between 1 and 2.
		Seconds(0.9f);
		Assert.Equal(Vector3.zero, tween.transform.localPosition);
		Seconds(1.1f);
		Near(new Vector3(5, 0, 0), tween.transform.localPosition, 0.3f);
		Near(new Vector3(1.5f, 1.5f, 1.5f), tween.transform.localScale, 0.1f);
		Assert.False(tween.IsComplete());
		Seconds(1.1f);
		Assert.True(tween.IsComplete());
		Near(new Vector3(10, 0, 0), tween.transform.localPosition);
		Near(new Vector3(0, 90, 0), tween.transform.localEulerAngles, 0.1f);
	}

	[Fact]
	public void TweenInRealTimeWithoutSmoothStepMovesLinearly()
	{
		// A zero multiplier would freeze managed time, so any movement here proves real time is
		// used. Linear easing over 2 s gives 0.5 / 2 × 8 = 2 at half a second.
		Add<TimeController>("Time").TimeMultiplier = 0f;
		GameObjectTween tween = Add<GameObjectTween>("Tweened");
		tween.useManagedTime = false;
		tween.useSmoothStep = false;
		tween.tweenDurationInSeconds = 2f;
		tween.targetPosition = new Vector3(8, 0, 0);
		Start();
		tween.Play();
		Seconds(0.5f);
		Near(new Vector3(2, 0, 0), tween.transform.localPosition, 0.2f);
	}

	[Fact]
	public void TweenInWorldSpaceTakesItsStatesFromOtherObjects()
	{
		Transform parent = Add<Transform>("Parent");
		parent.position = new Vector3(100, 0, 0);
		Transform from = Add<Transform>("From");
		from.position = new Vector3(1, 2, 3);
		Transform to = Add<Transform>("To");
		to.position = new Vector3(4, 5, 6);
		to.localScale = Vector3.zero;
		// The parent sits at x = 100, yet world-space repositioning must still land the child at
		// (4, 5, 6). The AudioSource shows that tweening to zero scale disables it.
		Transform moved = Add<AudioSource>("Moved").transform;
		moved.parent = parent;
		GameObjectTween tween = Add<GameObjectTween>("Tween");
		tween.tweenOtherGameObject = moved.gameObject;
		tween.repositionInWorldSpace = true;
		tween.rotateInWorldSpace = true;
		tween.useInitialStateFromOtherObject = from;
		tween.useTargetStateFromOtherObject = to;
		tween.tweenDurationInSeconds = 0f;
		Start();
		tween.Play();
		// Even with zero duration, Play snaps to the target at once but only reports completion
		// after one more frame.
		Assert.True(tween.IsComplete() == false);
		Near(new Vector3(4, 5, 6), moved.position);
		Assert.Equal(Vector3.zero, moved.localScale);
		Assert.False(moved.GetComponent<AudioSource>().enabled);
		Frames(1);
		Assert.True(tween.IsComplete());
	}

	[Fact]
	public void TriggerFunctionAndPlayAtStartupPlayTheTween()
	{
		// OnKey keeps its default trigger function and is expected to react to T. AtStart's
		// trigger is changed, so only playAtStartup can move it.
		Bind("TriggerTween", KeyCode.T);
		GameObjectTween onKey = Add<GameObjectTween>("OnKey");
		onKey.tweenDurationInSeconds = 0f;
		onKey.targetPosition = Vector3.one;
		GameObjectTween atStart = Add<GameObjectTween>("AtStart");
		atStart.tweenDurationInSeconds = 0f;
		atStart.targetPosition = Vector3.up;
		atStart.triggerFunction = "Nothing";
		atStart.playAtStartup = true;
		Start();
		Frames(1);
		Assert.Equal(Vector3.up, atStart.transform.localPosition);
		Assert.Equal(Vector3.zero, onKey.transform.localPosition);
		Press(KeyCode.T);
		Assert.Equal(Vector3.one, onKey.transform.localPosition);
	}

	[Fact]
	public void InEditModeTheSetNowFlagsCopyTheCurrentLocalState()
	{
		// In edit mode, each set-now flag copies the current local transform into the stored state
		// and then clears itself. Setting the initial state does not move the object back.
		PlayerLoop.EditMode = true;
		GameObjectTween tween = Add<GameObjectTween>("Tween");
		tween.playAtStartup = true;
		Start();
		tween.transform.localPosition = new Vector3(1, 2, 3);
		tween.setTargetFromCurrentTransformValuesNow = true;
		Frames(1);
		Assert.Equal(new Vector3(1, 2, 3), tween.targetPosition);
		Assert.False(tween.setTargetFromCurrentTransformValuesNow);
		tween.transform.localScale = new Vector3(3, 3, 3);
		tween.setInitialStateFromCurrentTransformValuesNow = true;
		Frames(1);
		Assert.Equal(new Vector3(3, 3, 3), tween.initialLocalScale);
		Assert.Equal(new Vector3(1, 2, 3), tween.transform.localPosition);
	}

	[Fact]
	public void ManagerKeepsTheFirstStateOfEachNameRestoresAndForgets()
	{
		// The manager is expected to keep only the first original state recorded for each object.
		GameObjectTweenManager manager = Add<GameObjectTweenManager>("Manager");
		GameObjectTween tween = Add<GameObjectTween>("Planet");
		tween.tweenDurationInSeconds = 0f;
		tween.targetPosition = new Vector3(5, 0, 0);
		Start();
		tween.Play();
		tween.targetPosition = new Vector3(9, 0, 0);
		tween.Play();
		// The second Play did not overwrite the stored zero position, so restoring returns to the
		// origin.
		manager.RestoreAllTweenedObjectsToOriginalState();
		Assert.Equal(Vector3.zero, tween.transform.localPosition);

		tween.Play();
		// Play has already moved the object to (9, 0, 0). After forgetting, the next Play records
		// that position as the new original, so restoring returns to 9 instead of 0.
		manager.ForgetAllTweenedObjectOriginalStates();
		tween.targetPosition = Vector3.one;
		tween.Play();
		manager.RestoreAllTweenedObjectsToOriginalState();
		Assert.Equal(new Vector3(9, 0, 0), tween.transform.localPosition);
	}

	private TriggerZone Zone(string name, Vector3 position, float size)
	{
		TriggerZone zone = Add<TriggerZone>(name);
		zone.transform.position = position;
		zone.triggerZoneSize = size;
		return zone;
	}

	[Fact]
	public void TriggerZonesInRangeActNearestFirstAndFirstEntriesOnce()
	{
		Add<TimeController>("Time");
		TourController tour = Add<TourController>("Tour");
		tour.infoTextLabel = Add<TextLabel>("Info");
		TriggerZoneController controller = Add<TriggerZoneController>("Zones");
		controller.showNearbyZoneDebugInfo = true;
		Transform traveller = Add<Transform>("Traveller");
		controller.triggerObject = traveller.gameObject;
		// The traveller is at the origin, so Near (z = 2) and Far (z = 8) are within size 10, but
		// OutOfRange (z = 50) is not. The log lists the zones sorted by distance.
		TriggerZone far = Zone("Far", new Vector3(0, 0, 8), 10);
		TriggerZone near = Zone("Near", new Vector3(0, 0, 2), 10);
		TriggerZone outOfRange = Zone("OutOfRange", new Vector3(0, 0, 50), 10);
		far.transform.parent = near.transform.parent = outOfRange.transform.parent = controller.transform;
		near.firstEntryAudioClip = AudioClip.Create("chime", 44100, 1, 44100, false);
		near.triggerTransitionOnEnter = Add<AppPhaseTransitionInfo>("NextPhase");
		MusicSource music = Add<MusicSource>("Music");
		music.audio.clip = AudioClip.Create("theme", 441000, 1, 44100, false);
		far.updateMusicWhileInRange = true;
		far.musicToPlay = music;
		far.updateInfoTextWhileInRange = true;
		far.infoTextID = 42;
		Start();
		Frames(2);
		Assert.Contains("zones within range (sorted from closest to furthest): Near, Far", TakeLog());
		Assert.True(near.triggerTransitionOnEnter.triggerTransitionNow);
		// Near's first-entry clip is expected to spawn a OneShotAudio object, while Far, still in
		// range, sets info text 42 and full music volume.
		Assert.NotNull(GameObject.Find("OneShotAudio"));
		Assert.Equal(42, tour.infoTextLabel.textID);
		Assert.Equal(1f, music.targetVolume);

		near.triggerTransitionOnEnter.triggerTransitionNow = false;
		// Leaving and re-entering must not retrigger Near's transition, because first-entry
		// actions fire only once.
		traveller.position = new Vector3(0, 0, 100);
		Frames(1);
		traveller.position = Vector3.zero;
		Frames(1);
		Assert.False(near.triggerTransitionOnEnter.triggerTransitionNow);

		// Once Far has no music, the music source's target volume is expected to drop to zero.
		far.musicToPlay = null;
		Frames(1);
		Assert.Equal(0f, music.targetVolume);
	}
}
