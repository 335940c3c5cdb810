using System.Linq;
using Photon.Pun;
using PlayerManagement;
using Server;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Objects
{
    /// <summary>
    /// This script should be in charge to appairing plates as soon as one is taken
    /// </summary>
    public class SinkScript : MonoBehaviour
    {
        /*
         * Variables 
         */
        #region Variables
        // Internal
        private SnapToSurface _surface;
        /// <summary>
        /// Cached in Start, but the network branch of SpawnObject looks the PhotonView up again
        /// instead of using this field.
        /// </summary>
        private PhotonView   _photonView;

        // SinkScript Attributes
        [Header("SinkScript Attributes")]
        [SerializeField] private GameObject cleanPlatePrefab;
        [SerializeField] private GameObject foodObjectPrefab;
        [SerializeField] private GameObject plateSurface;
        [SerializeField] private FoodProperties dirtyPlateProperty;
        
        [SerializeField] private GameObject foamParticules;
        [SerializeField] private Transform  foamSpawnPoint;

        /// <summary>
        /// Tracks whether foam is showing on this sink. SpawnObject reads it to decide whether to
        /// start or stop the foam.
        /// </summary>
        [SerializeField] public bool onFoam;
        
        /// <summary>
        /// Number of dirty plates waiting in the sink. DropOnSurface raises it each time a dirty
        /// plate goes in.
        /// </summary>
        public int amountOfPlates;
        
        #endregion
        
        
        /*
         * Functions 
         */
        #region Functions
        // Start is called before the first frame update
        private void Start()
        {
            _surface   = GetComponent<SnapToSurface>();
            _photonView = GetComponent<PhotonView>();
        }

        /// <summary>
        /// Spawns a clean plate object that can be in Network
        /// </summary>
        public void SpawnObject()
        {
            // Stops foam if no more plate and plate was taken
            if (onFoam && amountOfPlates == 0)
            {
                // The foam is removed once the sink is foaming and no dirty plates remain.
                StopFoam();
            }

            // Check for network interactions
            if (_surface.isInServer)
            {
                // Only the master client instantiates, so each take spawns one plate for the room
                // rather than one per client.
                if (!PhotonNetwork.IsMasterClient) return;
                
                // Instantiating Plate over network from surface index & prefab
                MasterManager.NetworkInstantiateSceneObjects(
                    plateSurface.GetComponent<PhotonView>().ViewID,
                    cleanPlatePrefab, plateSurface.transform.position, Quaternion.identity);
                
                // Assigning the holder variable to the SnapToSurface component 
                GetComponent<PhotonView>().RPC("RPC_InitPlate", RpcTarget.AllViaServer);
            }

            else
            {
                // Instantiating the clean plate and assigning it to the correct placeholder
                var cleanPlate = Instantiate(cleanPlatePrefab, plateSurface.transform.position, Quaternion.identity);
                    // The plate must sit under plateSurface and name it as holder so that later
                    // picks and drops find it there.
                    cleanPlate.transform.SetParent(plateSurface.transform);
                    cleanPlate.GetComponentInChildren<SnapToSurface>().holder = plateSurface;
            }
            
            // Checks if the Foam needs to start again
            if (amountOfPlates == 1 && onFoam == false)
            {
                // Foam starts again only when exactly one plate is counted and no foam is showing.
                // With 2 or more plates it is assumed to be showing already.
                MakeFoam();
            }
        }

        /// <summary>
        /// RPC to initiate the network functions during the spawn process
        /// </summary>
        [PunRPC]
        private void RPC_InitPlate()
        {
            // The new plate is the last child of plateSurface; the sink's own surface is not it.
            var newPlate = plateSurface.transform.GetChild(plateSurface.transform.childCount - 1).GetComponentInChildren<SnapToSurface>();
                newPlate.holder     = plateSurface;
                newPlate.isInServer = true;
        }

        /// <summary>
        /// Function to make the foam above the surface
        /// </summary>
        public void MakeFoam()
        {
            // The flag is set before the RPC goes out, so the local state changes at once even
            // though the particles appear later on every client.
            onFoam = true;
            
            
            if (TryGetComponent(out PhotonView connection))
            {
               connection.RPC("RPC_InitFoam", RpcTarget.AllViaServer);
            }
            else
            {
                // The scale is uniform, at 0.3 times the surface's x scale. A surface with x = 2
                // gives 0.6 on every axis.
                var instance = Instantiate(foamParticules, _surface.transform.position, Quaternion.identity);
                    instance.transform.SetParent(_surface.transform);
                    instance.transform.localScale = new Vector3(
                        0.3f * _surface.transform.localScale.x, 
                        0.3f * _surface.transform.localScale.x, 
                        0.3f * _surface.transform.localScale.x);
            }
        }
        
        /// <summary>
        /// Function to destroy the foam above the surface
        /// </summary>
        public void StopFoam()
        {
            onFoam = false;
            
            if (TryGetComponent(out PhotonView connection))
            {
                connection.RPC("RPC_UndoFoam", RpcTarget.AllViaServer);
            }
            else
            {
                // The foam is the last child of this transform: MakeFoam adds it after the dirty
                // plate that sits in the sink.
                Destroy(transform.GetChild(transform.childCount - 1).gameObject);
            }
        }

        [PunRPC]
        private void RPC_UndoFoam()
        {
            Destroy(transform.GetChild(transform.childCount - 1).gameObject);
        }

        [PunRPC]
        private void RPC_InitFoam()
        {
            // Every client runs this, so each one builds its own foam with the same 0.3 scale rule
            // as the offline branch.
            var  instance = Instantiate(foamParticules, _surface.transform.position, Quaternion.identity);
                 instance.transform.SetParent(_surface.transform);
                 instance.transform.localScale = new Vector3(
                    0.3f * _surface.transform.localScale.x, 
                    0.3f * _surface.transform.localScale.x, 
                    0.3f * _surface.transform.localScale.x);   
        }
        #endregion
    }
}
