/*
 * Runs one level's countdown, score, order list, music cues and end screen, either offline or over
 * Photon when the object has a PhotonView. Offline, every change is applied locally and the score
 * builds up in _scoreSinglePlayer. Online, only the master client runs the countdown. Once a
 * second it writes the time, score, one queued order and one removal index into a shared
 * MyCustomSerialization record and broadcasts it. Every client then applies the record in
 * RPC_ReceiveMyCustomSerialization. When time runs out, EndTimer hands the score and thresholds to
 * a persistent LevelGodScript object, then shows the end panel or loads a victory or defeat scene.
 */
using System.Collections.Generic;
using Exemples;
using ExitGames.Client.Photon;
using Objects;
using Photon.Pun;
using Photon.Realtime;
using RichPresence;
using RoomManagement;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AudioManagement;
using Random = UnityEngine.Random;

namespace GameManagement
{
    public class GameManager : MonoBehaviourPunCallbacks
    {
        //variable holder
        [Header("GameManager Attributes")] private MyCustomSerialization _customSerialization = new MyCustomSerialization();
        /// <summary>
        /// Chooses the networked path in every method below; it is set in Awake before Start reads
        /// it.
        /// </summary>
        public bool _isInServer;
        private OrderManager _orderManager;

        //list of ingredients ===> this only for inGame (not for the entire proect)
        public List<FoodProperties> inGameFoodProperties = new List<FoodProperties>();

        public List<FoodRecipe> inGameFoodRecipes = new List<FoodRecipe>();
        public List<Sprite> ingredientsSprites = new List<Sprite>();

        /// <summary>
        /// Filled in Start by pairing inGameFoodProperties[i] with ingredientsSprites[i] by index.
        /// </summary>
        public Dictionary<FoodProperties, Sprite> ingredients = new Dictionary<FoodProperties, Sprite>();

        //game objects currently on display
        public readonly List<GameObject> GameObjectOrderList = new List<GameObject>();
        /// <summary>
        /// Master-only backlog of (index into _possibleOrderList, order id); the record carries one
        /// order per broadcast, so the rest wait here.
        /// </summary>
        private readonly List<(int order, int id)> _orderQueue = new List<(int order, int id)>();

        //game instance
        public static GameManager Instance;

        //timer parameters
        [Header("Timer Settings")] [SerializeField]
        private int levelTimeMinutes;

        [SerializeField] private int levelTimeSeconds;
        [SerializeField] private TMP_Text timerText;
        /// <summary>
        /// Below this many seconds the timer blinks and the rush cue plays; the music transition
        /// fires three seconds earlier.
        /// </summary>
        [SerializeField] private int rushTimeSeconds;
        public bool timerRunning;
        /// <summary>
        /// Last time shown offline; AddSeconds restarts the countdown from it.
        /// </summary>
        private (int minutes, int seconds) _timer;

        //point parameters
        [Header("Score Settings")] [SerializeField]
        private int scoreForValidOrder;

        [SerializeField] private int scoreForInvalidOrder;
        [SerializeField] private int scoreForBonus;
        [SerializeField] private TMP_Text scoreText;

        //level result parameters
        [SerializeField] private List<int> thresholds;
        [SerializeField] private GameObject levelGod;
        [SerializeField] private GameObject endScreen;
        private int _scoreSinglePlayer;
        /// <summary>
        /// Online, the score last received from the master; EndTimer reads it.
        /// </summary>
        private int _currentScore;

        //order parameters
        [Header("Order Settings")] [SerializeField]
        private Transform orderContentList;

        [SerializeField] private GameObject orderPrefab;
        private List<Order> _possibleOrderList;

        //music parameter
        [Header("Music Settings")] [SerializeField]
        public AudioSource music;

        [SerializeField] public AudioSource rush;
        private MusicManagement _playerMusic;
        /// <summary>
        /// Each flag makes its music cue fire once per countdown.
        /// </summary>
        private bool _transitionMade;
        private bool _rushPlayed;

        //skins parameters
        [Header("Skin Settings")] [SerializeField]
        public List<GameObject> skins = new List<GameObject>();

        //rich presence parameters
        [Header("Discord Settings")] public StatusManagement discord;
        public string levelName;

        /// <summary>
        /// Online, each client spawns this player for itself at the start, at the prefab's position.
        /// </summary>
        [Header("Player Settings")] [SerializeField]
        private GameObject playerPrefab;

        #region Init

        private void Awake()
        {
            // Set in Awake so that other components can reach it from their own Start.
            Instance = this;

            if (TryGetComponent(out PhotonView _))
            {
                _isInServer = true;
            }
        }

        private void Start()
        {
            _orderManager = GetComponent<OrderManager>();

            //enregistre le type custom dans Photon
            if (_isInServer)
            {
                // Registers the record type with Photon under code 77, together with its Serialize
                // and Deserialize pair.
                PhotonPeer.RegisterType(typeof(MyCustomSerialization), 77, MyCustomSerialization.Serialize,
                    MyCustomSerialization.Deserialize);
            }

            // Each client spawns its own player through Photon, which looks the prefab up by its
            // name.
            if (_isInServer && playerPrefab)
                PhotonNetwork.Instantiate(playerPrefab.name, playerPrefab.transform.position, Quaternion.identity);

            //attribution des orders possibles
            _possibleOrderList = _orderManager.possibleOrders;


            //musique
            _playerMusic = FindObjectOfType<MusicManagement>();

            // Music only changes when a MusicManagement exists and is not in its lite mode.
            if (_playerMusic && !_playerMusic.IsLite)
            {
                _playerMusic.Stop(music);

                if (_isInServer)
                {
                    photonView.RPC("NextToClassic", RpcTarget.All);
                }
                else
                {
                    NextToClassic();
                }
            }

            //présence riche
            discord = FindObjectOfType<StatusManagement>();
            if (discord != null)
            {
                // Reports the level length plus one second, so 2 minutes 30 becomes 151.
                discord.InGame(_isInServer, levelName, levelTimeMinutes * 60 + levelTimeSeconds + 1);
            }
            //recettes
            for (var i = 0; i < ingredientsSprites.Count; i++)
            {
                // Empty sprite slots are skipped; inGameFoodProperties must reach every index that
                // has a sprite.
                if (ingredientsSprites[i])
                {
                    ingredients.Add(inGameFoodProperties[i], ingredientsSprites[i]);
                }
            }

            // Online, non-master clients stop here and only receive the master's broadcasts.
            if (_isInServer && !PhotonNetwork.IsMasterClient) return;

            StartTimer(levelTimeMinutes, levelTimeSeconds);
        }

        #endregion


        #region CustomSerialization

        private void SendCustomSerialization(MyCustomSerialization data)
        {
            // Sends the shared field record to all clients, the sender included.
            photonView.RPC("RPC_ReceiveMyCustomSerialization", RpcTarget.All,
                new object[] {MyCustomSerialization.Serialize(_customSerialization)});
        }

        [PunRPC]
        void RPC_ReceiveMyCustomSerialization(byte[] datas)
        {
            // Deserialize needs six 4-byte ints, so shorter payloads are ignored.
            if (datas == null || datas.Length < 6 * sizeof(int)) return;

            var newData = (MyCustomSerialization) MyCustomSerialization.Deserialize(datas);

            //generation du timer
            if (newData.timerMinutes != -1 && newData.timerSeconds != -1)
            {
                timerText.text = $"{newData.timerMinutes:00}:{newData.timerSeconds:00}";
            }

            //generation d'une commande
            if (newData.randomOrder != -1 && newData.randomOrderId != -1)
            {
                // The slot is filled only on the tick that carries the order, so each order
                // appears once per client.
                SpawnNewOrderInList(newData.randomOrder, newData.randomOrderId);
            }

            //suppression d'un order
            if (newData.removeAtIndexInOrderList >= 0 &&
                newData.removeAtIndexInOrderList < GameObjectOrderList.Count)
            {
                var removeAt = newData.removeAtIndexInOrderList;
                Destroy(GameObjectOrderList[removeAt]);
                GameObjectOrderList.RemoveAt(removeAt);
            }

            //maj du score
            scoreText.text = $"{newData.score:0000}";
            // Stored so that EndTimer on this client reports the networked score.
            _currentScore = newData.score;
        }

        #endregion


        #region Timer

        private void StartTimer(int minutes, int seconds)
        {
            timerRunning = true;
            // Also marks the timer as running, which keeps the TimerCountDown loop alive.
            StartCoroutine(TimerCountDown(minutes, seconds));
        }

        private void EndTimer()
        {
            timerRunning = false;
            // EndTimer is called from inside TimerCountDown, so this also ends the countdown that
            // called it.
            StopAllCoroutines();

            //Endscreen
            var levelGodInstance = Instantiate(levelGod, Vector3.zero, Quaternion.identity);
            var levelGodScript = levelGodInstance.GetComponent<LevelGodScript>();
            levelGodScript.thresholds = thresholds;
            // Online, the last score from the master is used; offline, the local score.
            levelGodScript.score = _isInServer ? _currentScore : _scoreSinglePlayer;

            //arrêt de la musique
            if (_isInServer)
            {
                //arrete la musique
                photonView.RPC("Stop", RpcTarget.All);

                // thresholds[0] is the pass mark: a lower score counts as defeat, and an empty
                // list throws.
                if (levelGodScript.score < thresholds[0])
                {
                    photonView.RPC("DefeatActivity", RpcTarget.All);
                }
                else
                {
                    photonView.RPC("VictoryActivity", RpcTarget.All);
                }

                photonView.RPC("RPC_EnableEndPanel", RpcTarget.All);
            }
            else
            {
                Stop();

                if (_scoreSinglePlayer < thresholds[0])
                {
                    DefeatActivity();
                }
                else
                {
                    VictoryActivity();
                }

                if (_scoreSinglePlayer < thresholds[0])
                {
                    // Loads a scene named after the current one, such as "Level 1 (Defeat)".
                    SceneManager.LoadScene(SceneManager.GetActiveScene().name + " (Defeat)");
                }
                else
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().name + " (Victory)");
                }
            }
        }

        #endregion

        #region Manager

        // Add order to list when called
        public void CreateNewOrder(Order order)
        {
            // A null or destroyed order is ignored.
            if (!order) return;

            var index = -1;

            for (var i = 0; i < _possibleOrderList.Count; i++)
            {
                // If several entries share the food, the last one's index wins.
                if (_possibleOrderList[i].food == order.food) index = i;
            }

            // Orders whose food is not in the level's possible list are dropped.
            if (index == -1) return;

            if (_isInServer && PhotonNetwork.IsMasterClient)
            {
                _orderQueue.Add((index, order.id));

                // If the record already holds an order for this tick, the new one waits in the
                // queue and the countdown sends it on a later tick.
                if (_customSerialization.randomOrder != -1) return;
                _customSerialization.randomOrder = _orderQueue[0].order;
                _customSerialization.randomOrderId = _orderQueue[0].id;
                _orderQueue.RemoveAt(0);
            }
            else
            {
                // Offline, and on non-master clients, the display is spawned locally.
                SpawnNewOrderInList(index, order.id);
            }
        }

        private void SpawnNewOrderInList(int foodIndex, int id)
        {
            var orderDisplay = Instantiate(orderPrefab, Vector3.zero, Quaternion.identity);
            orderDisplay.transform.SetParent(orderContentList);
            GameObjectOrderList.Add(orderDisplay);

            // Links the display to the scene Order with the same id; if none matches, the display
            // stays without one.
            var orders = FindObjectsOfType<Order>();
            foreach (var order in orders)
            {
                if (order.id == id)
                {
                    orderDisplay.GetComponent<OrderDisplay>().order = order;
                    orderDisplay.GetComponent<Image>().sprite = order.imageToDisplay;
                    return;
                }
                
            }
        }

        // Score manager
        public void CompleteOrder(int indexToRemoveAt)
        {
            // -1 marks a wrong order: no display is removed and the invalid-order score applies.
            if (indexToRemoveAt != -1)
            {
                if (_isInServer && PhotonNetwork.IsMasterClient)
                {
                    // On the master, the removal goes out in the next broadcast and every client
                    // applies it.
                    _customSerialization.removeAtIndexInOrderList = indexToRemoveAt;
                }
                else
                {
                    Destroy(GameObjectOrderList[indexToRemoveAt]);
                    GameObjectOrderList.RemoveAt(indexToRemoveAt);
                }

                UpdatePointSystem(scoreForValidOrder);
            }
            else
            {
                UpdatePointSystem(scoreForInvalidOrder);
            }
        }

        public void CompleteBonus()
        {
            UpdatePointSystem(scoreForBonus);
        }

        public void RemovePoints(int amount)
        {
            UpdatePointSystem(-amount);
        }

        //Because the buttons onClick only accept 1 parameter
        public void RemoveOrder()
        {
            // Expired orders (currentTimer at or below zero) are removed. The i-- keeps the loop
            // on the same index after RemoveAt, and each removal costs scoreForInvalidOrder
            // through CompleteOrder(-1).
            for (var i = 0; i < GameObjectOrderList.Count; i++)
            {
                if (!(GameObjectOrderList[i].GetComponent<OrderDisplay>().order.currentTimer <= 0)) continue;
                
                Destroy(GameObjectOrderList[i]);
                GameObjectOrderList.RemoveAt(i--);
                CompleteOrder(-1);
            }
        }

        private void UpdatePointSystem(int amount)
        {
            // Only the master's record carries the networked score; every other caller adds to the
            // local total.
            if (_isInServer && PhotonNetwork.IsMasterClient)
            {
                _customSerialization.score += amount;
            }
            else
            {
                _scoreSinglePlayer += amount;
            }
        }

        #endregion


        #region CoRoutines

        //corroutine for the update on the display, update each seconds, only way we found so far to do it...
        private IEnumerator<WaitForSeconds> TimerCountDown(int minutes, int seconds)
        {
            while (timerRunning)
            {
                //local display
                if (!_isInServer)
                {
                    // Offline, the display is refreshed directly, and _timer keeps the time for
                    // AddSeconds.
                    timerText.text = $"{minutes:00}:{seconds:00}";
                    scoreText.text = $"{_scoreSinglePlayer:0000}";

                    _timer = (minutes, seconds);
                }

                //custom serialization
                if (_isInServer)
                {
                    _customSerialization.timerMinutes = minutes;
                    _customSerialization.timerSeconds = seconds;
                    // Sends the current state first, then loads the next queued order for the
                    // following tick, so each order is sent once.
                    SendCustomSerialization(_customSerialization);

                    if (_orderQueue.Count > 0)
                    {
                        _customSerialization.randomOrder = _orderQueue[0].order;
                        _customSerialization.randomOrderId = _orderQueue[0].id;
                        _orderQueue.RemoveAt(0);
                    }
                    else
                    {
                        _customSerialization.randomOrder = -1;
                        _customSerialization.randomOrderId = -1;
                    }

                    // Clears the removal after sending so that it is not applied twice.
                    _customSerialization.removeAtIndexInOrderList = -1;
                }

                yield return new WaitForSeconds(1);
                // Each step waits one second, then takes a second off.
                seconds--;

                if (_rushPlayed)
                {
                    // Once AddSeconds lifts the time back above the rush window, offline play
                    // returns to the classic track once and re-arms the transition and the rush.
                    if (minutes > 0 || ((minutes == 0) && (seconds > rushTimeSeconds)))
                    {
                        if (!_isInServer)
                        {
                            NextToClassic();
                            _transitionMade = false;
                            _rushPlayed = false;
                            if (discord)
                            {
                                discord.InGame(false, levelName, (minutes * 60) + seconds);
                            }
                        }
                    }
                }
                
                // With rushTimeSeconds at 10, the transition fires at 0:13 and the rush cue at
                // 0:10.
                if (minutes <= 0 && seconds <= rushTimeSeconds + 3 && !_transitionMade)
                {
                    if (_isInServer)
                    {
                        photonView.RPC("Transition", RpcTarget.All);
                    }
                    else
                    {
                        Transition();
                    }

                    _transitionMade = true;
                }

                //less than rush time seconds left
                if (minutes <= 0 && seconds <= rushTimeSeconds)
                {
                    // Toggles between black and red on every tick, which makes the timer blink.
                    timerText.faceColor =
                        (timerText.faceColor == Color.black) ? Color.red : Color.black;

                    if (_transitionMade && !_rushPlayed)
                    {
                        if (_isInServer)
                        {
                            photonView.RPC("NextToRush", RpcTarget.All);
                        }
                        else
                        {
                            NextToRush();
                        }

                        _rushPlayed = true;
                    }
                }

                //time reestablisher
                if (seconds < 0)
                {
                    if (minutes > 0)
                    {
                        minutes--;
                    }
                    else
                    {
                        EndTimer();
                    }

                    seconds = 59;
                }
            }
        }

        /// <summary>
        /// Stops every coroutine and restarts from _timer, moving whole minutes out of the seconds:
        /// 0:50 plus 25 gives 75 seconds, which becomes 1:15.
        /// </summary>
        public void AddSeconds(int amount)
        {
            StopAllCoroutines();
            var newSeconds = _timer.seconds + amount;
            var newMinutes = _timer.minutes;
            while (newSeconds >= 60)
            {
                newMinutes++;
                newSeconds -= 60;
            }

            StartCoroutine(TimerCountDown(newMinutes, newSeconds));
        }

        #endregion


        #region RPC

        [PunRPC]
        void RPC_NetworkDestroy(int id)
        {
            // Only the master destroys objects, which it finds by their PhotonView id.
            if (!PhotonNetwork.IsMasterClient) return;

            var instance = PhotonView.Find(id);

            if (!instance) return;

            PhotonNetwork.Destroy(instance.gameObject);
        }

        /// <summary>
        /// The music and presence methods below are RPC targets on every client online and are
        /// called directly offline; the music ones do nothing without a MusicManagement or in its
        /// lite mode.
        /// </summary>
        [PunRPC]
        void Transition()
        {
            if (!_playerMusic)
            {
                return;
            }

            if (_playerMusic.IsLite) return;

            _playerMusic.Transition();
        }

        [PunRPC]
        void NextToRush()
        {
            if (!_playerMusic)
            {
                return;
            }

            if (_playerMusic.IsLite) return;

            _playerMusic.Stop(rush);
        }

        [PunRPC]
        void NextToClassic()
        {
            if (!_playerMusic)
            {
                return;
            }

            if (_playerMusic.IsLite) return;

            _playerMusic
                .Stop(music);
        }

        [PunRPC]
        void Stop()
        {
            if (!_playerMusic)
            {
                return;
            }

            if (_playerMusic.IsLite) return;

            _playerMusic.Stop(null);
        }

        /// <summary>
        /// Posts the result to rich presence when a StatusManagement was found in Start.
        /// </summary>
        [PunRPC]
        void VictoryActivity()
        {
            if (discord)
            {
                discord.PostGame(levelName, "Post-game: Victory");
            }
        }


        [PunRPC]
        void DefeatActivity()
        {
            if (discord)
            {
                discord.PostGame(levelName, "Post-game: Defeat");
            }
        }

        [PunRPC]
        void RPC_EnableEndPanel()
        {
            // Online, this panel is shown on every client in place of loading a result scene.
            endScreen.SetActive(true);
        }

        #endregion
    }
}
