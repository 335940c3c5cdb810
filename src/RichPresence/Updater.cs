/*
 * Finds the persistent StatusManagement at scene start and posts a post-game presence with Level
 * as state and an intro-scene detail; with none found, the component removes itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RichPresence
{
    public class Updater : MonoBehaviour
    {

        public string Level;
        private StatusManagement _status;
        public bool Intro;
        
        private void Start()
        {
            _status = FindObjectOfType<StatusManagement>();
            if (!_status)
            {
                Destroy(this);
            }
            
            if (_status)
            {
                _status.PostGame(Level, "In the intro scene");
            }
        }
    }
}
