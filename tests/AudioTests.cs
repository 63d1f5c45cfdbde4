/*
 * Checks how AudioController and MusicSource behave over time: each test builds sources with
 * Music, calls Start, advances with Frames and Seconds, and asserts on volumes, fade targets,
 * sample positions, mute flags and spawned one-shot sources, all through the TimeController and
 * AudioController made in the constructor.
 */
using UnityEngine;
using Xunit;

// Music per track, fades, narration and mute, sound effects.
public class AudioTests : SceneTest
{
	private readonly TimeController time;
	private readonly AudioController audio;

	public AudioTests()
	{
		time = Add<TimeController>("Time");
		audio = Add<AudioController>("Audio");
	}

	// Clips at 1000 samples a second.
	private MusicSource Music(string name, int track = 0, AudioClip clip = null)
	{
		MusicSource music = Add<MusicSource>(name);
		// With playOnAwake off, a source starts only when the controller plays it, so each test
		// decides when playback begins.
		music.audio.playOnAwake = false;
		// 10000 samples at 1000 a second make a ten-second clip, so a playback percentage of 0.2
		// below means two seconds played.
		music.audio.clip = clip ?? AudioClip.Create(name, 10000, 1, 1000, false);
		music.trackNumber = track;
		return music;
	}

	private static OneShotAudioSource OneShot()
	{
		// Returns whichever OneShotAudioSource exists; the tests call it only while a single one
		// is alive.
		return (OneShotAudioSource)Object.FindObjectOfType(typeof(OneShotAudioSource));
	}

	[Fact]
	public void PlayMusicCrossfadesOnATrackAndKeepsThePositionOfTheSameClip()
	{
		MusicSource first = Music("First");
		MusicSource second = Music("Second");
		MusicSource sameClip = Music("SameClip", 0, second.audio.clip);
		Start();
		Frames(1);
		audio.PlayMusic(first, 1f, 1f);
		Seconds(1.1f);
		Assert.Equal(1f, first.CurrentVolume);
		Assert.Same(first, audio.GetCurrentlyPlayingMusicByTrack(0));

		// Playing the source that is already current only retargets its volume, here down to 0.5f.
		audio.PlayMusic(first, 0.5f, 1f);
		Seconds(1.1f);
		Assert.Equal(0.5f, first.CurrentVolume);

		// Another source on track 0 crossfades: both sources get a fade duration of 0.9, three
		// times the 0.3 passed in, and the old source targets 0 before it is stopped and rewound
		// to sample 0.
		audio.PlayMusic(second, 1f, 0.3f);
		Assert.Equal(0.9f, second.volumeFadeDurationInSeconds);
		Assert.Equal(0.9f, first.volumeFadeDurationInSeconds);
		Assert.Equal(0f, first.targetVolume);
		Seconds(1);
		Assert.True(first.IsFadedOut);
		Assert.False(first.audio.isPlaying);
		Assert.Equal(0, first.audio.timeSamples);
		Assert.Same(second, audio.GetCurrentlyPlayingMusicByTrack(0));

		// This is about one second of play at 1000 samples a second; sameClip shares this clip, so
		// it starts at this position rather than at 0.
		int position = second.TimeSamples;
		Assert.InRange(position, 900, 1100);
		audio.PlayMusic(sameClip, 1f, 0f);
		Assert.Equal(position, sameClip.audio.timeSamples);
		Frames(1);
		Assert.Equal(1f, sameClip.CurrentVolume);
		Assert.Equal(0f, second.CurrentVolume);
	}

	[Fact]
	public void CustomMusicReplacesListedSourcesAtFullVolumeAndPlayAtLocationParentsIt()
	{
		MusicSource listed = Music("Listed");
		MusicSource other = Music("Other");
		MusicSource custom = Music("Custom");
		MusicSource custom2 = Music("Custom2");
		audio.customMusic1 = custom;
		audio.customMusic1ReplacesMusic = new MusicSource[] { listed };
		audio.customMusic2 = custom2;
		audio.customMusic2ReplacesMusic = new MusicSource[] { listed, other };
		Transform radio = Add<Transform>("Radio");
		radio.position = new Vector3(1, 2, 3);
		Start();
		Frames(1);
		// listed appears in customMusic1ReplacesMusic, so customMusic1 plays instead at 1, not
		// 0.4, and moves under radio to radio's position; with no location, custom2 below stays
		// unparented at the origin.
		audio.PlayMusic(listed, 0.4f, 0f, false, radio);
		Assert.Equal(1f, custom.targetVolume);
		Assert.Equal(0f, listed.targetVolume);
		Assert.Same(radio, custom.transform.parent);
		Assert.Equal(radio.position, custom.transform.position);

		audio.PlayMusic(other, 0.4f, 0f);
		Assert.Equal(1f, custom2.targetVolume);
		Assert.Null(custom2.transform.parent);
		Assert.Equal(Vector3.zero, custom2.transform.position);
	}

	[Fact]
	public void PlayAtStartupAndFadingOutByTrackOrAll()
	{
		MusicSource startup = Music("Startup", 2);
		startup.playAtStartup = true;
		startup.maxVolume = 0.8f;
		startup.volumeFadeDurationInSeconds = 0f;
		MusicSource other = Music("Other", 3);
		Start();
		Frames(2);
		Assert.Equal(0.8f, startup.CurrentVolume);
		Assert.Same(startup, audio.GetCurrentlyPlayingMusicByTrack(2));

		audio.PlayMusic(other, 1f, 0f);
		// FadeOutByTrack leaves track 3 untouched, while FadeOut then targets 0 on every track
		// with the duration given.
		audio.FadeOutByTrack(0f, 2);
		Assert.Equal(0f, startup.targetVolume);
		Assert.Equal(1f, other.targetVolume);
		audio.FadeOut(2f);
		Assert.Equal(0f, other.targetVolume);
		Assert.Equal(2f, other.volumeFadeDurationInSeconds);
	}

	[Fact]
	public void FadesMoveAtMaxVolumeOverDurationInManagedOrRealTime()
	{
		MusicSource music = Music("Music");
		// At TimeMultiplier 0.5 one real second is half a managed second, so a fade to 1 over 2 s,
		// moving 0.5 a second, reaches about 0.25; the real-time second after adds 0.5 more, and
		// two of ten seconds played give a percentage near 0.2.
		time.TimeMultiplier = 0.5f;
		Start();
		Frames(1);
		music.FadeIn(1f, 2f);
		Seconds(1);
		Assert.InRange(music.CurrentVolume, 0.23f, 0.27f);
		Assert.True(music.IsPlaying);
		music.useManagedTime = false;
		Seconds(1);
		Assert.InRange(music.CurrentVolume, 0.73f, 0.77f);
		Assert.InRange(music.PlaybackPercentage, 0.15f, 0.25f);

		// A zero-length fade-out stops and rewinds the source within one frame.
		music.FadeOut(0f);
		Frames(1);
		Assert.False(music.audio.isPlaying);
		Assert.Equal(0, music.audio.timeSamples);
		Assert.True(music.IsFadedOut);
	}

	[Fact]
	public void MusicFadedInWhileItsClipLoadsStartsOnceItIsReady()
	{
		MusicSource music = Music("Music");
		music.audio.clip.isReadyToPlay = false;
		Start();
		Frames(1);
		// The fade is requested while the clip is not ready; the source waits and starts on the
		// frame after isReadyToPlay turns true.
		audio.PlayMusic(music, 1f, 0f);
		Frames(2);
		Assert.False(music.audio.isPlaying);
		music.audio.clip.isReadyToPlay = true;
		Frames(1);
		Assert.True(music.IsPlaying);
	}

	[Fact]
	public void MutedMusicPausesAndResumesTwoSecondsBack()
	{
		MusicSource music = Music("Music");
		music.pauseWhenMuted = true;
		Start();
		Frames(1);
		audio.PlayMusic(music, 0.5f, 0f);
		Frames(1);
		audio.PlayMusic(music, 1f, 0f);
		Seconds(3);
		// With pauseWhenMuted, the AudioSource stops but keeps its position near 3000 samples,
		// while MusicSource.TimeSamples reports 0.
		audio.MusicIsMuted = true;
		Frames(1);
		Assert.False(music.audio.isPlaying);
		int paused = music.audio.timeSamples;
		Assert.InRange(paused, 2900, 3100);
		Assert.Equal(0, music.TimeSamples);
		// Unmuting resumes 2000 samples, two seconds, before the pause point, and the range leaves
		// 50 samples for play after resuming; Rewind(0.5f) then goes 500 samples further back.
		audio.MusicIsMuted = false;
		Frames(1);
		Assert.True(music.audio.isPlaying);
		Assert.InRange(music.audio.timeSamples, paused - 2000, paused - 1950);

		music.Rewind(0.5f);
		Assert.InRange(music.TimeSamples, paused - 2500, paused - 2450);
		music.RewindToStart();
		Assert.Equal(0, music.TimeSamples);
	}

	[Fact]
	public void MuteAndNarrationTogglesAreSavedAndRestored()
	{
		// Pressing the bound keys toggles both mutes and writes the music state to PlayerPrefs as
		// musicEnabled 0, which a new controller reads back.
		Bind("ToggleMusicMute", KeyCode.M, "ToggleNarration", KeyCode.N);
		Start();
		Press(KeyCode.M);
		Press(KeyCode.N);
		Assert.True(audio.MusicIsMuted);
		Assert.True(audio.NarrationIsMuted);
		Assert.Equal(0, PlayerPrefs.GetInt("musicEnabled", 1));

		Object.DestroyImmediate(audio.gameObject);
		AudioController restored = Add<AudioController>("Restored");
		Assert.True(restored.MusicIsMuted);
		Assert.True(restored.NarrationIsMuted);
		restored.ResetPreferences();
		Assert.False(restored.MusicIsMuted);
		Assert.Equal(1, PlayerPrefs.GetInt("narrationEnabled", 0));

		// With allowNarrationFeature off, narration cannot be unmuted.
		restored.allowNarrationFeature = false;
		restored.NarrationIsMuted = false;
		Assert.True(restored.NarrationIsMuted);
	}

	[Fact]
	public void NarrationOnTrackOneLowersTheOtherTracks()
	{
		MusicSource narration = Music("Narration", 1);
		Start();
		Frames(1);
		Assert.False(audio.IsNarrating);
		Assert.Equal(1f, audio.GetVolumeMultiplierByTrack(0));
		// Narration on track 1 lowers track 0 to 0.3 while track 1 stays at 1, and two of ten
		// seconds played put playback near 0.2.
		audio.PlayMusic(narration, 1f, 0f);
		Seconds(2);
		Assert.True(audio.IsNarrating);
		Assert.Equal(0.3f, audio.GetVolumeMultiplierByTrack(0));
		Assert.Equal(1f, audio.GetVolumeMultiplierByTrack(1));
		Assert.InRange(audio.GetNarrationPlaybackPercentage(), 0.15f, 0.25f);
	}

	[Fact]
	public void NarrationIsMutedOnAFirstStartWithTheFeatureOff()
	{
		MusicSource narration = Music("Narration", 1);
		// With the feature off before the first Start, narration stays muted at volume 0 and track
		// 0 is not lowered.
		audio.allowNarrationFeature = false;
		Start();
		Frames(1);
		audio.PlayMusic(narration, 1f, 0f);
		Seconds(1);
		Assert.True(audio.NarrationIsMuted);
		Assert.Equal(0f, narration.CurrentVolume);
		Assert.Equal(1f, audio.GetVolumeMultiplierByTrack(0));
	}

	[Fact]
	public void OneShotSoundsPlayOnceAndDestroyThemselves()
	{
		Start();
		// A 500-sample clip lasts half a second, so 0.6 s later its source has destroyed itself.
		audio.PlayOneShotAudio2D(AudioClip.Create("beep", 500, 1, 1000, false), 0.5f);
		OneShotAudioSource beep = OneShot();
		Frames(1);
		Assert.True(beep.audio.isPlaying);
		Assert.Equal(0.5f, beep.audio.volume);
		Seconds(0.6f);
		// beep still references the component; UnityEngine.Object's == operator, which in Unity
		// reports a destroyed object as null, does the check.
		Assert.True(beep == null);

		audio.PlayOneShotAudio2D(AudioClip.Create("long", 10000, 1, 1000, false), 1f, 1f, 1);
		OneShotAudioSource first = OneShot();
		Frames(1);
		// A second sound on track 1 fades out the first: a volume near 0.5 after 0.5 s means a
		// fade of about one second, after which the first source is destroyed.
		audio.PlayOneShotAudio2D(AudioClip.Create("next", 10000, 1, 1000, false), 1f, 1f, 1);
		Seconds(0.5f);
		Assert.InRange(first.audio.volume, 0.4f, 0.6f);
		Seconds(0.6f);
		Assert.True(first == null);
		OneShotAudioSource next = OneShot();
		Assert.True(next.audio.isPlaying);

		audio.FadeOutOneShotAudioTrack(1);
		Seconds(1.1f);
		Assert.True(next == null);

		audio.PlayOneShotAudio2D(AudioClip.Create("stopped", 10000, 1, 1000, false), 1f);
		OneShotAudioSource stopped = OneShot();
		Frames(1);
		// Stop destroys the one-shot source by the next frame.
		stopped.Stop();
		Frames(1);
		Assert.True(stopped == null);
	}
}
