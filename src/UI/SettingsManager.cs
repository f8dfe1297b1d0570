/*
 * Stores audio volume and display settings in PlayerPrefs and applies them. Volumes go to mixer
 * parameters named after each channel. Resolution and fullscreen mode are stored as indexes into
 * Screen.resolutions and the FullScreenMode values. The screen is set once in Awake and again
 * after each change, and saved volumes are pushed to the mixer in Start.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace UI
{
    public class SettingsManager : MonoBehaviour
    {
        public enum VolumeChannel {
            MasterVolume,
            MusicVolume,
            SfxVolume
        }
        public static SettingsManager Instance { get; private set; }
        public AudioMixer mixer;
        private const float DEFAULT_VOLUME = 0.5f;
        private const string fullscreenModeKey = "fullscreenMode";
        private const string resolutionKey = "resolution";
        private void Awake() {
            Instance = this;
            UpdateResolution();
        }

        void Start()
        {
            foreach (VolumeChannel vc in Enum.GetValues(typeof(VolumeChannel)))
            {
                // Each channel's PlayerPrefs key is its enum name, which is also the mixer
                // parameter name it sets.
                InitializeVolume(vc, PlayerPrefs.GetFloat(vc.ToString(), DEFAULT_VOLUME));
            }
        }

        void InitializeVolume(VolumeChannel vc, float value)
        {
            // Linear volume maps to decibels as 20 times log10, so the default 0.5 gives about -6
            // dB and 1 gives 0 dB.
            mixer.SetFloat(vc.ToString(), Mathf.Log10(value) * 20f);
        }

        public void SetVolume(VolumeChannel vc, float sliderValue)
        {
            PlayerPrefs.SetFloat(vc.ToString(), sliderValue);
            mixer.SetFloat(vc.ToString(), Mathf.Log10(sliderValue) * 20f);
        }
        
        public float GetVolume(VolumeChannel volumeChannel)
        {
            return PlayerPrefs.GetFloat(volumeChannel.ToString(), DEFAULT_VOLUME);
        }
        
        public static Resolution[] Resolutions => Screen.resolutions;

        public static FullScreenMode[] FullScreenModes => (FullScreenMode[])Enum.GetValues(typeof(FullScreenMode));
        public void ChangeResolution(int ix) {
            var res = Resolutions[ix];
            PlayerPrefs.SetInt(resolutionKey, ix);
            UpdateResolution();
        }
        public void ChangeFullScreenMode(int ix) {
            // The saved index is later cast straight to FullScreenMode, so it is treated as the
            // enum value itself.
            PlayerPrefs.SetInt(fullscreenModeKey, ix);
            UpdateResolution();
        }
        
        public static Resolution CurrentResolution
        {
            get
            {
                var len = Resolutions.Length;
                // Without a saved index, or with one past the end of Screen.resolutions (another
                // display), the last entry is used.
                return Resolutions[Math.Min(PlayerPrefs.GetInt(resolutionKey, len-1), len-1)];
            }
        }

        void UpdateResolution() {
            var resolution = CurrentResolution;
            // Without a saved mode, MaximizedWindow is used.
            var fullScreenMode = (FullScreenMode)PlayerPrefs.GetInt(fullscreenModeKey, (int)FullScreenMode.MaximizedWindow);
            Screen.SetResolution(resolution.width, resolution.height, fullScreenMode, resolution.refreshRate);
        }
    }
}
