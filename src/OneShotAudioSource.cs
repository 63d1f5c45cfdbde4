/*
 * Plays one clip once on its GameObject and then destroys that GameObject. PlayOneShotAudio sets
 * up an AudioSource, reusing an existing one or adding one, and flags it to start. Update starts
 * playback once the clip is ready. It destroys the object when playback ends, or when a fade
 * started by FadeOut or Stop brings the volume to zero.
 */
using UnityEngine;

public class OneShotAudioSource : MonoBehaviour
{
	// temp vars used while we're playing the game
	private bool needToStartPlaying;
	/// <summary>
	/// Stays null until PlayOneShotAudio succeeds, so Update does nothing before then; it is nulled
	/// again just before the object is destroyed.
	/// </summary>
	private AudioSource audioSource;
	private bool shouldFadeOut;
	
	/// <summary>
	/// Seconds for a fade from volume 1 to 0; Stop sets it to 0 for an immediate cut.
	/// </summary>
	private float volumeFadeDurationInSeconds = 2f;

	public void PlayOneShotAudio(AudioClip audioClip, float volume, float pitch)
	{
		if (audioClip != null)
		{
			audioSource = GetComponent<AudioSource>();
			if (audioSource == null)
			{
				audioSource = gameObject.AddComponent<AudioSource>();
			}
			
			if (audioSource != null)
			{
				audioSource.clip = audioClip;
				audioSource.volume = volume;
				audioSource.pitch = pitch;
				audioSource.playOnAwake = false;
				audioSource.loop = false;
				
				needToStartPlaying = true;
			}
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{	
		if (audioSource != null)
		{
			if (needToStartPlaying)
			{
				// Playback is deferred to Update until the clip reports it is ready to play.
				if (!audioSource.isPlaying && audioSource.clip != null && audioSource.clip.isReadyToPlay)
				{
					audioSource.Play();
					needToStartPlaying = false;
				}
			}
			else if (audioSource.isPlaying)
			{
				if (shouldFadeOut)
				{
					if (volumeFadeDurationInSeconds > 0f)
					{
						// Linear fade: with duration 2, volume drops by deltaTime/2 each frame, so
						// a source at volume 1 reaches 0 after about 2 seconds and a quieter one
						// reaches it sooner.
						audioSource.volume = Mathf.Clamp01(audioSource.volume - Time.deltaTime/volumeFadeDurationInSeconds);
					}
					else
					{
						audioSource.volume = 0f;
					}

					if (audioSource.volume == 0f)
					{
						audioSource.Stop();
						audioSource = null;
						
						// destroy this gameobject, since it is an anonymous gameobject created only to hold this OneShotAudioSource component
						Destroy(this.gameObject);
					}
				}
			}
			else
			{
				// The source is neither waiting to start nor playing, so the clip has finished.
				audioSource = null;
				Destroy(this.gameObject);
			}
		}
	}

	public void FadeOut(float fadeDurationInSeconds)
	{
		Debug.Log("OneShotAudioSource.FadeOut()");
		shouldFadeOut = true;
		volumeFadeDurationInSeconds = fadeDurationInSeconds;
	}

	/// <summary>
	/// Goes through the fade path with zero duration, so the next Update while playing sets the
	/// volume to 0 and destroys the object.
	/// </summary>
	public void Stop()
	{
		shouldFadeOut = true;
		volumeFadeDurationInSeconds = 0f;
	}


}
