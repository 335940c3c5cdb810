/*
 * Links two UI sliders to the MusicManagement found at start. Start copies its general volume and
 * music slider value into the sliders and then sets init. After that, slider callbacks go through
 * VolumeChange, which writes both the current track's volume and maxVolume; MusicManagement's
 * fades and Stop use maxVolume as their level. Mute flips the track's mute flag.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Debug = System.Diagnostics.Debug;

namespace AudioManagement
{
    public class VolumeManagement : MonoBehaviour
    {
        private MusicManagement _musicManagement;
        public Slider generalVolumeSlider;
        public Slider musicVolumeSlider;

        /// <summary>
        /// Stays false until Start has filled the sliders, so VolumeChange ignores any callback
        /// raised before then.
        /// </summary>
        public bool init = false;
        
        // Start is called before the first frame update
        void Start()
        {
            _musicManagement = FindObjectOfType<MusicManagement>();
            
            if (!_musicManagement)
            {
                // Without a music manager the component removes itself, leaving init false.
                Destroy(this);
                return;
            }
            
            if (musicVolumeSlider != null)
            {
                musicVolumeSlider.value = _musicManagement.sliderValue;
            }

            if (generalVolumeSlider != null)
            {
                generalVolumeSlider.value = _musicManagement.generalVolume;
            }

            init = true;
        }
        
        public void Mute()
        {
            _musicManagement.track.mute = !_musicManagement.track.mute;
        }

        public void MasterVolume(float newValue)
        {
            VolumeChange(newValue, true);
        }

        public void MusicVolume(float newValue)
        {
            VolumeChange(newValue, false);
        }

        private void VolumeChange(float newValue, bool global)
        {
            if (!init) return;
            if (_musicManagement == null) return;

            float previousValue = _musicManagement.generalVolume;

            // sliderValue keeps the music slider's value, so the general volume is not stored there.
            if (!global) _musicManagement.sliderValue = newValue;

            // A music value above the current general volume is stored in sliderValue but leaves
            // the track unchanged, e.g. general 0.5 and music 0.8.
            if(newValue > previousValue && !global) return;
            
            if (global)
            {
                _musicManagement.generalVolume = newValue;

                // The music level is the new general volume times the music slider, e.g. general 1
                // and music slider 0.5 give 0.5.
                float newVol = newValue * musicVolumeSlider.value;
                
                _musicManagement.track.volume = newVol;
                _musicManagement.maxVolume = newVol;
                return;
            }
            // The track volume is general times music, e.g. general 1 and music 0.4 give 0.4;
            // maxVolume follows so later fades and Stop reuse it.
            _musicManagement.track.volume = (previousValue * newValue);
            _musicManagement.maxVolume = _musicManagement.track.volume;

        }
    }
}
