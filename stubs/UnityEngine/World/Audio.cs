// Stand-in for AudioSource, AudioListener and AudioMixerGroup: they keep state and play nothing (see README).
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float pitch = 1f;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public float spread;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		bool m_Playing;
		float m_EndTime;

		// A sound plays for its clip's length (for ever when looping); nothing is heard.
		public bool isPlaying { get { return m_Playing && (loop || Time.time < m_EndTime); } }

		void Awake() { if (playOnAwake && clip != null) Play(); }

		float EndOf(AudioClip c) { return Time.time + (c != null ? c.length / Mathf.Max(Mathf.Abs(pitch), 0.01f) : 0f); }

		public void Play() { m_Playing = true; m_EndTime = EndOf(clip); }

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			m_EndTime = isPlaying ? Mathf.Max(m_EndTime, EndOf(clip)) : EndOf(clip);
			m_Playing = true;
		}
		public void Stop() { m_Playing = false; }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object { }
}
