/*
 * Binds a UI slider to one volume channel: it starts at the saved volume and writes every change
 * back through SettingsManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class VolumeSlider : MonoBehaviour
    {
        public SettingsManager.VolumeChannel volumeChannel;
        private Slider _slider;

        private void Start()
        {
            _slider = GetComponent<Slider>();
            _slider.value = SettingsManager.Instance.GetVolume(volumeChannel);
            _slider.onValueChanged.AddListener(AdjustVolume);
        }

        private void OnDestroy()
        {
            // The listener is removed only if the slider was found in Start.
            if(_slider)
                _slider.onValueChanged.RemoveListener(AdjustVolume);
        }

        void AdjustVolume(float sliderValue)
        {
            SettingsManager.Instance.SetVolume(volumeChannel, sliderValue);
        }
    }
}
