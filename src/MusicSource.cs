/*
 * Fades an AudioSource toward a target volume and starts, stops, pauses or resumes it as the
 * volume crosses zero. FadeIn, FadeOut and ChangeVolume only set the target, the ceiling and the
 * fade duration; Update moves the volume at a fixed rate each frame, scaled by the
 * AudioController's per-track multiplier, and drives playback from wasPlaying and isPaused. Start
 * must run first, since it caches the AudioSource and silences it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicSource : MonoBehaviour
{
	public float targetVolume = 0.0f;
	
	private AudioSource audioSource = null;
	public float maxVolume = 1.0f;
	public float volumeFadeDurationInSeconds = 2.0f;
	public bool playAtStartup = false;
	private bool wasPlaying = false;
	public int trackNumber = 0;
	
	public bool useManagedTime = true;
	
	public bool pauseWhenMuted = false;
	private bool isPaused = false;
	
	public int playFromSampleNumber = 0;
	
	
	/// <summary>
	/// Reports false while the volume is 0, so a muted or paused track gives TimeSamples 0 and
	/// PlaybackPercentage 0.
	/// </summary>
	public bool IsPlaying { get {
		if(audioSource != null && audioSource.volume > 0.0f && audioSource.clip != null && audioSource.isPlaying)
		{
			return true;
		}
		return false;
	} }
	
	public float CurrentVolume { get {
		if(audioSource != null)
		{
			return audioSource.volume;
		}
		return 0.0f;
	} }
	
	public int TimeSamples { get {
		if(IsPlaying)
		{
			return audioSource.timeSamples;
		}
		return 0;
	} }
	
	public bool IsFadedOut { get {
		if(CurrentVolume == 0.0f && targetVolume == 0.0f)
		{
			return true;
		}
		return false;
	} }
	
	/// <summary>
	/// Returns a fraction from 0 to 1; for example, 22050 of 88200 samples gives 0.25.
	/// </summary>
	public float PlaybackPercentage { get {
		if(IsPlaying && audioSource.clip.samples > 0)
		{
			return (float)audioSource.timeSamples / audioSource.clip.samples;
		}
		return 0.0f;
	} }
	
	public bool HasClip { get { return audioSource != null && audioSource.clip != null; } }
	public AudioClip Clip { get { if(audioSource != null && audioSource.clip != null) { return audioSource.clip; } return null; } }
	
	
	public void Rewind(float rewindAmountInSeconds)
	{
		if(audioSource != null && audioSource.clip != null)
		{
			// Seconds become samples through the clip frequency: 2 s at 44100 Hz moves back 88200
			// samples, clamped at the start.
			audioSource.timeSamples = (int)Mathf.Max(0, audioSource.timeSamples - (audioSource.clip.frequency * rewindAmountInSeconds));
		}
	}
	
	public void RewindToStart()
	{
		if(audioSource != null && audioSource.clip != null)
		{
			audioSource.timeSamples = 0;
		}
	}
	
	private void Start()
	{
		audioSource = audio;
		
		if(audioSource != null)
		{
			audioSource.volume = 0.0f;
		}
		
		if(playAtStartup)
		{
			Singleton<AudioController>.Instance.PlayMusic(this, maxVolume, volumeFadeDurationInSeconds);
		}
	}
	
	private void Update()
	{
		if(audioSource != null)
		{
			// With useManagedTime the step follows the TimeController's multiplier; otherwise only
			// its DeltaTime is used.
			float deltaTimeToUse = Singleton<TimeController>.Instance.DeltaTime * (useManagedTime ? Singleton<TimeController>.Instance.TimeMultiplier : 1.0f);
			
			float trackVolumeMultiplier = Singleton<AudioController>.Instance.GetVolumeMultiplierByTrack(trackNumber);
			
			float scaledTargetVolume = targetVolume * trackVolumeMultiplier;
			// The rate is maxVolume per fade duration: with 1.0 and 2 s the volume moves 0.5 per
			// second, about 0.008 per frame at 60 fps. Overshoot is snapped back to the scaled
			// target.
			if(audioSource.volume < scaledTargetVolume)
			{
				audioSource.volume = Mathf.Clamp(audioSource.volume + deltaTimeToUse * (maxVolume / volumeFadeDurationInSeconds), 0.0f, maxVolume);
				if(audioSource.volume > scaledTargetVolume)
				{
					audioSource.volume = scaledTargetVolume;
				}
			}
			else if(audioSource.volume > scaledTargetVolume)
			{
				audioSource.volume = Mathf.Clamp(audioSource.volume - deltaTimeToUse * (maxVolume / volumeFadeDurationInSeconds), 0.0f, maxVolume);
				if(audioSource.volume < scaledTargetVolume)
				{
					audioSource.volume = scaledTargetVolume;
				}
			}
			
			// Checked in order: start once the volume rises above 0; stop and rewind once a zero
			// target is reached; pause instead when the volume sits at 0 with a nonzero target,
			// such as under a track multiplier of 0; resume 2 s back after a pause.
			if(!wasPlaying && audioSource.volume > 0.0f && audioSource.clip != null && audioSource.clip.isReadyToPlay && !audioSource.isPlaying)
			{
				audioSource.Play();
				wasPlaying = true;
			}
			else if(wasPlaying && targetVolume == 0.0f && audioSource.volume == 0.0f)
			{
				audioSource.Stop();
				wasPlaying = false;
				isPaused = false;
				RewindToStart();
			}
			else if(wasPlaying && audioSource.volume == 0.0f && pauseWhenMuted)
			{
				audioSource.Pause();
				isPaused = true;
			}
			else if(isPaused && audioSource.volume > 0.0f)
			{
				Rewind(2.0f);
				audioSource.Play();
				isPaused = false;
			}
		}
	}
	
	public void FadeOut(float fadeOutDurationInSeconds)
	{
		targetVolume = 0.0f;
		volumeFadeDurationInSeconds = fadeOutDurationInSeconds;
	}
	
	public void ChangeVolume(float volume, float volumeChangeDurationInSeconds)
	{
		// Resets the ceiling to 1, so the fade rate becomes 1 / duration per second whatever
		// FadeIn had set.
		maxVolume = 1.0f;
		targetVolume = volume;
		volumeFadeDurationInSeconds = volumeChangeDurationInSeconds;
		// Clearing wasPlaying for a stopped source lets Update call Play again once volume becomes
		// positive; a playing source keeps it, so it still stops or pauses at 0.
		wasPlaying = audioSource != null && audioSource.isPlaying;
	}
	
	public void FadeIn(float volume, float fadeInDurationInSeconds, MusicSource syncToOtherMusic = null)
	{
		// The other source's position is copied only if it lies within this clip, so a shorter
		// clip starts at playFromSampleNumber instead.
		if(syncToOtherMusic != null && syncToOtherMusic.IsPlaying && audioSource.clip != null && syncToOtherMusic.TimeSamples < audioSource.clip.samples)
		{
			audioSource.timeSamples = syncToOtherMusic.TimeSamples;
		}
		else
		{
			audioSource.timeSamples = playFromSampleNumber;
		}
		maxVolume = volume;
		targetVolume = maxVolume;
		volumeFadeDurationInSeconds = fadeInDurationInSeconds;
		
		if(targetVolume > 0.0f && audioSource.clip != null && audioSource.clip.isReadyToPlay && !audioSource.isPlaying)
		{
			audioSource.Play();
		}
		
		// A clip that is still loading is not playing yet, so wasPlaying stays clear and Update
		// starts it once it is ready.
		wasPlaying = audioSource.isPlaying;
	}
}
