/*
 * Spawns client groups at a fixed interval, up to maxAmountGroup at once, and sends each new group
 * to the first free queue point. Offline, it instantiates and initializes the leader directly.
 * Networked, the master client instantiates it through MasterManager, and RPC_InitializeClient
 * then sets it up on every peer. SpawnPointFree returns a queue point and frees a group slot, so
 * _emptyQueuePoints and currAmountGroup must stay in the same order and count on every peer.
 */
using System;
using System.Collections.Generic;
using GameManagement;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Server;

namespace RoomManagement
{
    public class OrderManager : MonoBehaviour
    {
        [Header("OrderManager Attributes")]
        [SerializeField] public List<Order> possibleOrders = new List<Order>();

        /// <summary>
        /// Set in Awake; ClientScript reaches the manager through it.
        /// </summary>
        public static OrderManager Instance;
        
        private bool _isInServer;
        private PhotonView _photonView;

        [HideInInspector]
        public GameManager gameManager;
        
        private readonly System.Random _rndSys = new System.Random();
        /// <summary>
        /// Free queue points: new groups take from the front, and freed points go to the back.
        /// </summary>
        private readonly List<Transform> _emptyQueuePoints = new List<Transform>();

        [SerializeField] private int maxAmountGroup;
        public int currAmountGroup;
        [SerializeField] private int maxClientsPerGroup;
        [SerializeField] private float timeBetweenNewClient;
        /// <summary>
        /// x is the lower bound and y the upper bound, in seconds. ClientScript truncates both to
        /// int and excludes y.
        /// </summary>
        [SerializeField] public Vector2 boundsTimeBeforeOrder;
        [SerializeField] public Vector2 boundsTimeForEating;
        private float _timer;

        [SerializeField] private GameObject spawnPoint;
        [SerializeField] private GameObject[] queuePoints;
        [SerializeField] private List<GameObject> clientPrefab = new List<GameObject>();

        private void Awake()
        {
            Instance = this;
            gameManager = GetComponent<GameManager>();
        }

        private void Start()
        {
            // A PhotonView on this object switches on networked mode.
            if (TryGetComponent(out PhotonView photonView))
            {
                _isInServer = true;
                _photonView = photonView;
            }

            _timer = timeBetweenNewClient;

            foreach (var point in queuePoints)
                _emptyQueuePoints.Add(point.transform);
        }

        // Update is called once per frame
        void Update()
        {
            // The countdown pauses while the group cap is reached and resumes when a slot frees.
            // For example, with timeBetweenNewClient at 5, a group spawns about every 5 seconds
            // while below the cap.
            if (_isInServer && !PhotonNetwork.IsMasterClient) return;
            if (currAmountGroup >= maxAmountGroup) return;

            if (_timer <= 0)
            {
                ClientGenerator();
                _timer = timeBetweenNewClient;
            }
            else
            {
                _timer -= Time.deltaTime;
            }
        }

        private void ClientGenerator()
        {
            // Next(max) gives 0 to max-1, so the group has 1 to maxClientsPerGroup people; for
            // example, a max of 4 gives 1 to 4, meaning a leader plus 0 to 3 companions.
            var clientsInGroup = _rndSys.Next(maxClientsPerGroup) + 1;

            ++currAmountGroup; // This represent only the amount of client in the queue

            int index = _rndSys.Next(0, clientPrefab.Count);
            
            if (_isInServer)
            {
                // This view's ID is the instantiation data, which ClientScript.OnPhotonInstantiate
                // uses to parent the new client under this object.
                MasterManager.NetworkInstantiateSceneObjects(
                    _photonView.ViewID, 
                    clientPrefab[index], 
                    spawnPoint.transform.position, 
                    Quaternion.identity 
                    );
                // The destination is sent with the RPC, but each peer removes the front of its own
                // _emptyQueuePoints, so all peers must share the same queue order.
                GetComponent<PhotonView>().RPC("RPC_InitializeClient", RpcTarget.AllViaServer, clientsInGroup, _emptyQueuePoints[0].position);
            } else
            {
                var clientToSpawn = 
                    Instantiate(clientPrefab[index], spawnPoint.transform.position, Quaternion.identity);
                clientToSpawn.transform.SetParent(spawnPoint.transform);
                var clientScript = clientToSpawn.GetComponent<ClientScript>();
                clientScript.numberOfRelatives = clientsInGroup - 1;
                clientScript.spawnPoint = _emptyQueuePoints[0].gameObject;
                clientScript.Initialize();
                // agent is already set here because Initialize calls Start.
                clientScript.agent.SetDestination(_emptyQueuePoints[0].position);
                _emptyQueuePoints.RemoveAt(0);
            }
        }

        [PunRPC]
        private void RPC_InitializeClient(int clientsInGroup, Vector3 pos)
        {
            var clientToSpawn = GetComponentInChildren<ClientScript>();
            clientToSpawn.transform.SetParent(spawnPoint.transform);
            clientToSpawn.isInServer = true;
            clientToSpawn.numberOfRelatives = clientsInGroup - 1;
            clientToSpawn.spawnPoint = _emptyQueuePoints[0].gameObject;
            clientToSpawn.Initialize();
            clientToSpawn.agent.SetDestination(pos);
            _emptyQueuePoints.RemoveAt(0);
        }

        public GameObject RelativeSpawner(Vector3 position)
        {
            var index = _rndSys.Next(0, clientPrefab.Count);
            if (_isInServer)
            {
                MasterManager.NetworkInstantiateSceneObjects(
                    _photonView.ViewID, 
                    clientPrefab[index], 
                    position, 
                    Quaternion.identity 
                    );
                // Networked, the new object is found as this object's last child. For example,
                // with childCount 3 it is child 2.
                return transform.GetChild(transform.childCount - 1).gameObject;
            }
            
            return Instantiate(clientPrefab[index], position, Quaternion.identity);
        }

        public void SpawnPointFree(GameObject spawnPointFreed)
        {
            // The freed point goes to the back of the queue.
            _emptyQueuePoints.Add(spawnPointFreed.transform);
            --currAmountGroup;
        }
        
        [PunRPC]
        public void RPC_SpawnPointFree(int spawnPointFreedId)
        {
            // The networked version finds the point by ViewID and queues that view's transform.
            var spawnPointFreed = PhotonNetwork.GetPhotonView(spawnPointFreedId);
            _emptyQueuePoints.Add(spawnPointFreed.transform);
            --currAmountGroup;
        }
    }
}
