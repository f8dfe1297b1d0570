using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Plays one-shot sound effects through an AudioSource it makes on first use.
    /// </summary>
    public static class SFXManager
    {
        public struct PlayData
        {
            public AudioClip Clip;
        }

        private static AudioSource _source;

        public static void PlaySound(PlayData data)
        {
            if (data.Clip == null)
            {
                return;
            }

            if (_source == null)
            {
                var go = new GameObject("SFXManager");
                Object.DontDestroyOnLoad(go);
                _source = go.AddComponent<AudioSource>();
            }

            _source.PlayOneShot(data.Clip);
        }
    }
}
