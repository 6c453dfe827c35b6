// Stand-in for Unity's AudioSource and UnityEngine.Audio.AudioMixer. No sound is output: the source keeps
// its clip, volume, pitch and loop, and plays for the clip's length (forever when looping), so isPlaying
// reads as in Unity; a blank placeholder clip has no length and ends at once.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_Start;
        private float m_PausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || clip == null) return false;
                return loop || Time.unscaledTime < m_Start + clip.length;
            }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            m_Playing = true;
            m_Paused = false;
            m_Start = Time.unscaledTime + delay;
        }

        /// <summary>Plays the clip once beside the current one; it changes nothing that can be read.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PausedAt = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_Start += Time.unscaledTime - m_PausedAt;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
