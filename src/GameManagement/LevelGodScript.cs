using System.Collections.Generic;
using UnityEngine;


namespace GameManagement
{
    /// <summary>
    /// Carries the pass marks and the final score into the result scene.
    /// </summary>
    public class LevelGodScript : MonoBehaviour
    {
        public List<int> thresholds;
        public int score;

        // Start is called before the first frame update
        public void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
