/*
 * Drives the end-of-level screen. On enable it copies the final score and star thresholds from
 * LevelGodScript, destroys that component, and finds its texts and star images by child name.
 * Update counts the shown score upward and lights each star once its threshold is passed. Restart
 * reloads the current level. MainMenu hands the music over, updates rich presence and loads scene
 * 0.
 */
using AudioManagement;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameManagement
{
    public class EndCanvasScript : MonoBehaviour
    {
        private LevelGodScript _levelGod;
        private int[] _thresholds;
        private int _totalScore;
        private int _levelScore;
        private TextMeshProUGUI _title;
        private TextMeshProUGUI _score;
        private TextMeshProUGUI _t1;
        private TextMeshProUGUI _t2;
        private TextMeshProUGUI _t3;
        private Image _star1;
        private Image _star2;
        private Image _star3;

        [SerializeField]
        public AudioSource Mainmusic;
        
        public void OnEnable()
        {
            _levelGod = FindObjectOfType<LevelGodScript>();
            _totalScore = _levelGod.score;
            // At least three thresholds are required: indices 0 to 2 are read here and in Update,
            // in the order star 1, 2, 3.
            _thresholds = _levelGod.thresholds.ToArray();
            // Score and thresholds are copied into fields first, so counting does not depend on
            // the destroyed component.
            Destroy(_levelGod);
            
            foreach (var comp in GetComponentsInChildren<TextMeshProUGUI>())
            {
                if (comp.name == "TitleText") _title = comp;
                else if (comp.name == "ScoreText") _score = comp;
                else if (comp.name == "T1Text") _t1 = comp;
                else if (comp.name == "T2Text") _t2 = comp;
                else if (comp.name == "T3Text") _t3 = comp;
            }
            
            foreach (var img in GetComponentsInChildren<Image>())
            {
                if (img.name == "Star1") _star1 = img;
                if (img.name == "Star2") _star2 = img;
                if (img.name == "Star3") _star3 = img;
            }
            
            // Keeps the scene name up to the first '('. For example "Forest (Hard)" shows "Forest
            // ", with the trailing space left in.
            _title.text = SceneManager.GetActiveScene().name.Split('(')[0];
            _t1.text = _thresholds[0].ToString();
            _t2.text = _thresholds[1].ToString();
            _t3.text = _thresholds[2].ToString();
        }

        /// <summary>
        /// Counts the score up 10 per frame until the remaining total reaches zero or below.
        /// Example: a score of 25 shows 10, 20, 25 then stops.
        /// </summary>
        public void Update()
        {
            if (_totalScore <= 0) return;
            
            _levelScore += System.Math.Min(10, _totalScore);

            _score.text = "Accumulated Score: " + _levelScore;

            if (_levelScore >= _thresholds[0]) _star1.color = new Color(255, 255, 255, 255);
            if (_levelScore >= _thresholds[1]) _star2.color = new Color(255, 255, 255, 255);
            if (_levelScore >= _thresholds[2]) _star3.color = new Color(255, 255, 255, 255);
            
            _totalScore -= 10;
        }

        public void Restart()
        {
            // Drops any parenthesised suffix and the trailing spaces. For example "Forest (Hard)"
            // reloads the scene named "Forest".
            SceneManager.LoadScene(SceneManager.GetActiveScene().name.Split('(')[0].TrimEnd(' '));
        }

        public void MainMenu()
        {
            var musicManagement = FindObjectOfType<MusicManagement>();
            if (musicManagement && !musicManagement.IsLite)
            {
                musicManagement.FullTransition(Mainmusic);
                // Keeps the main-menu music source alive through the scene load so the transition
                // started above can carry on.
                DontDestroyOnLoad(Mainmusic);
            }

            var status = FindObjectOfType<RichPresence.StatusManagement>();
            if (status)
            {
                status.MainMenu();
            }
            SceneManager.LoadScene(0);
        }
    }
}
