/*
 * Keeps food on its surface: whenever the surface holds nothing, it spawns a food prefab and gives
 * it foodToDispense, either locally or, when a PhotonView is present, through a master-client
 * network spawn plus an RPC that sets up the copy on the other clients. It also turns a display
 * toward the main camera.
 */
using Photon.Pun;
using Server;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Objects {
    public class FoodDispenser : MonoBehaviour
    {
        private bool _isInServer;
        private SnapToSurface _surface;
        private PhotonView _photonView;
        
        [Header("FoodDispenser Attributes")] 
        public FoodProperties foodToDispense;
        [SerializeField] private GameObject foodPrefab;
        
        private void Start()
        {
            _surface = GetComponent<SnapToSurface>();
            // A PhotonView on the same object is what marks the dispenser as networked.
            if (TryGetComponent(out _photonView))
                _isInServer = true;
        }

        private void Update()
        {
            if (transform.parent.childCount > 1)
            {
                Transform cameraTransform = GameObject.FindWithTag("MainCamera").transform;
                if (!cameraTransform) return;
                
                // Make the display point towards the camera
                transform.parent.GetChild(1).GetChild(0).LookAt(cameraTransform);
            }
            
            // In a networked game only the master client spawns food; other clients only turn the
            // display.
            if (_isInServer && !PhotonNetwork.IsMasterClient) return;
            
            // If an object is held, there is nothing to dispense
            if (_surface.objHeld) return;

            if (_isInServer)
            {
                MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, foodPrefab, transform.position, Quaternion.identity);
                // The master sets up its own copy here, which is why the RPC handler skips the
                // master and only the other clients run InitializeObject.
                InitializeObject();
                GetComponent<PhotonView>().RPC(nameof(RPC_InitializeObject), RpcTarget.AllViaServer);
            }
            else
            {
                GameObject food = Instantiate(foodPrefab, transform.position, Quaternion.identity);
                FoodObject foodObject = food.GetComponent<FoodObject>();
                
                foodObject.foodProperties = foodToDispense;
                // The holder is the surface, so FoodObject.Initialize stores the food as that
                // surface's objHeld, which stops the next frame from spawning again.
                foodObject.holder = _surface.gameObject;
                
                food.transform.SetParent(transform);
                foodObject.Initialize();
            }
        }
        
        [PunRPC]
        private void RPC_InitializeObject()
        {
            if (!PhotonNetwork.IsMasterClient) InitializeObject();
        }

        /// <summary>
        /// The food is found with GetComponentInChildren, so this depends on the spawned food
        /// already being a child of this dispenser.
        /// </summary>
        private void InitializeObject()
        {
            FoodObject foodObject = GetComponentInChildren<FoodObject>();
            foodObject.foodProperties = foodToDispense;
            foodObject.holder = _surface.gameObject;
            foodObject.isInServer = true;
            foodObject.Initialize();
        }
    }
}
