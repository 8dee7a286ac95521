// Stand-in for UnityEngine's audio: AudioClip, AudioSource (plays on the frame clock, no sound), AudioSettings,
// AudioMixerGroup.
using System;

namespace UnityEngine
{
	public enum FFTWindow { }

	public sealed partial class AudioClip : Object
	{
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		internal float length => frequency == 0 ? 0f : (float)samples / frequency;
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
	}

	public sealed partial class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f, m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		double m_StartTime = -1;
		public AudioClip clip { get => m_Clip; set => m_Clip = value; }
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public float pitch { get => m_Pitch; set => m_Pitch = value; }
		public bool loop { get => m_Loop; set => m_Loop = value; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		// Playing from the start time until the clip's length has passed on the frame clock.
		public bool isPlaying
		{
			get
			{
				if (m_StartTime < 0 || m_Clip == null) return false;
				double now = AudioSettings.dspTime;
				return now >= m_StartTime && (m_Loop || now < m_StartTime + m_Clip.length / Math.Max(Math.Abs(m_Pitch), 1e-6f));
			}
		}
		public void Play() => m_StartTime = AudioSettings.dspTime;
		public void PlayDelayed(float delay) => m_StartTime = AudioSettings.dspTime + delay;
		public void PlayScheduled(double time) => m_StartTime = time;
		// No sound is made, and a one-shot leaves the clip and the playing state as they are.
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() => m_StartTime = -1;
		// No mixing happens: the output is silence.
		public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
	}

	public sealed partial class AudioSettings
	{
		/// <summary>The audio clock: the frame loop's unscaled time.</summary>
		public static double dspTime => Time.unscaledTime;
	}
}

namespace UnityEngine.Audio
{
	public partial class AudioMixerGroup : Object { }
}
