using System;
using GameManagement;
using Photon.Pun;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Objects {
    // Script handling food
    // This script is used to keep track of what the food is and how fresh it is.
    // One script power all food, no need to make new variations / prefabs
    // This is a combination of states handled by scriptable objects (FoodProperties and FoodRecipe)
    public class FoodObject : MonoBehaviourPunCallbacks, IPunInstantiateMagicCallback {
        /// <summary>
        /// Component shared by all food: its type comes from FoodProperties and its freshness from
        /// _objectHealth.
        /// </summary>
        public bool isInServer;
        
        [Header("FoodObject Attributes")]
        public GameObject displayedObject;
        public FoodProperties foodProperties;

        [Header("Display Attribute")]
        [SerializeField] private Image healthBar;
        [SerializeField] private Transform ingredientsDisplay;
        [SerializeField] private GameObject ingredientsPrefab;
        private GameObject _mainCamera;
        private GameObject _healthBarObj;
        public float _objectHealth;
        
        [Header("Object Attributes")]
        public GameObject holder;
        public bool inMovableObject;
        
        #region Start / Update

        private void Start()
        {
            // Once placed by server, apply instantiated settings
            if (TryGetComponent(out PhotonView _)) 
                isInServer = true;

            // Anything without a displayed model yet builds itself; dispensers set it up before
            // this runs.
            if (!displayedObject) Initialize();
        }
        
        private void Update()
        {
            // If Ingredient display is set to display food items, make sure ingredients always point towards the player.
            if (ingredientsDisplay) ingredientsDisplay.parent.transform.LookAt(_mainCamera.transform);
        }
        
        #endregion
        
        #region Callbacks
        
        public void OnPhotonInstantiate(PhotonMessageInfo info) {
            // Takes parentID as data so it is known if the object is inside a surface or has a parent
            object[] instanceData = photonView.InstantiationData;
            // A single ViewID in the instantiation data names the object to parent to; that view
            // must exist here.
            if (instanceData != null && instanceData.Length == 1) 
                transform.SetParent(PhotonView.Find((int)instanceData[0]).transform);
            
            _healthBarObj = healthBar.gameObject;
            _mainCamera = GameObject.FindWithTag("MainCamera");
        }
        #endregion

        #region Game Logic
        public void Initialize()
        {
            // If components are not initialized, stop the code
            if (!foodProperties || !ingredientsDisplay) return;

            // Each Initialize restores full health from the current properties, so a swapped food
            // starts fresh.
            _objectHealth = foodProperties.health;
            
            if (!_mainCamera) _mainCamera = GameObject.FindWithTag("MainCamera");
        
            // If there is something in the ingredientsDisplay, delete the children
            if (ingredientsDisplay.childCount > 0) Transorms.DestroyChildren(ingredientsDisplay, false);
            
            // If it is not spawned by player, display ingredients
            if (holder.name != "ObjectSpawner") {
                foreach (var ingredient in foodProperties.ingredientsList) {
                    if (GameManager.Instance.ingredients.ContainsKey(ingredient)) {
                        Sprite ingredientImage = GameManager.Instance.ingredients[ingredient];
                        Instantiate(ingredientsPrefab, ingredientsDisplay).GetComponent<Image>().sprite = ingredientImage;
                    }
                }
            }

            // Online only the master spawns the model, once for all clients; offline the model is
            // made here and this object goes beneath it.
            if (isInServer)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    MasterManager.NetworkInstantiateSceneObjects(photonView.ViewID, foodProperties.objectToDisplay, transform.position, Quaternion.identity);
                }
            }
            else
            {
                // Initialize in singleplayer
                GameObject food = Instantiate(foodProperties.objectToDisplaySingleplayer, transform.position, Quaternion.identity);
                transform.SetParent(food.transform);
            }

            if (transform.parent)
                displayedObject = transform.parent.gameObject;
            
            // Requires displayedObject; if no parent was set and none came before, this throws.
            gameObject.layer = displayedObject.layer;
        
            // The the holder is not set there is no need to continue
            if (!holder) return;

            // If the block where it spawns on, is a surface set displayedObject as held object
            if (holder.TryGetComponent(out SnapToSurface surface))
            {
                surface.objHeld = displayedObject;
                
                // If the food health is -2, put the surface below on fire
                if ((int) _objectHealth == FoodProperties.Healths.Broken && holder.transform.parent.parent.TryGetComponent(out SnapToSurface parentHolder))
                {
                    // Offline always, online only on the master, so the fire starts once.
                    if ((isInServer && PhotonNetwork.IsMasterClient) || !isInServer)
                        parentHolder.PutOnFire();
                }
            }

            if (!isInServer)
                displayedObject.GetComponent<ObjectHandler>().ChangeParentOverNetwork(holder.gameObject, false);
        }
        
        // Reduces the amount of health (food freshness), so it can change if it reaches a certain threshold.
        public void ReduceHealth(float amount)
        {
            // If the food item has no health. Do not continue
            if (_objectHealth <= -1) return;
            
            // Check if the layer is the same as the holder
            if (foodProperties.requiredLayer != 0 && holder.layer != foodProperties.requiredLayer) return;

            if (isInServer)
            {
                // In this scenario we know the server is a multiplayer one, so we need to update using a RPC
                float newHealth = _objectHealth - amount;
                // Online the new value goes out by RPC, and every client, this one included,
                // applies it in RPC_SendCurrentHealth.
                photonView.RPC("RPC_SendCurrentHealth", RpcTarget.AllViaServer, newHealth);
            }
            else
            {
                _objectHealth -= amount;
        
                if (!healthBar.gameObject.activeSelf) healthBar.gameObject.SetActive(true);
                // Fill is a fraction of full health: 3 of 10 gives 0.3.
                healthBar.fillAmount = _objectHealth / foodProperties.health;
                
                UpdateHealth();
            }
        }

        // This method only occurs over the network when a food item is being burnt by a fire.
        [PunRPC]
        private void RPC_SendCurrentHealth(float currHealth)
        {
            _objectHealth = currHealth;
            
            if (!healthBar.gameObject.activeSelf) healthBar.gameObject.SetActive(true);
            healthBar.fillAmount = _objectHealth / foodProperties.health;
        
            UpdateHealth();
        }
        
        // If the food health reaches zero this script replaces the food item by its transformed object,
        // or, for a dirty plate in the sink, hands the plate back to the sink.
        private void UpdateHealth()
        {
            // Nothing happens until health reaches 0 or below.
            if (_objectHealth > 0) return;
            
            // This block of code handles the behaviour of objects being transformed or destroyed.
            if (foodProperties.transformedObject)
            {
                if (isInServer)
                {
                    if (PhotonNetwork.IsMasterClient) SwapWithObject(foodProperties.transformedObject);
                }
                else SwapWithObject(foodProperties.transformedObject);
            }
            else if (displayedObject.layer == 10)
            {
                SinkScript sink = holder.GetComponent<SinkScript>();
                sink.SpawnObject();

                SnapToSurface holderSurface = holder.GetComponent<SnapToSurface>();
                
                // With plates still waiting, this plate resets to full health for the next wash;
                // when none are left it is taken away.
                if (sink.amountOfPlates > 0)
                {
                    sink.amountOfPlates -= 1;
                    _objectHealth = foodProperties.health;
                    healthBar.gameObject.SetActive(false);
                }
                else 
                {
                    holderSurface.objHeld = null;
                    
                    if (isInServer) 
                        MasterManager.NetworkDestroy(displayedObject);
                    else Destroy(displayedObject);
                }
            }
        }

        // This method is used to swap the food items displayed model to the given food properties.
        public void SwapWithObject(FoodProperties property)
        {
            if (isInServer)
            {
                int foodPropertyIndex = -1;
                
                // Properties are sent by list index, which all clients must share; -1 means not
                // found and makes the swap do nothing.
                for (int i = 0; i < GameManager.Instance.inGameFoodProperties.Count; i++)
                    if (GameManager.Instance.inGameFoodProperties[i] == property) foodPropertyIndex = i;
                
                photonView.RPC("RPC_SwapObject", RpcTarget.AllViaServer, foodPropertyIndex);
            }
            else
            {
                // In this scenario we know the server is a singleplayer one, so we just swap the objects
                transform.parent = null;

                healthBar.gameObject.SetActive(false);
                
                Destroy(displayedObject);

                foodProperties = property;
                
                Initialize();
            }
        }

        [PunRPC]
        private void RPC_SwapObject(int index)
        {
            if (index == -1) return;
            
            transform.parent = null;
            healthBar.gameObject.SetActive(false);
            
            // Only the master destroys the networked model; every client then rebuilds.
            if (PhotonNetwork.IsMasterClient) MasterManager.NetworkDestroy(displayedObject);

            foodProperties = GameManager.Instance.inGameFoodProperties[index];
            
            Initialize();
        }
        #endregion
    }
}
