using System;
using System.Collections.Generic;
using System.Linq;
using GameManagement;
using RoomManagement;
using Server;
using ScriptableLevels;
using UnityEngine;
using Random = System.Random;
using Photon.Pun;

namespace Objects
{
    /// <summary>
    /// Script to update clients properties
    /// </summary>
    public class PassSurfaceScript : MonoBehaviour
    {
        /// <summary>
        /// Serving spot of a table: runs the order timer, checks food that is passed and resets the
        /// table.
        /// </summary>
        [Header("PassSurfaceScript Attributes")]
        public GameManager gameManager;
        /// <summary>
        /// Start overwrites any value set in the Inspector.
        /// </summary>
        public SnapToSurface surfaceScript;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public bool askForCoke;

        // private reference to random class
        private readonly Random _rnd = new Random();

        // the list of seated clients
        private List<ClientScript> _clientsSeated = new List<ClientScript>();
        
        [Header("Table Settings")]
        public Order tableOrder;
        /// <summary>
        /// Links this table to its order display through Order.id.
        /// </summary>
        [SerializeField] private int tableId;

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private GameObject _objectToReturn;
        private TableScript _mainTable;
        
        // Server side
        private bool _isOnServer;
        /// <summary>
        /// Null offline, where every path runs locally instead of sending RPCs.
        /// </summary>
        private PhotonView _photonView;

        [Header("Singleplayer Settings")] 
        [SerializeField] private MrInsatiable insatiable;
        /// <summary>
        /// When set, the table runs the classroom flow.
        /// </summary>
        [SerializeField] private ClassroomOrderDelegate classroom;

        /// <summary>
        /// Initializes the component
        /// </summary>
        private void Start()
        {
            // Start overwrites any value set in the Inspector.
            surfaceScript = GetComponent<SnapToSurface>();
            // Having a PhotonView is what marks the table as networked.
            _isOnServer = TryGetComponent(out PhotonView onlineCheck);
            // Stays null when the table has no PhotonView.
            _photonView = onlineCheck;
            
            // Tutorial tables keep the Inspector gameManager and have no TableScript grandparent.
            if (insatiable) return;
            
            // The table is expected two levels above, under TableScript.
            gameManager = OrderManager.Instance.gameManager;
            // Only needed for plate spawning and resetting the table.
            _mainTable = transform.parent.parent.GetComponent<TableScript>();
       }
        
        /// <summary>
        /// Runs at a fixed rate; Time.deltaTime inside FixedUpdate gives the fixed step.
        /// </summary>
        private void FixedUpdate()
       {
           // return if this script doesn't have an assigned order
           if(!tableOrder) return;
           
           // Pattern order matters: the online zero case must come before the plain zero case.
           switch (tableOrder.currentTimer)
           {
               // if the timer is less then 0
               case <= 0 when _isOnServer:
                   // return if this isn't the masterclient
                   if (!PhotonNetwork.IsMasterClient) return;
               
                   // The master restarts its timer at once, so the update is sent only once while
                   // the reset goes through the server.
                   tableOrder.currentTimer = tableOrder.timer;
                   // updat the order
                   _photonView.RPC("RPC_UpdateOrder", RpcTarget.AllViaServer);
                   // Non-master clients fall through and only wait for the master's RPC.
                   break;
               // if the timer <= 0 (offline)
               case <= 0:
                   // set the order back into default state
                   tableOrder.currentTimer = tableOrder.timer;
                   // Offline the timer is restarted locally before the order is completed.
                   gameManager.CompleteOrder(-1);
                   // -1 is passed when the order expires without a match.
                   break;
               // if the timer > 0
               default:
                   // updates the timer
                   if (_isOnServer)
                   {
                       // Only the master sends its step to all clients, so the timer drops once
                       // every tick whatever the number of players.
                       if (PhotonNetwork.IsMasterClient)
                           _photonView.RPC("RPC_OrderTimer", RpcTarget.AllViaServer, Time.deltaTime);
                       // Returns so the local timer is not reduced twice.
                       return;
                   }
                   // Offline the timer is reduced directly.
                   tableOrder.currentTimer -= Time.deltaTime;
                   break;
           }
       }
       
       /// <summary>
       /// Updates the timer over the network
       /// </summary>
       /// <param name="amount">The amount that needs to be subtracted of the timer</param>
       [PunRPC]
       private void RPC_OrderTimer(float amount)
       {
           // The order may already have been cleared on this client when the RPC arrives.
           if (!tableOrder) return;
           
           // removes the timer over the network
           tableOrder.currentTimer -= amount;
       }

       /// <summary>
       /// Updates the order and assigns a new one
       /// </summary>
       [PunRPC]
       private void RPC_UpdateOrder()
       {
           // reset the timer of the order
           tableOrder.currentTimer = tableOrder.timer;

           // return if this isn't the MasterClient
           if (!PhotonNetwork.IsMasterClient) return;
           
           // Complete the current order and ask for a new order
           gameManager.CompleteOrder(-1);
       }
       
       /// <summary>
       /// Adds the relative clients to the table
       /// </summary>
       /// <param name="clients">Refers to the seated clients on this table</param>
       public void AddClients(List<GameObject> clients)
       {
           // Only the view IDs are sent, because components cannot be serialized; each client
           // looks them up again.
           if (_isOnServer)
           {
               // Every client must have a PhotonView, or this throws.
               int[] clientIds = clients.Select(client => client.GetComponent<PhotonView>().ViewID).ToArray();
               
               // AllViaServer runs the setup on the sender too.
               GetComponent<PhotonView>().RPC("RPC_AddClientsOnServer", RpcTarget.AllViaServer, clientIds);
               // The online path does not run the offline setup below.
               return;
           }

           // Replaced, not added to, so earlier guests are dropped.
           _clientsSeated = new List<ClientScript>();
           
           // add the clients to the list (for singleplayer)
           foreach (var client in clients)
           {
               // An empty list makes index 0 below throw; at most two guests are handled.
               _clientsSeated.Add(client.GetComponent<ClientScript>());
           }

           // give the clients their relatives and move them towards the order spot.
           ClientScript mainClient = _clientsSeated[0];
           // The first guest is its own first relative.
           var mainClientRelatives = new List<ClientScript> {_clientsSeated[0]};
           
           // One list object holds the relatives of both guests.
           mainClient.relatives = mainClientRelatives;
           // Moves the first guest to the next state.
           _clientsSeated[0].currentState++;
            
           // if there are two clients
           if (_clientsSeated.Count > 1)
           {
               // The second guest shares the same list object, so both see the same relatives.
               _clientsSeated[0].relatives.Add(_clientsSeated[1]);
               // Points at the same list rather than a copy.
               _clientsSeated[1].relatives = _clientsSeated[0].relatives;
               // Moves the second guest to the next state.
               _clientsSeated[1].currentState++;
           }

           // change the state of the first client spot over the network/move towards order spot (in singleplayer)
           _clientsSeated[0].ChangeState(null, this);
       }
        
        /// <summary>
        /// Adds the relative clients to the table
        /// </summary>
        /// <param name="clientsId">Refers to the clientIds of the seated clients at this table</param>
        [PunRPC]
        private void RPC_AddClientsOnServer(int[] clientsId)
        {
            // Duplicate IDs are skipped, so the same guest cannot be counted twice.
            _clientsSeated = new List<ClientScript>();
           
            // add the clients to the list
            foreach (var id in clientsId)
            {
                // Each ID must resolve on this client, or this throws.
                var client = PhotonNetwork.GetPhotonView(id).GetComponent<ClientScript>();
                if (!_clientsSeated.Contains(client))
                {
                    // Added in the order the IDs arrive.
                    _clientsSeated.Add(client);
                }
            }

            // return if this isn't the masterclient
            if (!PhotonNetwork.IsMasterClient)return;
            
            // give the clients their relatives
            var relativeClient1 = _clientsSeated[0].GetComponent<PhotonView>();
            // The first guest is sent as its own only relative to begin with.
            var firstClientOnly = new []
            {
                _clientsSeated[0].GetComponent<PhotonView>().ViewID
            };
            // State number 1 is sent together with the relative list.
            relativeClient1.RPC("RPC_UpdateRelative", RpcTarget.AllViaServer, firstClientOnly);
            // Only the master sends these; every client then receives them.
            relativeClient1.RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
            
            // if there are two clients
            if (_clientsSeated.Count > 1)
            {
                // With two guests, both get the combined list, replacing the single entry sent
                // earlier.
                var relativeClient2 = _clientsSeated[1].GetComponent<PhotonView>();
                // The combined relative list holds both guests.
                var relatives = new []
                {
                    _clientsSeated[0].GetComponent<PhotonView>().ViewID,
                    _clientsSeated[1].GetComponent<PhotonView>().ViewID
                };
               
                // Sent to both guests so they share the same relatives.
                relativeClient1.RPC("RPC_UpdateRelative", RpcTarget.AllViaServer, relatives);
                // Each guest receives the same relative list.
                relativeClient2.RPC("RPC_UpdateRelative", RpcTarget.AllViaServer, relatives);
                
                // Moves the second guest to state 1 as well.
                relativeClient2.RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
            }

            // change the state of the first client over the network
            _clientsSeated[0].GetComponent<PhotonView>().RPC("RPC_ChangeState", RpcTarget.AllViaServer, -1, _photonView.ViewID);
        }
        
        /// <summary>
        /// Generates a new order for either the normal level/tutorial
        /// </summary>
        public void GenerateOrder()
        {
            // return if theres still an order on the client
            if (tableOrder) return;
            
            // make a random number and use this number to select an order in the list
            int orderNumber = _rnd.Next(OrderManager.Instance.possibleOrders.Count);
            
            // Online only the index is sent, so every client builds the same order from its own
            // list.
            if (_isOnServer)
            {
                // Every client must have the same possibleOrders list in the same order.
                _photonView.RPC("RPC_UpdateTableOrder", RpcTarget.AllViaServer, orderNumber);
                // The online path does not build the order locally here.
                return;
            }
            
            // setup the order
            Order chosenOrder = OrderManager.Instance.possibleOrders[orderNumber];
            // A copy is made so the timer and id can change without touching the template.
            Order newOrder = Instantiate(chosenOrder.gameObject).GetComponent<Order>();
            // The timer starts at the full time of the template.
            newOrder.currentTimer = chosenOrder.timer;
            // The id matches this table, which is what PassFood uses to find the display.
            newOrder.id = tableId;
            
            // assign the order to the client
            tableOrder = newOrder;

            // assign the order to the order list (for the ordermanager)
            gameManager.CreateNewOrder(newOrder); // assign the order to the list of current orders
        }
        
        /// <summary>
        /// Updates the order of the table over the network
        /// </summary>
        /// <param name="orderIndex">The index of the chosen order in the list of possibleOrders</param>
        [PunRPC]
        private void RPC_UpdateTableOrder(int orderIndex)
        {
            // setup the order
            var chosenOrder = OrderManager.Instance.possibleOrders[orderIndex];
            // Every client builds its own copy from the shared index.
            var newOrder = Instantiate(chosenOrder.gameObject).GetComponent<Order>();
            // The timer starts at the full time of the template.
            newOrder.currentTimer = chosenOrder.timer;
            // The id matches this table.
            newOrder.id = tableId;
            // Every client gets the order, but only the master registers it below.
            tableOrder = newOrder; // assign the order to the client

            // return if this isn't the masterclient
            if (!PhotonNetwork.IsMasterClient) return;
            
            // Registering only on the master keeps the display list to one entry per order.
            gameManager.CreateNewOrder(newOrder); // assign the order to the order list (for the ordermanager)
        }
        
        /// <summary>
        /// Generate a order for the tutorial level
        /// </summary>
        /// <param name="isMrInsatiable">used for overloading the method</param>
        public void GenerateOrder(MrInsatiable isMrInsatiable)
        {
            // return if theres still an order on the client
            if (tableOrder) return;
            
            // make a random number and use this number to select an order in the list
            var orderNumber = _rnd.Next(insatiable.possibleOrders.Count);
            // Tutorial orders always run locally; there is no online path here.
            var chosenOrder = insatiable.possibleOrders[orderNumber];
            
            // setup the order
            var newOrder = Instantiate(chosenOrder.gameObject).GetComponent<Order>();
            // The timer starts at the full time of the template.
            newOrder.currentTimer = chosenOrder.timer;
            // The tutorial has one table, so its id is fixed at 0.
            newOrder.id = 0;
            
            // assign the order to the client
            tableOrder = newOrder;

            
            // The new order is registered with the game manager.
            gameManager.CreateNewOrder(newOrder); // assign the order to the list of current orders
        }

        /// <summary>
        /// Generate a order for the classroom level
        /// </summary>
        /// <param name="isClassroom">used for overloading the method</param>
        public void GenerateOrder(ClassroomOrderDelegate isClassroom)
        {
            // return if theres still an order on the client
            if (tableOrder) return;
            
            // make a random number and use this number to select an order in the list
            int orderNumber = _rnd.Next(classroom.possibleOrders.Count);

            // The classroom works like the normal level, but with its own order list.
            if (_isOnServer)
            {
                // The index must point at the same entry in the classroom list on every client.
                _photonView.RPC("RPC_UpdateTableOrderClassroom", RpcTarget.AllViaServer, orderNumber);
                // The online path does not build the order locally here.
                return;
            }
            
            // setup the order
            var chosenOrder = classroom.possibleOrders[orderNumber];
            // A copy is made so the timer and id can change without touching the template.
            var newOrder = Instantiate(chosenOrder.gameObject).GetComponent<Order>();
            // The timer starts at the full time of the template.
            newOrder.currentTimer = chosenOrder.timer;
            // The id matches this table.
            newOrder.id = tableId;
            
            // assign the order to the client
            tableOrder = newOrder;

            gameManager.CreateNewOrder(newOrder); // assign the order to the list of current orders
        }
        
        /// <summary>
        /// Updates the order of the table over the network
        /// </summary>
        /// <param name="orderIndex">The index of the chosen order in the list of possibleOrders</param>
        [PunRPC]
        private void RPC_UpdateTableOrderClassroom(int orderIndex)
        {
            // setup the order
            var chosenOrder = classroom.possibleOrders[orderIndex];
            // Every client builds its own copy from the shared index.
            var newOrder = Instantiate(chosenOrder.gameObject).GetComponent<Order>();
            // The timer starts at the full time of the template.
            newOrder.currentTimer = chosenOrder.timer;
            // The id matches this table.
            newOrder.id = tableId;
            // Every client gets the order, but only the master registers it below.
            tableOrder = newOrder; // assign the order to the client

            // return if this isn't the masterclient
            if (!PhotonNetwork.IsMasterClient) return;
            
            // Registering only on the master keeps the display list to one entry per order.
            gameManager.CreateNewOrder(newOrder); // assign the order to the order list (for the ordermanager)
        }
        
        /// <summary>
        /// Checks if the returned foodObject is the correct one
        /// </summary>
        /// <param name="foodObject">The full/empty bottle</param>
        public bool PassFood(GameObject foodObject)
        {
            // return if theres no order
            if (!tableOrder) return false;
           
            // The item passed is a wrapper, and the food is its first child.
            if (foodObject.transform.childCount > 0 && foodObject.transform.GetChild(0).TryGetComponent(out FoodObject childFoodObject))
            {
                // Compared by reference: it must be the same foodProperties asset.
                if (childFoodObject.foodProperties == tableOrder.food)
                {
                    // complete order
                    if (_isOnServer)
                    {
                        // Sent only to the master, which owns the order list.
                        _photonView.RPC("RPC_CompleteOrder", RpcTarget.MasterClient);
                    }
                    else
                    {
                        // Every display with this table id is completed, not only the first one.
                        for(int i = 0; i < gameManager.GameObjectOrderList.Count; i++)
                        {
                            // The display is found through the order's id.
                            if (gameManager.GameObjectOrderList[i].GetComponent<OrderDisplay>().order.id == tableId)
                            {
                                // The display at this index is completed.
                                gameManager.CompleteOrder(i);
                            }
                        }
                    }

                    // The tutorial branch returns early, so the guest-state handling below is
                    // skipped.
                    if (insatiable)
                    {
                        // Give the player more time
                        gameManager.AddSeconds(45);
                    
                        // give dirty order back to pool
                        insatiable.isEating = true;
                        // Cleared before generating, because GenerateOrder returns while an order
                        // is still set.
                        tableOrder = null;
                        // The tutorial asks for its next order straight away.
                        insatiable.GenerateOrder();

                        // The tutorial pass counts as accepted.
                        return true;
                    }

                    // The classroom branch removes what holds the food and resets the table.
                    if (classroom)
                    {
                        if (_isOnServer)
                        {
                            // holder.transform.parent is what gets removed, not the food itself.
                            MasterManager.NetworkDestroy(childFoodObject.holder.transform.parent.gameObject);
                        }
                        else
                        {
                            // Offline the same object is destroyed locally.
                            Destroy(childFoodObject.holder.transform.parent.gameObject);
                        }

                        // Resets the table and spawns a dirty plate.
                        LeaveTable();

                        // Returns false even though the food matched.
                        return false;
                    }
                    
                    // update the last player
                    if (_isOnServer)
                    {
                        // Both guests move to the next state, then the first guest starts the
                        // change.
                        _clientsSeated[0].GetComponent<PhotonView>().RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
                        
                        // Only runs with a second guest.
                        if (_clientsSeated.Count > 1)
                        {
                            // The second guest moves to the next state too.
                            _clientsSeated[1].GetComponent<PhotonView>().RPC("RPC_UpdateState", RpcTarget.AllViaServer, 1);
                        }
                        
                        // -1 as the table ID means no table is sent with the change.
                        _clientsSeated[0].GetComponent<PhotonView>().RPC("RPC_ChangeState", RpcTarget.AllViaServer, -1, -1);
                    }
                    else
                    {
                        // Offline the guests' states are moved on directly.
                        _clientsSeated[0].currentState++;
                        // Only runs with a second guest.
                        if (_clientsSeated.Count > 1)
                        {
                            // The second guest moves to the next state too.
                            _clientsSeated[1].currentState++;
                        }

                        // No table is passed with this change.
                        _clientsSeated[0].ChangeState(null, null);
                    }
                    
                    // A correct pass is accepted.
                    return true;
                }
            }
            
            // if the pass isn't right. Complete this order. Destroy the food item.
            gameManager.CompleteOrder(-1);
            
            // A wrong or empty item is removed as well as failing the order.
            if (_isOnServer)
            {
                // Online the item is removed through MasterManager.
                MasterManager.NetworkDestroy(foodObject);
            }
            else
            {
                // Offline the item is destroyed locally.
                Destroy(foodObject);
            }

            // A wrong pass returns false.
            return false;
        }
        
        /// <summary>
        /// Makes the surface/ordertable ready to be reused
        /// </summary>
        public void LeaveTable()
        {
            // The tutorial places its own dirty plate; the order and table flags stay untouched.
            if (insatiable)
            {
                // Whatever the surface holds is destroyed first.
                Destroy(surfaceScript.objHeld);

                // The tutorial has its own dirty plate type.
                var dirtyPlateProperty = insatiable.dirtyPlateProperty;

                // The plate is created at this table's position.
                var newObject = Instantiate(insatiable.foodObjectPrefab, transform.position, Quaternion.identity);
                // The plate's food component is set up before Initialize.
                FoodObject newFoodObject = newObject.GetComponent<FoodObject>();
                // The plate is given the tutorial's dirty plate type.
                newFoodObject.foodProperties = dirtyPlateProperty;
                // The plate's holder is this serving surface.
                newFoodObject.holder = surfaceScript.gameObject;
            
                // Parented before Initialize runs.
                newObject.transform.SetParent(transform);
            
                // Initialize runs last, after type, holder and parent are set.
                newFoodObject.Initialize();
                
                // The tutorial path ends here.
                return;
            }
            
            // Classroom tables keep their seated guests and held item.
            if (!classroom)
            {
                // Online the held item is removed through MasterManager.
                if (_isOnServer)
                {
                    // The held item is removed from every client.
                    MasterManager.NetworkDestroy(surfaceScript.objHeld);
                }
                else
                {
                    // Offline the held item is destroyed locally.
                    Destroy(surfaceScript.objHeld);
                }

                // Every seated guest is removed.
                foreach (var client in _clientsSeated)
                {
                    // Online each guest is removed through MasterManager.
                    if (_isOnServer)
                    {
                        // The guest is removed from every client.
                        MasterManager.NetworkDestroy(client.gameObject);
                    }
                    else
                    {
                        // Offline each guest is destroyed locally.
                        Destroy(client.gameObject);
                    }
                }
            }

            // The plate is spawned before the table flags are reset, so tableOrder is still set
            // when the dirty plate type is read.
            if (_isOnServer)
            {
                // Only the master spawns the networked plate.
                _photonView.RPC("RPC_SpawnPlate", RpcTarget.MasterClient);                
            }
            else
            {
                // generate a new plate on the table
                var newObject = Instantiate(_mainTable.foodObjectPrefab, transform.position, Quaternion.identity);
                    
                // The plate's food component is set up before Initialize.
                FoodObject newFoodObject = newObject.GetComponent<FoodObject>();
                // The dirty plate type comes from the dish just served.
                newFoodObject.foodProperties = tableOrder.food.spawnDirtyObject;
                // The plate's holder is this serving surface.
                newFoodObject.holder = surfaceScript.gameObject;
                
                // Parented before Initialize runs.
                newObject.transform.SetParent(transform);
            
                // Initialize runs last, after type, holder and parent are set.
                newFoodObject.Initialize();
            }

            // Online the table flags are reset on every client.
            if (_isOnServer)
            {
                // AllViaServer runs the reset on every client.
                _photonView.RPC("RPC_LeaveTableUpdateValues", RpcTarget.AllViaServer);
            }
            else
            {
                // The table is marked empty and in need of cleaning.
                _mainTable.empty = true;
                // Cleaning is needed before the table is used again.
                _mainTable.cleaned = false;
                // Cleared last, after the plate type was read from it.
                tableOrder = null;
            }
            
        }
        
        /// <summary>
        /// Master only; the plate is created with this table's view as its parent through
        /// instantiation data.
        /// </summary>
        [PunRPC]
        private void RPC_SpawnPlate()
        {
            // generate a new plate on the table
            GameObject platePrefab = _mainTable.foodObjectPrefab;
                    
            // The type is set afterwards over the network, because the plate is spawned without
            // one.
            MasterManager.NetworkInstantiateSceneObjects(GetComponent<PhotonView>().ViewID, platePrefab, transform.position, Quaternion.identity);

            // The dirty type is sent as an index into inGameFoodProperties, which every client
            // must hold in the same order.
            for (var i = 0; i < GameManager.Instance.inGameFoodProperties.Count; i++)
            {
                // Compared by reference against the dirty type of the dish.
                if (GameManager.Instance.inGameFoodProperties[i] != tableOrder.food.spawnDirtyObject) continue;
                
                // If no entry matches, the plate is never initialized.
                _photonView.RPC("RPC_InitializeObject", RpcTarget.AllViaServer, i);
                // Stops at the first match.
                break;
            }
        }

        /// <summary>
        /// Network version of the offline reset in LeaveTable.
        /// </summary>
        [PunRPC]
        private void RPC_LeaveTableUpdateValues()
        {
            // The table is marked empty.
            _mainTable.empty = true;
            // Cleaning is needed before the table is used again.
            _mainTable.cleaned = false;
            // Clearing the order lets GenerateOrder give the table a new one.
            tableOrder = null;
        }

        /// <summary>
        /// Clears the order without completing it.
        /// </summary>
        [PunRPC]
        private void RPC_ResetOrder()
        {
            // The order is dropped without updating the display.
            tableOrder = null;
        }
        
        /// <summary>
        /// Master copy of the offline completion loop in PassFood.
        /// </summary>
        [PunRPC]
        private void RPC_CompleteOrder()
        {
            // Every display with this table id is completed.
            for (var i = 0; i < gameManager.GameObjectOrderList.Count; i++)
            {
                // The display is found through the order's id.
                if (gameManager.GameObjectOrderList[i].GetComponent<OrderDisplay>().order.id == tableId)
                {
                    // The display at this index is completed.
                    gameManager.CompleteOrder(i);
                }
            }
        }

        /// <summary>
        /// Finds the first FoodObject below this table, which is assumed to be the freshly spawned
        /// plate.
        /// </summary>
        [PunRPC]
        private void RPC_InitializeObject(int index)
        {
            // The index must match the same list on the sender.
            var newFoodProperty = GameManager.Instance.inGameFoodProperties[index];
            // Takes the first FoodObject found below this table.
            FoodObject foodObject = GetComponentInChildren<FoodObject>();
            // The plate is given its dirty type.
            foodObject.foodProperties = newFoodProperty;
            // The plate's holder is this serving surface.
            foodObject.holder = surfaceScript.gameObject;
            // Marks the plate as a networked object.
            foodObject.isInServer = true;
            
            // Initialize runs after type, holder and the network flag are set.
            foodObject.Initialize();
        }
    }
}
