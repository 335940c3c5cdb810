using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace AudioManagement
{
    public class MusicManagement : MonoBehaviour
    {
        [SerializeField]
        public AudioSource track;
        private List<Texture> _stateList;
        public Coroutine _fade;
        public float generalVolume;
        public float sliderValue;
        public float maxVolume;

        public bool IsLite = false;
        /// <summary>Set by Stop(null): no music until the next Stop(next), so Update does not start the own source.</summary>
        private bool _ended;
        void Start()
        {
            generalVolume = 1f;
            sliderValue = .5f;
            maxVolume = sliderValue;
            
            // When a copy of this manager already exists, this newer one removes itself and its
            // source so only the first survives scene loads.
            if (FindObjectsOfType<MusicManagement>().Length > 1)
            {
                Destroy(gameObject);
                Destroy(track);
                return;
            }
            
            if (track && !IsLite)
            {
                track.Play();
                track.loop = true; //loops the sound when on
            }
            
            
            // Both the component and the audio source's object must persist, or the playing track
            // would be lost on the next scene load.
            DontDestroyOnLoad(this);
            if (track) DontDestroyOnLoad(track.gameObject);
        }
        
        private void Awake()
        {
            if (track && !IsLite) track.Play();
        }

        void Update()
        {
            if (!track && !IsLite && !_ended)
            {
                Stop(gameObject.GetComponent<AudioSource>());
            }
        }

        [PunRPC]
        public void Stop(AudioSource next)
        {
            if (IsLite) return;
            _ended = !next;
            
            if (track)
            {
                track.volume = maxVolume;
                track.Stop();
            }
            
            //If the next music source is null, it means there is no music to be next so this musicmanager is set to null
            if (!next)
            {
                // The running fade would otherwise go on writing the volume of a null track.
                if (_fade != null) StopCoroutine(_fade);
                track = null;
                return;
            }

            if (track)
            {
                next.volume = track.volume;
                next.mute = track.mute;
                next.loop = track.loop;
            }
            
            track = next;
            // The incoming track starts at full target volume, then the fade below ramps it from
            // zero to maxVolume over two seconds.
            track.volume = maxVolume;
            track.Play();
            
            // Any running fade is stopped first so two coroutines never write the volume at once.
            if (_fade != null) 
            {
                StopCoroutine (_fade);
                _fade = null;
            }
            _fade = (StartCoroutine(Fade(2f, -1, 2f)));
        }
        
        IEnumerator<WaitForSeconds> Fade(float seconds, int mode, float totalSecs) //mode 1 is fade out and -1 is fade in
        {
            if (track == null || IsLite)
            {
                yield break;
            }
            // Mode 1 counts seconds up to totalSecs (fade out), -1 counts down to 0 (fade in), in
            // 0.01 steps.
            while (mode == 1 ? seconds <= totalSecs : seconds >= 0)
            {
                // Volume scales from 0 at seconds == totalSecs to maxVolume at seconds == 0; e.g.
                // seconds 1.5 of 2 with maxVolume 0.5 gives 0.125.
                track.volume = (((seconds - totalSecs) / totalSecs) * -1) * maxVolume; //calculation to make it go to 0
                yield return new WaitForSeconds(.01f); //needed for the loop to continue
                seconds += mode == 1 ? .01f : -.01f; //the time increases (decreases if reversed)
            }
            StopCoroutine(_fade);
        }

        [PunRPC]
        public void Transition()
        {
            if (IsLite) return;
            // A fade-in still running is stopped, or its end would stop this fade-out.
            if (_fade != null) StopCoroutine(_fade);
            // Starting at 0.1 of 2 seconds means the fade out begins at 95% of maxVolume.
            _fade = (StartCoroutine(Fade(.1f, 1, 2f)));
            
        }
        
        public void FullTransition(AudioSource nextAudioSource)
        {
            if (IsLite) return;
            Stop(nextAudioSource);
        }
    }
}
