using System.Linq;
using Photon.Pun;
using PlayerManagement;
using Server;
using UnityEngine;

namespace Objects
{
    /// <summary>
    /// Script which equip an object with the rule to be able it to "Snap" into a surface
    /// </summary>
    public class SnapToSurface : GlobalSurfaceObject
    {
        // Variables
        #region Variables

        [Header("Server Properties")] 
        public PhotonView photonView;
        public bool       isInServer;
        
        [Header("SnapToSurface Attributes")]
        public bool isMoveableSurface;
        public bool isPlate, isGlass;
        public TrashScript     trashCan;
        public SinkScript      sink;
        public PassSurfaceScript passSurface;

        [Header("Object Attributes")] 
        [SerializeField] public GameObject objHeld;
        public GameObject holder;
        #endregion
        
        // Functions
        #region Functions

        public void Init()
        {
            // A surface counts as networked only when it carries a PhotonView. All later network
            // branches depend on this flag.
            if (TryGetComponent(out photonView))
            {
                isInServer = true;
            }

            // The name must match exactly, because a renamed instance is no longer treated as a
            // moveable surface.
            if (name == "MoveablePlaceHolder")
            {
                isMoveableSurface = true;
            }

            if (TryGetComponent(out TrashScript trashScript))
            {
                trashCan = trashScript;
            }

            if (TryGetComponent(out SinkScript sinkScript))
            {
                sink = sinkScript;
            }

            if (TryGetComponent(out PassSurfaceScript passSurfaceScript))
            {
                passSurface = passSurfaceScript;
            }
        }

        /*
         * Retrieves the object
         */
        public GameObject PickFromSurface()
        {
            // An empty surface returns null, and callers must handle that.
            if (!objHeld)
            {
                return null;
            }

            var pick = objHeld;
            
            if (isInServer)
            {
                // On the network, objHeld is not cleared here; the RPC clears it later on all
                // clients. The reference is captured beforehand so the caller still gets the
                // object.
                objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveOnNetwork", RpcTarget.AllViaServer, -1, photonView.ViewID);
            }
            else
            {
                objHeld = null;
            }

            return pick;
        }

        /// <summary>
        /// Returns the first recipe of the held food that lists the dropped food as an ingredient,
        /// together with that recipe's result.
        /// </summary>
        private (bool, FoodProperties result) CanCombine(GameObject obj)
        {
            if (!objHeld) 
            {
                return (false, null);
            }
           
            // A held moveable container never combines with anything dropped on it.
            if (objHeld.transform.childCount > 0 && objHeld.transform.GetChild(0).name == "MoveablePlaceHolder") return (false, null);

            var objectHeldProperties = objHeld.GetComponentInChildren<FoodObject>().foodProperties;
            if (obj.transform.childCount <= 0 || !obj.transform.GetChild(0).TryGetComponent(out FoodObject food))
            {
                return (false, null);
            }

            foreach (var recipe in objectHeldProperties.recipes)
            {
                // The ingredient must differ from the held food itself. For example, a held item
                // whose recipe lists [itself, X] combines only when X is dropped.
                if(!recipe.ingredientsList.Any(ingredient => ingredient != objectHeldProperties && ingredient == food.foodProperties)) continue;
                return (true, recipe.result);
            }

            return (false, null);
        }

        /// <summary>
        /// Method to see if we can drop the object on a surface
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Returns a bool to confirm the action of dropping the object</returns>
        public bool CanDropOnSurface(GameObject obj)
        {
            // Checks for coke
            if (passSurface && passSurface.askForCoke)
            {
                // Coke bonus path: a full glass is consumed and a bottle is handed back. The
                // method returns false so that no normal drop follows.
                if (obj.transform.childCount > 0)
                {
                    if (obj.transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
                    {
                        if (surface.objHeld && surface.objHeld.name == "CocaGlassFull")
                        {
                            // The player is expected to be two levels above the carried object in
                            // the hierarchy.
                            var player = obj.transform.parent.parent.GetComponent<PlayerController>();
                            
                            Debug.Log(player);
                
                            player.RemoveLinks();
                
                            if (isInServer)
                            {
                                MasterManager.NetworkDestroy(obj);
                            }
                            else
                            {
                                Destroy(obj);
                            }
                            
                            if (isInServer)
                            {
                                player.photonView.RPC("RPC_TrashGlass",RpcTarget.AllViaServer, 2, player.photonView.ViewID);
                            }
                            else
                            {
                                var hiddenPosition = new Vector3(0, -50, 0);
                                var cocaBottleInst = Instantiate(player.coca, hiddenPosition, Quaternion.identity);
                                    player.PickObject(cocaBottleInst);
                            }

                            passSurface.askForCoke = false;
                            GameManagement.GameManager.Instance.CompleteBonus();
                            return false;
                        }
                    }
                }
            }
            
            // if the surface is on fire or there is no object the action is stopped
            if (onFire || !obj) return false;
            
            // checks if the object to drop is already the held one
            if (objHeld && obj == objHeld) return false;
            
            // Stops the action if the object to drop is the player
            if (obj.layer == 9) return false;

            // if the surface is a glass surface (coke bottle)
            if (!isGlass && obj.layer == 13) return false;
            
            // if the surface is a glass surface (coke bottle)
            if (isGlass && obj.layer != 13) return false;
            
            // if the surface is in the bad layer (being the object to put layer)
            if (!isGlass && gameObject.layer != 0 && gameObject.layer != obj.layer) return false;
            
            // if holding a burned object and the trash can is set true
            if (obj.transform.childCount > 0 &&
                obj.transform.GetChild(0).TryGetComponent(out FoodObject food) && trashCan && 
                food.foodProperties.health == FoodProperties.Healths.Broken)
                return true;

            // A layer-10 object (a dirty plate) is always accepted on a sink, even when the sink
            // already holds something.
            if (obj.layer == 10 && TryGetComponent(out SinkScript sink))
            {
                return true;
            }
            
            // Passing Surface
            if (passSurface)
            {
                // If the customer cannot be satisfied stop the action
                if (!passSurface.tableOrder) return false;
                
                // The pass accepts a plate only while it is empty.
                if (objHeld) return false;

                if (obj.transform.childCount <= 0 || !obj.transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
                {
                    return false;
                }

                if (!surface.isPlate || !surface.objHeld) return false;
                var plate = surface.objHeld;

                if (plate.transform.childCount <= 0 || !plate.transform.GetChild(0).TryGetComponent(out FoodObject _))
                {
                    return false;
                }

                // This returns false even on success, because AssignObjHeld has already placed the
                // plate and DropOnSurface must not place it again; the player who carried it is
                // released here instead.
                if (passSurface.PassFood(plate))
                {
                    var player = obj.GetComponentInParent<PlayerController>();
                    AssignObjHeld(obj);
                    if (player) player.RemoveLinks();
                }
                return false;
            }

            if (TryGetComponent(out UseObject _))
            {
                // Surfaces that are used, such as boards and pans, refuse containers and moveable
                // holders.
                if (obj.name == "MoveablePlaceHolder" || 
                    obj.transform.childCount > 0 && obj.transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
                    return false;
            }
            
            
            // if the object to drop on is the MoveableSurface
            if (isMoveableSurface)
            {
                // if the object that we intend to put on the surface is for the sink
                if (obj.layer == 10) return false;
                
                // if the object that we intend to put on the surface in the kitchen stove
                if (obj.layer == 9) return false;

                // If the surface is already a MovingSurface
                if (obj.name == "MoveablePlaceHolder" || 
                    obj.transform.childCount > 0 && obj.transform.GetChild(0).TryGetComponent(out SnapToSurface _)) 
                    return false;
                
                // If the object to put on a moving surface is a food
                if (obj.transform.childCount > 0 && obj.transform.GetChild(0).TryGetComponent(out FoodObject foodObject))
                {
                    // If it's not the sink and the food has a transformedObject set it cannot be put on a moving surface
                    if (obj.layer != 8 && foodObject.foodProperties.transformedObject)
                    {
                        // On a moveable surface, food that still has a transformed form is refused
                        // unless the object is on layer 8.
                        return false;
                    }

                    // If the food is burnt it can't be put on a moving surface
                    if (foodObject.foodProperties.health == FoodProperties.Healths.Broken)
                    {
                        // Burnt food can never go onto a moveable surface.
                        return false;
                    }
                }
            }
            
            // An empty surface accepts the drop, and an occupied one accepts it only when a recipe
            // combines the two.
            return !objHeld || CanCombine(obj).Item1;
        }

        /// <summary>
        /// Function to drop the object on the allocated surface or in a trash can
        /// </summary>
        /// <param name="obj"></param>
        public void DropOnSurface(GameObject obj)
        {
            // if the surface is a trash can
            if (trashCan)
            {
                // Layers 9 and 14 are never trashed.
                if (obj.layer == 9 || obj.layer == 14)
                    return;

                if (obj.transform.childCount > 0 && 
                    obj.transform.GetChild(0).name == "MoveablePlaceHolder")
                {
                    var container = obj.transform.GetChild(0).GetComponent<SnapToSurface>();
                    var contents = container.objHeld;
                    
                    if (!contents) return;
                    // The container's reference is cleared before its contents are destroyed, so
                    // only the contents are binned and the container stays in hand.
                    container.objHeld = null;
                    
                    trashCan.TrashObject(contents);
                    return;
                }

                if (obj)
                {
                    trashCan.TrashObject(obj);
                }

                return;
            }
            
            // Trash cans skip this check, so every other surface must pass it before anything
            // moves.
            if (!CanDropOnSurface(obj)) return;


            if (objHeld)
            {
                // Checks for the sink
                if (obj.layer == 10 && TryGetComponent(out SinkScript sink))
                {
                    // Each dirty plate raises the count and is destroyed. SinkScript later spawns
                    // the clean ones.
                    sink.amountOfPlates++;
                    
                    if (isInServer)
                    {
                        MasterManager.NetworkDestroy(obj);
                    }
                    else
                    {
                        Destroy(obj);
                    }

                    return;
                }
                
                var (canCombine, result) = CanCombine(obj);
                if (!canCombine) return;
                
                if (isInServer)
                {
                    MasterManager.NetworkDestroy(obj);
                }
                else
                {
                    Destroy(obj);
                }
                
                // The dropped item is destroyed first, then the held food is swapped for the
                // recipe result.
                objHeld.GetComponentInChildren<FoodObject>().SwapWithObject(result);
            }
            else
            {
                AssignObjHeld(obj);
            }
        }

        private void AssignObjHeld(GameObject obj)
        {
            if (obj.transform.childCount > 0 &&
                obj.transform.GetChild(0).TryGetComponent(out FoodObject food))
                {
                    // The food records whether it sits on a moveable surface; CanDropOnSurface's
                    // rules for moveable surfaces rely on this.
                    food.inMovableObject = isMoveableSurface;
                }
            
            /*
             * Networking related functions
             */
            if (isInServer)
            {
                // Reparenting runs on all clients through the server, so every client sees the
                // same holder.
                obj.GetComponent<PhotonView>().RPC("RPC_ChangeParentOverNetwork", RpcTarget.AllViaServer, photonView.ViewID, false);
            }
            else
            {
                obj.GetComponent<ObjectHandler>().ChangeParentOverNetwork(gameObject, false);
            }
        }
        
        [PunRPC]
        private void RPC_SetFireSettings()
        {
            SetFireSettings();
        }
        #endregion
    }
}
