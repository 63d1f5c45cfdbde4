// Stand-in for part of Unity's audio, which is not heard: clips have a length and a frequency, and a
// playing source advances its position each frame.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }
		// Host control: false while the host has the clip still loading.
		public bool isReadyToPlay { get; set; } = true;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.frequency = frequency;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		private float volumeValue = 1f;
		private double position;
		private bool playing;

		public AudioClip clip;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;

		public float volume
		{
			get { return volumeValue; }
			set { volumeValue = Mathf.Clamp01(value); }
		}

		public bool isPlaying { get { return playing; } }

		public int timeSamples
		{
			get { return (int)position; }
			set { position = clip == null ? 0 : Math.Max(0, Math.Min(value, clip.samples)); }
		}

		public void Play()
		{
			playing = clip != null;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			position = 0;
		}

		internal override void OnBecameLive()
		{
			if (playOnAwake && clip != null && !PlayerLoop.EditMode)
			{
				Play();
			}
		}

		internal override void EngineUpdate(float deltaTime)
		{
			if (playing && clip != null)
			{
				position += deltaTime * clip.frequency * pitch;
				if (position >= clip.samples)
				{
					if (loop && clip.samples > 0)
					{
						position %= clip.samples;
					}
					else
					{
						Stop();
					}
				}
			}
		}
	}
}
