/*
 * Seats a group at a table and splits its members between two pass surfaces by side of the table.
 * SeatClients puts the first client in a random free seat, puts the second on the same side, and
 * scatters the rest over the remaining seats. It then marks the table occupied, over the network
 * through RPC_Empty when networked. Update watches the pass surfaces and refills the free seats
 * once they hold nothing. ClientScript picks a table by checking empty, cleaned and capacity.
 */
using System;
using System.Collections.Generic;
using Objects;
using Photon.Pun;
using UnityEngine;
using Random = System.Random;

namespace RoomManagement
{
    public class TableScript : MonoBehaviour
    {
        private bool _isOnServer;
        
        [Header("Table Properties")]
        public int capacity;
        [SerializeField] private Transform[] seats;
        [SerializeField] private List<PassSurfaceScript> passSurfaces = new List<PassSurfaceScript>();
        public GameObject foodObjectPrefab;
        /// <summary>
        /// Seats still free for the current group. Indices refer to this list, which shrinks as
        /// clients are placed.
        /// </summary>
        private readonly List<Transform> _availableSeats = new List<Transform>();
        private Random rnd = new Random();
        
        
        public bool empty = true;
        public bool cleaned = true;

        private void Start()
        {
            _isOnServer = TryGetComponent(out PhotonView _);
            
            foreach (var seat in seats)
                _availableSeats.Add(seat); 
        }

        private void Update()
        {
            // Once no pass surface holds an object, the table counts as cleaned and all its seats
            // are offered again, in their first order.
            if (cleaned) return;
            var allSurfacesEmpty = true;
            // One surface still holding an object keeps the result false.
            foreach (var passSurface in passSurfaces)
                allSurfacesEmpty &= !passSurface.surfaceScript.objHeld;
            cleaned = allSurfacesEmpty;

            if (!cleaned) return;
            _availableSeats.Clear();
            foreach (var seat in seats)
                _availableSeats.Add(seat);
        }

        /// <summary>
        /// The passed list is consumed, since each seated client is removed from it.
        /// </summary>
        public void SeatClients(List<GameObject> clients)
        {
            if (!empty || !cleaned || clients.Count > capacity) return;
            if (clients.Count <= 0) return;
            var clientsLeftSide = new List<GameObject>();
            var clientsRightSide = new List<GameObject>();
            
            if (clients.Count > 0)
            {
                var index = rnd.Next(_availableSeats.Count);
                SetClientPosition(clients[0].transform, index);
                clientsLeftSide.Add(clients[0]);
                clients.RemoveAt(0);

                // Example with four seats A, B, C, D: a first pick of 1 takes B and leaves A, C,
                // D; the second client takes index 0, which is A; the rest go to random seats
                // among C and D. A and B then go to passSurfaces[0], and the rest to
                // passSurfaces[1].
                if (index < 2) //En x < 2 son los asientos que estan del lado izquierdo de la mesa
                {
                    if (clients.Count > 0)
                    {
                        SetClientPosition(clients[0].transform, 0);
                        clientsLeftSide.Add(clients[0]);
                        clients.RemoveAt(0);

                        if (clients.Count > 0)
                        {
                            while (clients.Count > 0)
                            {
                                var secondRandom = rnd.Next(_availableSeats.Count);
                                SetClientPosition(clients[0].transform, secondRandom);
                                clientsRightSide.Add(clients[0]);
                                clients.RemoveAt(0);
                            }

                            passSurfaces[1].AddClients(clientsRightSide);
                        }
                    }

                    passSurfaces[0].AddClients(clientsLeftSide);
                }
                else
                {
                    // Example with four seats: a first pick of 3 takes D and leaves A, B, C; the
                    // second client takes index 2, which is C; the rest go among A and B. C and D
                    // then go to passSurfaces[1], and the rest to passSurfaces[0].
                    if (clients.Count > 0)
                    {
                        SetClientPosition(clients[0].transform, 2);
                        clientsLeftSide.Add(clients[0]);

                        clients.RemoveAt(0);

                        if (clients.Count > 0)
                        {
                            while (clients.Count > 0)
                            {
                                var secondRandom = rnd.Next(_availableSeats.Count);
                                SetClientPosition(clients[0].transform, secondRandom);
                                clientsRightSide.Add(clients[0]);
                                clients.RemoveAt(0);
                            }
                            
                            passSurfaces[0].AddClients(clientsRightSide);
                        }
                    }

                    passSurfaces[1].AddClients(clientsLeftSide);
                }
                
                if (_isOnServer)
                    GetComponent<PhotonView>().RPC("RPC_Empty", RpcTarget.AllViaServer, 0); // false
                else
                    empty = false;
           
            }
        }

        private void SetClientPosition(Transform client, int index)
        {
            var seatPosition = _availableSeats[index].transform.position;
            var seatRotation = _availableSeats[index].transform.rotation;
            // Networked, the pose is sent as float arrays in the order
            // ClientScript.RPC_ChangePosition reads it: position x, y, z, then rotation x, y, z,
            // w.
            if (_isOnServer)
                client.GetComponent<PhotonView>().RPC("RPC_ChangePosition", RpcTarget.AllViaServer, new[] {seatPosition.x, seatPosition.y, seatPosition.z}, new[] {seatRotation.x, seatRotation.y, seatRotation.z, seatRotation.w} );
            else
            {
                client.position = seatPosition;
                client.rotation = seatRotation;
            }
            
            // Removing the seat shifts later indices, so the next pick draws only from seats still
            // free.
            _availableSeats.RemoveAt(index);
        }

        #region PUN RPC

        [PunRPC]
        private void RPC_Empty(int boolean)
        {
            empty = boolean == 1;
        }
        
        #endregion
    }
}
