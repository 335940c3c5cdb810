/*
 * Moves one restaurant client and its group through a fixed list of states: waiting at a queue
 * point, following a player to a table, ordering, waiting for the meal, eating and leaving.
 * ChangeState acts on the current state and moves every member forward or back one step. The
 * timers run on one member and then call ChangeState on the member that holds the pass surface.
 * FixedUpdate walks each client toward its _master. In networked mode, changes go out as PUN RPCs
 * to all peers and several steps run only on the master client; offline the same steps are applied
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Objects;
using Photon.Pun;
using Server;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace RoomManagement
{
    public class ClientScript : MonoBehaviour, IPunInstantiateMagicCallback
    {
        [HideInInspector] public NavMeshAgent agent;
        public GameObject spawnPoint;
        /// <summary>
        /// The object this client walks toward in FixedUpdate; null means the client stands still.
        /// It starts as the queue point and later becomes the player or the group's leader.
        /// </summary>
        private GameObject _master;
        private PhotonView _photonView;

        public bool isInServer;
        /// <summary>
        /// Index into _possibleStates, changed in steps of +1 or -1. It must stay within 0 to 6
        /// because ChangeState reads the array with it.
        /// </summary>
        public int currentState;
        public int numberOfRelatives;
        /// <summary>
        /// A countdown used twice: first for companions registering in ClientInitialized, then for
        /// the seat handlers counted in SitAtTable.
        /// </summary>
        private int counter;

        private TableScript _nearestTable;
        private PassSurfaceScript _passSurface;
        private float _timeBeforeOrder;
        private float _timeForEating;
        /// <summary>
        /// The whole group, this client included. Offline, all members share one list object;
        /// networked, each member gets its own copy through RPC_UpdateRelative.
        /// </summary>
        public List<ClientScript> relatives = new List<ClientScript>();
        private Animator anim;
        /// <summary>
        /// This order fixes what each value of currentState means (0 is Waiting, 1 FollowingPlayer,
        /// up to 6 Leaving), and every +1 step elsewhere relies on it.
        /// </summary>
        private readonly State[] _possibleStates =
        {
            State.Waiting,
            State.FollowingPlayer,
            State.SeatAtTable,
            State.ReadyToOrder,
            State.WaitingForMeal,
            State.Eating,
            State.Leaving
        };
        
        #region PUN

        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // The instantiation data carries one value, the ViewID of the spawning object; any
            // other shape returns early, leaving the client unparented and _photonView unset.
            object[] instantiationData = GetComponent<PhotonView>().InstantiationData;

            if (instantiationData == null || instantiationData.Length != 1) return;

            var spawnerView = PhotonView.Find((int) instantiationData[0]);

            if (!spawnerView) return;
            
            // OrderManager looks up freshly spawned clients among its own children, so this
            // parenting is what lets it find the new object.
            if (spawnerView.name == "GameManager")  // Host
                transform.SetParent(spawnerView.transform);

            _photonView = GetComponent<PhotonView>();
        }

        public void Initialize()
        {
            // The client first walks to its queue point, because FixedUpdate follows _master.
            _master = spawnPoint;
            relatives.Add(this);
            // Arms the countdown in ClientInitialized, one tick for each companion that registers.
            counter = numberOfRelatives;
            
            // Random times and companion spawning happen on a single machine: on the master client
            // when networked, or locally offline.
            if ((isInServer && PhotonNetwork.IsMasterClient) || !isInServer)
            {
                var boundsBeforeOrder = OrderManager.Instance.boundsTimeBeforeOrder;

                // Next excludes its upper bound and the bounds are truncated to int. For example,
                // bounds (5.7, 10.2) give a whole number of seconds from 5 to 9.
                _timeBeforeOrder = new Random().Next((int) boundsBeforeOrder[0], (int) boundsBeforeOrder[1]);

                var boundsForEating = OrderManager.Instance.boundsTimeForEating;

                _timeForEating = new Random().Next((int) boundsForEating[0], (int) boundsForEating[1]);
            
                for (var i = 0; i < numberOfRelatives; i++)
                {
                    // Companions appear within 1.1 units of the leader, at the leader's height.
                    var randomCircle = UnityEngine.Random.insideUnitCircle * 1.1f;

                    var randomPoint = new Vector3(transform.position.x + randomCircle[0], transform.position.y,
                        transform.position.z + randomCircle[1]);

                    var relativeGo = OrderManager.Instance.RelativeSpawner(randomPoint);

                    // Networked, each companion registers itself on every peer through
                    // RPC_AddRelative; offline, the same fields are copied here.
                    if (isInServer)
                        relativeGo.GetComponent<PhotonView>().RPC("RPC_AddRelative", RpcTarget.AllViaServer,
                            GetComponent<PhotonView>().ViewID);
                    else
                    {
                        relativeGo.transform.SetParent(transform.parent);
                        var relativeClientScript = relativeGo.GetComponent<ClientScript>();
                        relativeClientScript._master = gameObject;
                        relativeClientScript.spawnPoint = spawnPoint;
                        relativeClientScript._timeBeforeOrder = _timeBeforeOrder;
                        relativeClientScript._timeForEating = _timeForEating;
                        relatives.Add(relativeClientScript);
                    }
                }
                
                // Every member points to this same list object, so any member's ChangeState loops
                // over the full group.
                if (!isInServer)
                {
                    foreach (var relativeClient in relatives)
                        relativeClient.relatives = relatives;
                }
            }
            
            // Start is called here so that agent is set before OrderManager calls SetDestination
            // right after Initialize; Unity calls Start again before the first frame, which
            // repeats the same setup.
            Start();
        }
        
        [PunRPC]
        private void RPC_AddRelative(int masterId)
        {
            // Runs on every peer on the companion's own view; masterId identifies the leader.
            var master = PhotonNetwork.GetPhotonView(masterId).GetComponent<ClientScript>();

            transform.SetParent(master.transform.parent);
            // childClientScript is this component. It copies the leader's queue point and times;
            // on the master client those times were rolled in Initialize.
            var childClientScript = GetComponent<ClientScript>();
            childClientScript.isInServer = true;
            childClientScript._master = master.gameObject;
            childClientScript.spawnPoint = master.spawnPoint;
            childClientScript._timeBeforeOrder = master._timeBeforeOrder;
            childClientScript._timeForEating = master._timeForEating;
            // The Contains check keeps duplicates out of the leader's list.
            if (!master.relatives.Contains(childClientScript))
                master.relatives.Add(childClientScript);

            // Only the master client counts registrations, so the final member list is sent once.
            if (PhotonNetwork.IsMasterClient)
                master.ClientInitialized();
        }

        [PunRPC]
        private void RPC_UpdateRelative(int[] relativeId)
        {
            // A new list object is built here, so networked members do not share one list. Ids
            // keep the sender's order, and duplicates are dropped.
            relatives = new List<ClientScript>();

            foreach (var id in relativeId)
            {
                var relative = PhotonNetwork.GetPhotonView(id).GetComponent<ClientScript>();

                if (!relatives.Contains(relative))
                    relatives.Add(relative);
            }
        }

        /// <summary>
        /// Sends the final member list only after numberOfRelatives calls; a group with no
        /// companions never gets here. The counter is then reset.
        /// </summary>
        public void ClientInitialized()
        {
            // Example: two companions set counter to 2. The first registration leaves 1 and
            // returns; the second reaches 0 and sends.
            counter--;
            if (counter > 0) return;

            // The array holds every member's ViewID, the leader's included. It is sent to each
            // member, so every peer rebuilds the same list on each of them.
            var relativesId = relatives.Select(relative => relative.GetComponent<PhotonView>().ViewID).ToArray();

            foreach (var relativeClient in relatives)
                relativeClient.GetComponent<PhotonView>().RPC("RPC_UpdateRelative", RpcTarget.AllViaServer, relativesId);
            
            counter = numberOfRelatives;
        }

        #endregion

        public void Start()
        {
            agent = GetComponent<NavMeshAgent>();
            anim = GetComponentInChildren<Animator>();
            // Clients spawn moving toward a queue point, so walking is on and every other pose
            // flag is off.
            anim.SetBool("condWalk", true);
            anim.SetBool("condSitDown", false);
            anim.SetBool("condOrder", false);
            anim.SetBool("condEating", false);
            anim.SetBool("condSat", false);
        }

        /// <summary>
        /// Points this client at masterObject and makes every other member follow this client.
        /// Passing null stops this client where it is, while the others still follow it.
        /// </summary>
        private void AssignMaster(GameObject masterObject)
        {
            if (isInServer)
            {
                // -1 stands for "no target" in RPC_ChangeMaster.
                if (masterObject)
                    _photonView.RPC("RPC_ChangeMaster", RpcTarget.AllViaServer, masterObject.GetComponent<PhotonView>().ViewID);
                else 
                    _photonView.RPC("RPC_ChangeMaster", RpcTarget.AllViaServer, -1);
            } else 
                _master = masterObject;

            foreach (var relative in relatives.Where(relative => relative != this))
            {
                if (isInServer)
                    relative.GetComponent<PhotonView>().RPC("RPC_ChangeMaster", RpcTarget.AllViaServer, _photonView.ViewID);
                else
                    relative._master = gameObject;
            }
        }

        private void FixedUpdate()
        {
            if (!_master) return;

            var navMeshAgent = GetComponent<NavMeshAgent>();
            
            // A frozen client has its agent disabled, so it neither moves nor changes its pose
            // here.
            if (!navMeshAgent.isActiveAndEnabled) return;

            // Beyond 3 units the destination is refreshed on every physics step, so a moving
            // target is tracked; within 3 units only the pose switches to idle.
            if (Vector3.Distance(transform.position, _master.transform.position) > 3f)
            {
                agent.SetDestination(_master.transform.position);
                
                // The animator flag is checked first, so the walk or idle RPC is sent only when
                // the pose actually changes and not on every step.
                if (anim.GetBool("condWalk"))
                    return;

                if (isInServer)
                    GetComponent<PhotonView>().RPC("RPC_TriggerIdle", RpcTarget.AllViaServer, false);
                else
                    anim.SetBool("condWalk", true);

            }
            else
            {
                if (!anim.GetBool("condWalk"))
                    return;

                if (isInServer)
                    GetComponent<PhotonView>().RPC("RPC_TriggerIdle", RpcTarget.AllViaServer, true);
                else
                    anim.SetBool("condWalk", false);
            }
        }
        
        public void ChangeState(GameObject player, PassSurfaceScript passSurface)
        {
            // The current state picks the step; player and passSurface are null where a step does
            // not use them.
            var state = _possibleStates[currentState];

            switch (state)
            {
                case State.Waiting:
                    // Picking up a waiting group: all members follow the player and move from
                    // Waiting to FollowingPlayer.
                    if (player)
                    {
                        AssignMaster(player);
                        foreach (var relative in relatives)
                        {
                            if (isInServer)
                            {
                                // A non-master peer returns at the first member, so only the
                                // master client sends the +1 updates.
                                if (!PhotonNetwork.IsMasterClient) return;
                                relative.GetComponent<PhotonView>().RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
                            } else 
                                relative.currentState++;
                        }
                    }

                    break;
                
                case State.FollowingPlayer:
                    // Needs the player who brought the group. Freezing stops every member while a
                    // table is looked for.
                    if (!player) return;

                    if (_master != player)
                        AssignMaster(player);

                    foreach (var relative in relatives)
                    {
                        if (isInServer)
                            relative.GetComponent<PhotonView>().RPC("RPC_FreezeClient", RpcTarget.AllViaServer);
                        else
                            relative.FreezeClient();
                    }

                    _nearestTable = null;
                    
                    // Tables are colliders on layer 11 within 2 units of the player, not of the
                    // client.
                    var hitColliders = Physics.OverlapSphere(player.transform.position, 2f).Where(obj => obj.gameObject.layer == 11);

                    foreach (var collider in hitColliders)
                    {
                        var tableScript = collider.GetComponent<TableScript>();

                        // The last empty, cleaned table in the overlap that fits the whole group wins.
                        if (tableScript.empty && tableScript.cleaned && tableScript.capacity >= relatives.Count)
                            _nearestTable = tableScript;
                    }

                    // With no suitable table, every member goes back one state to Waiting and can
                    // move again. AssignMaster(null) then leaves the group standing around this
                    // client.
                    if (_nearestTable == null)
                    {
                        foreach (var relative in relatives)
                        {
                            if (isInServer)
                            {
                                var relativePhotonView = relative.GetComponent<PhotonView>();
                                relativePhotonView.RPC("RPC_UpdateState", RpcTarget.AllViaServer, -1);
                                relativePhotonView.RPC("RPC_UnFreezeClient", RpcTarget.AllViaServer);
                            } else 
                            {
                                relative.currentState--;
                                relative.UnFreezeClient();
                            }
                        }

                        AssignMaster(null);
                        return;
                    }

                    // The queue point is handed back to OrderManager, which frees a group slot so
                    // a new group can use that point.
                    if (spawnPoint)
                        if (isInServer)
                        {
                            if (PhotonNetwork.IsMasterClient)
                                OrderManager.Instance.GetComponent<PhotonView>()
                                    .RPC("RPC_SpawnPointFree", RpcTarget.AllViaServer,
                                        spawnPoint.GetComponent<PhotonView>().ViewID);
                        } else 
                            OrderManager.Instance.SpawnPointFree(spawnPoint);
                    
                    // One count for each RPC_FitUnderTable handler and one for the call below.
                    counter = relatives.Count + 1;
                    // Members stop colliding and lose their queue point; the spawnPoint check
                    // above then cannot hand the same point back twice.
                    foreach (var relative in relatives)
                    {
                        if (isInServer)
                            relative.GetComponent<PhotonView>().RPC("RPC_FitUnderTable", RpcTarget.AllViaServer,
                                _photonView.ViewID);
                        else
                        {
                            relative.GetComponent<Collider>().enabled = false;
                            relative.spawnPoint = null;
                        }
                    }

                    // Offline, this seats the group at once. Networked, it is one of the counter
                    // ticks, and the group is seated once the last RPC_FitUnderTable handler has
                    // run on the master client.
                    SitAtTable();
                    break;
                
                case State.SeatAtTable:
                {
                    // Stores the pass surface for the seated group; when networked, only the
                    // master client stores it and starts the order timer.
                    if (!passSurface) return;
                    if (isInServer && !PhotonNetwork.IsMasterClient) return;
                    _passSurface = passSurface;
                    // After _timeBeforeOrder seconds, Timer moves every member to ReadyToOrder and
                    // calls ChangeState on the member that holds the pass surface.
                    StartCoroutine(Timer(_timeBeforeOrder));
                    break;
                }
                    
                case State.ReadyToOrder:
                    // Only a member that stored a pass surface can place the order.
                    if (!_passSurface) return;
                    _passSurface.GenerateOrder();
                    
                    // Next(0, 100) gives 0 to 99, and only 51 to 99 pass, so a drink is asked for
                    // 49 times in 100.
                    if (new Random().Next(0, 100) > 50)
                    {
                        if (isInServer)
                            _photonView.RPC("RPC_AskForCoke", RpcTarget.AllViaServer, _passSurface.GetComponent<PhotonView>().ViewID, true);
                        
                        else
                            _passSurface.askForCoke = true;
                    }

                    // Only this client plays the order pose. All members then move to
                    // WaitingForMeal, which has no case here, so ChangeState does nothing until
                    // currentState reaches Eating.
                    anim.SetBool("condOrder", true);

                    foreach (var relative in relatives)
                    {
                        if (isInServer)
                            relative.GetComponent<PhotonView>().RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
                        else
                            relative.currentState++;
                    }

                    break;
                
                case State.Eating:
                    if (!_passSurface) return;
                    // The eating pose is set on each peer that runs this case, before the
                    // master-only check.
                    anim.SetBool("condEating", true);
                    if (isInServer && !PhotonNetwork.IsMasterClient) return;
                    // After _timeForEating seconds, Timer moves every member to Leaving and runs
                    // that case on the member that holds the pass surface.
                    StartCoroutine(Timer(_timeForEating));
                    break;
                
                case State.Leaving:
                {
                    if (!_passSurface) return;
                    // The drink request is cleared before the table is released.
                    if (isInServer)
                        _photonView.RPC("RPC_AskForCoke", RpcTarget.AllViaServer, _passSurface.GetComponent<PhotonView>().ViewID, false);
                    else
                        _passSurface.askForCoke = false;
                    _passSurface.LeaveTable();
                    break;
                }
            }
        }

        private void SitAtTable()
        {
            if (isInServer)
            {
                // Networked, ChangeState set counter to the group size plus one. For example, a
                // group of three starts at 4, and the fourth call seats them; counter is then
                // reset.
                counter--;
                if (counter > 0)
                    return;

                counter = numberOfRelatives;
            }
            // SeatClients removes entries from the list it is given, so a new list of GameObjects
            // is built instead of handing over relatives.
            List<GameObject> relativesGo = relatives.Select(relative => relative.gameObject).ToList();

            _nearestTable.SeatClients(relativesGo);
        }

        #region Photon RPC

        [PunRPC]
        private void RPC_ChangePosition(float[] position, float[] rotation)
        {
            // Receives the seat pose from TableScript as float arrays, with rotation in x, y, z, w
            // order.
            transform.position = new Vector3(position[0], position[1], position[2]);
            transform.rotation = new Quaternion(rotation[0], rotation[1], rotation[2], rotation[3]);
        }
        
        [PunRPC]
        private void RPC_ChangeState(int playerId, int passSurfaceId)
        {
            // Only the master client runs state changes. -1 marks an absent player or pass
            // surface, and a player id wins over a surface id; for example, Timer sends (-1, -1),
            // which becomes ChangeState(null, null).
            if (!PhotonNetwork.IsMasterClient) return;
            if (playerId != -1)
            {
                var player = PhotonNetwork.GetPhotonView(playerId).gameObject;
                ChangeState(player, null);
            } 
            else if(passSurfaceId == -1)
            {
                ChangeState(null, null);
            }
            else
            {
                var passSurface = PhotonNetwork.GetPhotonView(passSurfaceId).GetComponent<PassSurfaceScript>();
                ChangeState(null, passSurface);
            }
        }

        [PunRPC]
        private void RPC_ChangeMaster(int masterId)
        {
            _master = masterId == -1 ? null : PhotonNetwork.GetPhotonView(masterId).gameObject;
        }

        [PunRPC]
        private void RPC_UpdateState(int amount)
        {
            // amount is a step of +1 or -1, not a new state index.
            currentState += amount;
        }

        [PunRPC]
        private void RPC_FreezeClient()
        {
            FreezeClient();
        }
        
        [PunRPC]
        private void RPC_UnFreezeClient()
        {
            UnFreezeClient();
        }

        [PunRPC]
        private void RPC_FitUnderTable(int masterId)
        {
            // Each peer seats this member visually; only the master client counts the call toward
            // the leader's SitAtTable.
            anim.SetBool("condSitDown", true);
            GetComponent<Collider>().enabled = false;
            spawnPoint = null;

            if (PhotonNetwork.IsMasterClient)
                PhotonNetwork.GetPhotonView(masterId).GetComponent<ClientScript>().SitAtTable();
        }

        [PunRPC]
        private void RPC_UpdatePassSurface(int passSurfaceId)
        {
            _passSurface = PhotonNetwork.GetPhotonView(passSurfaceId).GetComponent<PassSurfaceScript>();
        }

        [PunRPC]
        private void RPC_TriggerIdle(bool idle)
        {
            if (idle)
            {
                anim.SetBool("condWalk", false);
                return;
            }
            
            anim.SetBool("condWalk", true);
        }

        [PunRPC]
        private void RPC_AskForCoke(int surfaceId, bool value)
        {
            PhotonNetwork.GetPhotonView(surfaceId).GetComponent<PassSurfaceScript>().askForCoke = value;
        }
        
        #endregion

        private void FreezeClient()
        {
            // _master is cleared first, so FixedUpdate stops even when the agent is already
            // disabled.
            _master = null;
            var navMeshAgent = GetComponent<NavMeshAgent>();
            
            if (!navMeshAgent.isActiveAndEnabled)
                return;
                
            agent.ResetPath();
            navMeshAgent.enabled = false;
        }

        private void UnFreezeClient()
        {
            // Also turns the collider back on, since seating turns it off.
            GetComponent<NavMeshAgent>().enabled = true;
            GetComponent<Collider>().enabled = true;
        }

        private IEnumerator<WaitForSeconds> Timer(float seconds)
        {
            // Runs only where the caller started it: on the master client when networked.
            yield return new WaitForSeconds(seconds);

            // No fallback; if no member has a pass surface, the calls after the loop fail on null.
            GameObject client = null;
            
            // Each member moves up one state. The last member found with a pass surface is the one
            // whose ChangeState runs next.
            foreach (var relative in relatives)
            {
                if (isInServer)
                    relative.GetComponent<PhotonView>().RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
                else
                    relative.currentState++;
                
                if (relative.GetComponent<ClientScript>()._passSurface)
                    client = relative.gameObject;
            }
            
            if (isInServer)
                client.GetComponent<PhotonView>().RPC("RPC_ChangeState", RpcTarget.AllViaServer, -1, -1);
            else
                client.GetComponent<ClientScript>().ChangeState(null, null);
        }

        private enum State
        {
            Waiting,
            FollowingPlayer,
            SeatAtTable,
            ReadyToOrder,
            WaitingForMeal,
            Eating,
            Leaving
        }
    }
}
