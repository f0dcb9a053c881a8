/*
 * Owns two AudioSources on child objects of one persistent root object: one for looping background
 * music and one shared by every sound effect, so a new effect replaces whichever effect was
 * playing. Clips are loaded by Resources path on each play. Muting keeps a source running
 * silently, while stopping clears its clip.
 */
using UnityEngine;

namespace Shearing
{
    public class AudioSystem : IGameSystem
    {
        private GameObject m_audioSourceGo;
        private GameObject m_bgSourceGo;
        private GameObject m_effectSourceGo;
        private AudioSource m_bgSound;
        private AudioSource m_effectSound;

        public AudioSystem()
        {
            m_audioSourceGo = new GameObject("Audio Source");
            m_bgSourceGo = new GameObject("Bg Source");
            m_bgSourceGo.transform.parent = m_audioSourceGo.transform;
            m_effectSourceGo = new GameObject("Effect Source");
            m_effectSourceGo.transform.parent = m_audioSourceGo.transform;
            m_bgSound = m_bgSourceGo.AddComponent<AudioSource>();
            m_effectSound = m_effectSourceGo.AddComponent<AudioSource>();
            // Only the root needs marking, as the two children move with it across scene loads.
            GameObject.DontDestroyOnLoad(m_audioSourceGo);
        }

        private void Play(AudioSource source, string path, bool isLoop = false, float speed = 1)
        {
            // A path that matches no clip under a Resources folder loads null, so nothing is
            // heard.
            AudioClip sound = Resources.Load<AudioClip>(path);
            source.clip = sound;
            source.loop = isLoop;
            source.pitch = speed;
            source.Play();
        }

        public void PlayBg(string path)
        {
            Play(m_bgSound, path, true);
        }

        public void PlayEffect(string path, bool isLoop = false, float speed = 1)
        {
            Play(m_effectSound, path, isLoop, speed);
        }

        public void SetBGMState(bool isOn)
        {
            // Mute leaves the clip playing, so the music has kept advancing while silent and
            // turning it back on does not restart it.
            m_bgSound.GetComponent<AudioSource>().mute = !isOn;
        }

        public void SetEffectMusicState(bool isOn)
        {
            m_effectSound.GetComponent<AudioSource>().mute = !isOn;
        }

        public void StopEffectAudio()
        {
            m_effectSound.clip = null;
        }

        public void StopAllAudio()
        {
            m_bgSound.clip = null;
            m_effectSound.clip = null;
        }

        public override void Release()
        {
            base.Release();
        }
    }
}
