using UnityEngine;
using System.Collections.Generic;


public class AudioController : Singleton<AudioController>
{
	// This script handles the playback of background music, voice-over narration, and one-shot sound effects. It also exposes some useful
	// properties for different parts of the app to utilize, such as per-"track" volume multipliers, the playback progress of a given piece
	// of narration, a property that indicates whether music is currently muted or not (boolean variable controlled by the Sound and Music
	// Preferences slider on the Preferences screen), and a boolean property that indicates if any of the current music is a narration track.
	
	public bool showDebugInfo;
	
	private Dictionary<int, List<MusicSource>> currentlyPlayingMusicByTrack;
	
	public MusicSource customMusic1; // custom soundtrack audio source (public so that multiple MusicSource objects can access it)
	public MusicSource[] customMusic1ReplacesMusic; // tracks that will be replaced by custom soundtrack when performing override
	public MusicSource customMusic2; // custom soundtrack audio source (public so that multiple MusicSource objects can access it)
	public MusicSource[] customMusic2ReplacesMusic; // tracks that will be replaced by custom soundtrack when performing override
	
	public float minimumFadeDurationInSeconds = 0.9f; // (only applies if a fade is requested)
	
	private Dictionary<int, OneShotAudioSource> oneShotAudioTracks; // one-shot audio "tracks" (only one sound at a time allowed per "track")
	
	private float musicVolumeMultiplier = 1;
	public float soundEffectsVolumeMultiplier = 1;
	public float narrationVolumeMultiplier = 1;
	
	public bool allowNarrationFeature = true;
	
	// The following are string references to FunctionMaps used for attaching UI Button functionality (the function map file contains
	// instructions for attaching actual hardware like keys or joystick buttons or Rift button functions like button A or DPad up, etc.)
	public string toggleMusicMuteFunction = "ToggleMusicMute";
	public string toggleNarrationFunction = "ToggleNarration";
	
	public float musicVolumeMultiplierDuringNarration = 0.3f; // reminder: play with this number to change the volume multiplier of music when narration is playing
	
	private string narrationEnabledKey = "narrationEnabled";
	private string musicEnabledKey = "musicEnabled";
	
	public bool MusicIsMuted {
		get {
			// Muting is encoded only as a multiplier of exactly 0; there is no separate flag, so
			// any other value counts as unmuted.
			return (musicVolumeMultiplier == 0);
		}
		set {
			if(value == true) {
				musicVolumeMultiplier = 0;
			} else {
				musicVolumeMultiplier = 1;
			}
			// Persisted from the resulting state rather than from value, so the stored flag always
			// matches what the getter reports.
			PlayerPrefs.SetInt(musicEnabledKey, (MusicIsMuted ? 0 : 1));
		}
	}
	
	public bool NarrationIsMuted {
		get {
			return (narrationVolumeMultiplier == 0);
		}
		set {
			// When the narration feature is disallowed, any assignment leaves narration muted, so
			// NarrationIsMuted = false still stores 0.
			if(allowNarrationFeature) {
				if(value == true) {
					narrationVolumeMultiplier = 0;
				} else {
					narrationVolumeMultiplier = 1;
				}
			} else {
				narrationVolumeMultiplier = 0;
			}
			PlayerPrefs.SetInt(narrationEnabledKey, (NarrationIsMuted ? 0 : 1));
		}
	}
	
	public bool IsNarrating {
		get {
			// return true if narration audio volume multiplier is above 0 AND current track 1 audio source is not null
			return((narrationVolumeMultiplier > 0) && (GetCurrentlyPlayingMusicByTrack(1) != null));
		}
	}
	
	private void Awake() {
		currentlyPlayingMusicByTrack = new Dictionary<int, List<MusicSource>>();
		oneShotAudioTracks = new Dictionary<int, OneShotAudioSource>();
		
		// Only restore when a key exists, so a first run keeps the field defaults (both
		// multipliers at 1, narration forced off if the feature is disabled).
		if(PlayerPrefs.HasKey(narrationEnabledKey)) {
			// A stored value of 1 means enabled, so anything else restores as muted; the setters
			// then write the value back, which keeps the stored key in the same 0/1 form.
			NarrationIsMuted = (PlayerPrefs.GetInt(narrationEnabledKey, 1) == 1) ? false : true;
		} else if(!allowNarrationFeature) {
			narrationVolumeMultiplier = 0;
		}
		if(PlayerPrefs.HasKey(musicEnabledKey)) {
			MusicIsMuted = (PlayerPrefs.GetInt(musicEnabledKey, 1) == 1) ? false : true;
		}
	}
	
	// Intended to be called in response to changing difficulty from Pilot to Novice or vice versa.
	public void ResetPreferences() {
		NarrationIsMuted = false;
		PlayerPrefs.SetInt(narrationEnabledKey, (NarrationIsMuted ? 0 : 1));
		MusicIsMuted = false;
		PlayerPrefs.SetInt(musicEnabledKey, (MusicIsMuted ? 0 : 1));
	}
	
	public void PlayMusic(MusicSource musicToPlay, float? targetVolume = null, float? fadeDurationInSeconds = null, bool syncTimeSamples = false, Transform playAtLocation = null) {
		if(musicToPlay == null) { return; }
		
		// Read before the override, so the comparison below uses the replacement's track only if
		// it shares the requested source's track.
		MusicSource currentlyPlayingMusicForTrack = GetCurrentlyPlayingMusicByTrack(musicToPlay.trackNumber);
		
		// Begin music override (if custom music available and music source is on list):
		bool activeCustomMusicOverride = false;
		// Only one custom source can replace a given request; customMusic2 is checked only when
		// customMusic1 did not match, so customMusic1 wins if both lists contain the same source.
		if((customMusic1 != null) && (customMusic1.HasClip) && (customMusic1ReplacesMusic.Length > 0)) {
			for(int i = 0; i < customMusic1ReplacesMusic.Length; i++) {
				if(customMusic1ReplacesMusic[i] == musicToPlay) { // if found desired music in list of those to override
					musicToPlay = customMusic1; // override music with custom music source
					activeCustomMusicOverride = true;
					break;
				}
			}
		}
		if((activeCustomMusicOverride == false) && (customMusic2 != null) && (customMusic2.HasClip) && (customMusic2ReplacesMusic.Length > 0)) {
			for(int i = 0; i < customMusic2ReplacesMusic.Length; i++) {
				if(customMusic2ReplacesMusic[i] == musicToPlay) { // if found desired music in list of those to override
					musicToPlay = customMusic2; // override music with custom music source
					activeCustomMusicOverride = true;
					break;
				}
			}
		}
		// End music override
		
		if(activeCustomMusicOverride == true) {
			// An override ignores the caller's requested volume as well as the source's maxVolume.
			targetVolume = 1f; // assume user wants custom music at full volume
		}
		
		if(targetVolume == null) {
			targetVolume = musicToPlay.maxVolume;
		}
		if(fadeDurationInSeconds == null) {
			fadeDurationInSeconds = musicToPlay.volumeFadeDurationInSeconds;
		}
		// A zero or negative fade means an immediate change and is left as is; only positive fades
		// shorter than the minimum are raised, e.g. 0.3 becomes 0.9 with the default minimum.
		if((fadeDurationInSeconds.HasValue == true) && (fadeDurationInSeconds.Value > 0)) {
			if((fadeDurationInSeconds.HasValue == true) && (fadeDurationInSeconds.Value < minimumFadeDurationInSeconds)) {
				fadeDurationInSeconds = minimumFadeDurationInSeconds;
			}
		}
		
		// Replaying the current source on its track only retargets its volume instead of
		// restarting it.
		if(currentlyPlayingMusicForTrack == musicToPlay) {
			// the requested music is already playing; change the volume
			musicToPlay.ChangeVolume(targetVolume.Value, fadeDurationInSeconds.Value);
			if(showDebugInfo == true) {
				Debug.Log("changed volume of current music");
			}
		} else {
			// otherwise fade out all current music and play this one instead
			FadeOutByTrack(fadeDurationInSeconds.Value, musicToPlay.trackNumber);
			// Switching between two sources with the same clip forces sample syncing so the new
			// source continues from the old one's position rather than restarting.
			if((currentlyPlayingMusicForTrack != null) && (musicToPlay != null) && (currentlyPlayingMusicForTrack.Clip == musicToPlay.Clip)) {
				syncTimeSamples = true;
			}
			musicToPlay.FadeIn(targetVolume.Value, fadeDurationInSeconds.Value, syncTimeSamples ? currentlyPlayingMusicForTrack : null);
			if(showDebugInfo == true) {
				Debug.Log("faded out all music and started fade-in for " + musicToPlay.name);
			}
		}
		
		if(playAtLocation != null) {
			// parent the music source to dynamic transform (position doesn't matter b/c it's 2D
			// sound that shouldn't pan around the world - just set to FollowTarget to play stand-
			// along ambient sound (like a radio) or parent to moving/spinning item to simulate
			// moving audio (to get value in Doppler calcs, etc.) and preserve hierarchy
			musicToPlay.transform.parent = playAtLocation;
			musicToPlay.transform.localPosition = Vector3.zero;
		} else {
			musicToPlay.transform.parent = null; // prevent music from following designated transform
			musicToPlay.transform.position = Vector3.zero;
		}
		
		// A source is listed once per track even if requested repeatedly; LateUpdate removes it
		// once its fade-out completes.
		if(currentlyPlayingMusicByTrack.ContainsKey(musicToPlay.trackNumber) == false) {
			currentlyPlayingMusicByTrack.Add(musicToPlay.trackNumber, new List<MusicSource>());
		}
		if(currentlyPlayingMusicByTrack[musicToPlay.trackNumber].Contains(musicToPlay) == false) {
			currentlyPlayingMusicByTrack[musicToPlay.trackNumber].Add(musicToPlay);
		}
	}
	
	private void LateUpdate() {
		if(InputHelper.WasFunctionPressed(toggleMusicMuteFunction)) {
			MusicIsMuted = !MusicIsMuted;
		}
		if(InputHelper.WasFunctionPressed(toggleNarrationFunction)) {
			NarrationIsMuted = !NarrationIsMuted;
		}
		
		// remove faded-out music from currently playing list after fade-out (if not already removed by pausing):
		foreach(List<MusicSource> musicList in currentlyPlayingMusicByTrack.Values) {
			// Iterates backwards so RemoveAt does not skip the element that shifts into the
			// removed slot.
			for(int i = (musicList.Count - 1); i >= 0; i--) {
				if(musicList[i].IsFadedOut == true) {
					if(showDebugInfo == true) {
						Debug.Log("removed '" + musicList[i].name + "' from currentlyPlayingMusic list");
					}
					musicList.RemoveAt(i);
				}
			}
		}
	}
	
	public MusicSource GetCurrentlyPlayingMusicByTrack(int trackNumber) {
		if(currentlyPlayingMusicByTrack.ContainsKey(trackNumber) == true) {
			List<MusicSource> musicList = currentlyPlayingMusicByTrack[trackNumber];
			// Returns the first playing entry in insertion order, so during a crossfade this may
			// be the older source still fading out.
			for(int i = 0; i < musicList.Count; i++) {
				if(musicList[i].IsPlaying == true) {
					return musicList[i];
				}
			}
		}
		return null;
	}
	
	public float GetNarrationPlaybackPercentage() { // to be used for chapter/subchapter indicator icons large progress circle
		MusicSource narrationMusic = GetCurrentlyPlayingMusicByTrack(1);
		if(narrationMusic != null) {
			return narrationMusic.PlaybackPercentage;
		}
		return 0;
	}
	
	public void FadeOut(float fadeOutDurationInSeconds) {
		// Each track's fade goes through FadeOutByTrack, so the minimum fade duration applies to
		// all of them.
		foreach(int trackNumber in currentlyPlayingMusicByTrack.Keys) {
			FadeOutByTrack(fadeOutDurationInSeconds, trackNumber);
		}
	}
	
	public void FadeOutByTrack(float fadeOutDurationInSeconds, int trackNumber) {
		if((fadeOutDurationInSeconds > 0) && (fadeOutDurationInSeconds < minimumFadeDurationInSeconds)) {
			fadeOutDurationInSeconds = minimumFadeDurationInSeconds;
		}
		if(currentlyPlayingMusicByTrack.ContainsKey(trackNumber) == true) {
			List<MusicSource> musicList = currentlyPlayingMusicByTrack[trackNumber];
			foreach(MusicSource ms in musicList) {
				ms.FadeOut(fadeOutDurationInSeconds);
			}
		}
	}
	
	public void PlayOneShotAudio2D(AudioClip audioClip, float volume, float pitch = 1, int track = 0) { // plays a one-shot audio clip attached to self
		if(audioClip != null) {
			// Track 0 or below means untracked: such sounds may overlap freely and are never
			// stored for later fade-out.
			if(track > 0) { // if using "tracks" to discourage overlaps of same sound effect
				if(oneShotAudioTracks.ContainsKey(track) == true) {
					// one-shot audio is already being played on given track; fade it out and let this one play instead:
					Debug.Log("AudioController.PlayOnShotAudio2D(" + audioClip.name + "): fading out one-shot audio that was already on same track " + track);
					oneShotAudioTracks[track].FadeOut(1f);
					// Removed before the new sound is added so Dictionary.Add below cannot throw
					// on a duplicate key.
					oneShotAudioTracks.Remove(track);
				} else {
					Debug.Log("AudioController.PlayOnShotAudio2D(" + audioClip.name + "): no other one-shot audio already on same track " + track);
				}
			}
			// start building new one-shot audio:
			GameObject oneShotGO = new GameObject("OneShotAudio");
			OneShotAudioSource oneShot = oneShotGO.AddComponent<OneShotAudioSource>();
			if(oneShot != null) {
				oneShot.PlayOneShotAudio(audioClip, volume, pitch);
				if(track > 0) {
					oneShotAudioTracks.Add(track, oneShot);
				}
			}
			if(showDebugInfo == true) {
				Debug.Log("played " + audioClip.name + " as one-shot audio");
			}
		}
	}
	
	public void FadeOutOneShotAudioTrack(int trackNumber) {
		if(oneShotAudioTracks.ContainsKey(trackNumber)) {
			oneShotAudioTracks[trackNumber].FadeOut(1f);
			oneShotAudioTracks.Remove(trackNumber);
		}
	}
	
	public float GetVolumeMultiplierByTrack(int trackNumber) {
		// Track 1 returns only the narration multiplier, independent of music muting.
		if(trackNumber == 1) { // track 1 is currently held in reserve for narration
			return narrationVolumeMultiplier;
		} else if((GetCurrentlyPlayingMusicByTrack(1) != null) && (NarrationIsMuted == false)) {
			// a narration audio is playing; return a lowered music volume multiplier:
			return musicVolumeMultiplier * musicVolumeMultiplierDuringNarration;
		}
		return musicVolumeMultiplier;
		
	}
}
