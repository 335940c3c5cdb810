using System.Collections.Generic;
using ScriptableLevels;
using UnityEngine;
using System.Collections;
using Photon.Pun;
using PlayerManagement;
using AI;

namespace Objects
{
    /// <summary>
    /// Wrapper placed around a spawned food, surface or extinguisher object; the wrapped object is
    /// always expected as child 0, and the holder references on that child are kept in step with
    /// the wrapper's own parent.
    /// </summary>
    public class ObjectHandler : MonoBehaviourPun, IPunInstantiateMagicCallback
    {
        /// <summary>
        ///  Called once when the object is spawned, sets the correct parents, sets necessary scripts, gets correct scriptable objects
        /// </summary>
        /// <param name="info"> Information about which player/object is spawning the object</param>
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // Get the data from the instantiation
            object[] objParentsId = photonView.InstantiationData;
            
            // Return if there's no data
            if (objParentsId == null || objParentsId.Length != 1) return;
            
            // Get the correct parent of the object
            PhotonView parentObj = PhotonView.Find((int) objParentsId[0]);
            
            // Return if the parent wasn't found
            if (parentObj == null) return;

            // Store own transform
            Transform localTransform = transform;

            // get the scripts that are needed (doesn't include extinguisher/snapToSurface)
            if (TryGetComponent(out FireScript fireScript))
            {
                // Fire wrappers are always parented to the object they spawn for, whatever its
                // name.
                localTransform.SetParent(parentObj.transform);
                // The x scale is copied to all three axes so the fire scales uniformly; y and z
                // are overwritten.
                localTransform.localScale = new Vector3(localTransform.localScale.x, localTransform.localScale.x, localTransform.localScale.x);
            }
            else if (parentObj.name == "SinkSpawner" || parentObj.name == "SinkObjectPlaceholder" ||
                     parentObj.name == "GameManager" || parentObj.CompareTag("Player"))
            {
                // Sink spawners, the game manager and players keep the wrapper as a direct child,
                // so it moves with them.
                localTransform.SetParent(parentObj.transform);
            }
            else if (parentObj.transform.parent && parentObj.transform.parent.name == "ObjectSpawner")
            {
                // Objects that come from a spawner are placed next to their source under
                // "ObjectSpawner" rather than inside it.
                localTransform.SetParent(parentObj.transform.parent);
            }
            
            // initialize the parent object and other scripts if given foodProperties; a parent
            // that now holds the wrapper stays where it is.
            if (localTransform.parent != parentObj.transform) parentObj.transform.parent = transform;
            
            // The parent view is now the wrapper's child; everything below only applies when that
            // child is a food object.
            if(!parentObj.TryGetComponent(out FoodObject foodParent)) return;
            
            // The food keeps a reference to this wrapper so later code can reach it from the food
            // side.
            foodParent.displayedObject = gameObject;
            
            // The food copies the wrapper's layer, so raycasts and collisions treat both the same
            // way.
            foodParent.gameObject.layer = gameObject.layer;
            
            // A food with no holder stays where it spawned; with a holder, every client must
            // reparent the wrapper to it.
            if (!foodParent.holder) return;
          
            // AllViaServer sends the call through the server, so every client, the sender
            // included, runs the reparent in the same order.
            GetComponent<PhotonView>().RPC("RPC_ChangeParentOverNetwork", RpcTarget.AllViaServer, foodParent.holder.GetComponent<PhotonView>().ViewID, false);
        }
        
        /// <summary>
        /// Updates the position of the bottle/food object/surface object.
        /// </summary>
        [PunRPC]
        private void RPC_UpdatePosition()
        {
            // An empty wrapper has nothing to align, and GetChild(0) below would throw.
            if (transform.childCount <= 0) return;
            
            // Extinguisher, food and surface checks do not exclude each other; a later match
            // overwrites an earlier position.
            Transform localTransform = transform;
            
            // if the spawn object is an extinguisher
            if (TryGetComponent(out Extinguisher extinguisher))
            {
                // Return if there's no holder
                if (!extinguisher.holder) return;
                
                // The extinguisher is checked on the wrapper itself, not on child 0 like food and
                // surfaces.
                localTransform.localRotation = Quaternion.identity;
                // Defaults to zero, so the extinguisher sits exactly on a holder that is a
                // surface.
                var offset = new Vector3();
                
                // move the position of the extinguisher if there's no surfaceScript
                if (!extinguisher.holder.TryGetComponent(out SnapToSurface _))
                {
                    // When held by anything other than a surface, the extinguisher is lowered half
                    // a unit below the holder.
                    offset = new Vector3(0, -0.5f, 0);
                }
                    
                // A world position is used, so the result does not depend on the wrapper's current
                // parent.
                localTransform.position = extinguisher.holder.transform.position + offset;
            }
            
            // Foodobject
            if (transform.GetChild(0).TryGetComponent(out FoodObject foodObject))
            {
                // Return if there's no holder
                if (!foodObject.holder) return;
                
                // Food is placed exactly on its holder's position, with no offset.
                localTransform.rotation = Quaternion.identity;
                localTransform.position = foodObject.holder.transform.position;
            }
            
            // SurfaceObject
            if (!transform.GetChild(0).TryGetComponent(out SnapToSurface surfaceObject)) return;
            
            // Return if there's no holder
            if (!surfaceObject.holder) return;
                            
            // Surfaces are placed exactly on their holder's position as well.
            localTransform.rotation = Quaternion.identity;
            localTransform.position = surfaceObject.holder.transform.position;
        }
        
        
        /// <summary>
        /// Gets trigered when the object collides with another object, and snaps it to the new surface
        /// </summary>
        /// <param name="other"> The collider of the object that it Collides with </param>
        private void OnTriggerEnter(Collider other)
        {
            
            // return if the detected object is with the tag "Fire"
            if (other.CompareTag("Fire")) return;
            
            // if the object has a child, while the collided object has a child
            if (transform.childCount > 0)
            {
                // Two movable placeholders touching each other are ignored, so one movable surface
                // never snaps onto another.
                if (transform.GetChild(0).name == "MoveablePlaceHolder" && other.transform.childCount > 0 &&
                    other.transform.GetChild(0).name == "MoveablePlaceHolder")
                    return;
                
                // return if the object is a food object and has a holder connected
                if (transform.GetChild(0).TryGetComponent(out FoodObject foodObject) && foodObject.holder != null)
                    return;
            }
            
            // check if the collided object is a trashscript
            if (other.TryGetComponent(out TrashScript trashScript))
            {
                // Trash takes priority over surface snapping; the object is handed over and no
                // snap happens.
                trashScript.TrashObject(gameObject);
                return;
            }

            // return if the collided object is not a surface
            if (!other.transform.CompareTag("Surface")) return;
            
            // Tag "Surface" is assumed to mean a SnapToSurface is present; without one, this
            // throws.
            var surface = other.transform.GetComponent<SnapToSurface>();
            // The surface decides whether it accepts the object, for example when it is already
            // occupied.
            if (!surface.CanDropOnSurface(gameObject)) return;
            
            // Dropping happens before the surface is frozen, so the freeze acts on the new
            // arrangement.
            surface.DropOnSurface(gameObject);
            // StartCoroutine runs FreezeSurface up to its first yield before returning.
            StartCoroutine(FreezeSurface(other.gameObject));
            // Because of that, StopAllCoroutines only cancels the part after the first yield; the
            // constraints set before it stay in place until something else clears them.
            StopAllCoroutines();
        }
        
        
        /// <summary>
        /// Freezes the movement of the surface so it can be snaped to the new surface
        /// </summary>
        /// <param name="surfaceObject"> the surface that is going to be snapped to</param>
        /// <returns></returns>
        private IEnumerator<WaitForSeconds> FreezeSurface(GameObject surfaceObject)
        {
            // return if there's no rigidbody
            if (!surfaceObject.transform.parent.TryGetComponent(out Rigidbody rb)) yield break;
            
            // Both the surface and its parent are reset upright so snapped items sit level.
            surfaceObject.transform.parent.rotation = Quaternion.identity;
            surfaceObject.transform.rotation = Quaternion.identity;
            
            // set the physics values and constraints
            rb.velocity = Vector3.zero;
            // Motion is cleared before the body turns kinematic, so no leftover momentum comes
            // back when it is released later.
            rb.angularVelocity = Vector3.zero;
            // All positions and rotations are frozen while the snap settles.
            rb.constraints = RigidbodyConstraints.FreezeRotation |  RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
            // Kinematic bodies ignore forces and collisions until they are released below.
            rb.isKinematic = true;
            
            // This resets the dropped object's own rotation, not the surface's.
            transform.rotation = Quaternion.identity;

            // Settle time before physics is restored.
            yield return new WaitForSeconds(0.1f);
            
            // wait a frame if the surface still has a holder
            if (surfaceObject.transform.parent.TryGetComponent(out SnapToSurface surface) && surface.holder)
            {
                // Waits a single extra frame only; the holder is not checked again afterwards.
                yield return null;
            }

            // set the physics values and constraints back to default
            rb.isKinematic = false;
            // Unfreezes every axis, including any constraints the body had before freezing.
            rb.constraints = RigidbodyConstraints.None;
        }
        
        
        /// <summary>
        /// Takes a view ID because GameObjects cannot be sent over the network; the view must exist
        /// on every receiver, or Find returns null and this throws.
        /// </summary>
        [PunRPC]
        public void RPC_ChangeParentOverNetwork(int viewID, bool keepParent)
        {
            // Looks the view ID up on the receiving client and hands the real object to the local
            // method.
            ChangeParentOverNetwork(PhotonView.Find(viewID).gameObject, keepParent);
        }
        
        
        /// <summary>
        /// Changes the parent of the object for all the clients
        /// </summary>
        /// <param name="parentObject"> The new parent of the object</param>
        /// <param name="keepParent"> If true, the object keeps its current parent</param>
        public void ChangeParentOverNetwork(GameObject parentObject, bool keepParent)
        {
            // Return if there's no rigidbody attached
            if (!TryGetComponent(out Rigidbody rb)) return;
            
            // Set the physics values if there's an rigidbody
            rb.velocity = Vector3.zero;
            // Movement is zeroed before the teleport so no leftover physics moves the object after
            // it is reparented.
            rb.angularVelocity = Vector3.zero;

            // The world origin is only a starting point; RPC_UpdatePosition at the end moves the
            // object onto its holder.
            transform.position = Vector3.zero;
            // Upright is the starting rotation until RPC_UpdatePosition runs.
            transform.rotation = Quaternion.identity;
            
            // Frozen and kinematic while held, so the holder's movement carries the object instead
            // of physics.
            rb.constraints = RigidbodyConstraints.FreezeRotation |  RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
            // RPC_RemoveParentOverNetwork switches this back off.
            rb.isKinematic = true;

            // With keepParent true the current parent is kept, and every lookup below uses that
            // existing parent.
            if (!keepParent)
            {
                // From this point transform.parent is the new holder, and the reference updates
                // below depend on that.
                transform.SetParent(parentObject.transform);
            }
            
            // Update the references if there's a child
            if (transform.childCount > 0)
            {
                if (transform.GetChild(0).TryGetComponent(out FoodObject foodObject))
                {
                    // A food that leaves a surface clears that surface's objHeld, so the surface
                    // reports itself as empty.
                    if (foodObject.holder && foodObject.holder.TryGetComponent(out SnapToSurface surface))
                    {
                        // Always true after TryGetComponent succeeded; kept as is.
                        if (surface)
                        {
                            surface.objHeld = null;
                        }
                    }
                    // The holder recorded on the child is the wrapper's new parent.
                    foodObject.holder = transform.parent.gameObject;
                }
                
                if (transform.GetChild(0).TryGetComponent(out SnapToSurface carriedSurface))
                {
                    // A surface being carried records who carries it.
                    carriedSurface.holder = transform.parent.gameObject;
                }
                
                // The extinguisher component is read from the wrapper itself, not from its child.
                if (TryGetComponent(out Extinguisher extinguisher))
                {
                    extinguisher.holder = transform.parent.gameObject;
                }
            }

            // The parent's own parent is read without a null check, so a holder at the scene root
            // throws here.
            if (transform.parent.parent.TryGetComponent(out PlayerController controller))
            {
                // When the holder hangs under a player, the player records what it carries.
                controller.objHeld = gameObject;
            }            
            
            // When the new parent is a surface, that surface now holds this wrapper.
            if (transform.parent.TryGetComponent(out SnapToSurface parentSurface))
            {
                // A movable surface switches off the wrapper's collider so the wrapper does not
                // trigger a new snap.
                parentSurface.objHeld = gameObject;
                // if the surface is moveable disable its collider
                if (parentSurface.isMoveableSurface)
                    GetComponent<Collider>().enabled = false;
            }
            
            // AI holders are handled the same way as players, one level up.
            if (transform.parent.parent.TryGetComponent(out AiScript aiScript))
            {
                // The AI records the wrapper as the object it is holding.
                aiScript.objectHeld = gameObject;
            }

            // Called directly, not over the network; every client runs it inside its own copy of
            // this RPC.
            RPC_UpdatePosition();
        }
        
        /// <summary>
        /// Removes the parent of the object over the network
        /// </summary>
        [PunRPC]
        private void RPC_RemoveParentOverNetwork()
        {            
            // Detaching happens even without a Rigidbody, so the object is always unparented.
            transform.parent = null;
            
            // Without a Rigidbody there are no physics settings to restore.
            if (!TryGetComponent(out Rigidbody rb)) return;

            // Returns the object to normal physics after being held; velocity is zeroed so it
            // drops from where it is.
            rb.isKinematic = false;
            rb.constraints = RigidbodyConstraints.None;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        
        /// <summary>
        /// -1 means "skip"; any other ID must exist on the receiver and carry the named component.
        /// </summary>
        [PunRPC]
        private void RPC_RemoveOnNetwork(int playerControllerId, int snapToSurfaceId)
        {
            // Remove the references of the player and surface
            if (playerControllerId != -1)
            {
                // Find returns null for an unknown ID, and the GetComponent call on the next line
                // then throws.
                PhotonView playerPhotonView = PhotonView.Find(playerControllerId);
                playerPhotonView.GetComponent<PlayerController>().objHeld = null;
            }

            // The surface ID is checked independently, so both references can be cleared in one
            // call.
            if (snapToSurfaceId != -1)
            {
                PhotonView surfacePhotonView = PhotonView.Find(snapToSurfaceId);
                surfacePhotonView.GetComponent<SnapToSurface>().objHeld = null;
            }

        }
        
        /// <summary>
        /// Removes the holder of the child
        /// </summary>
        [PunRPC]
        private void RPC_RemoveObjHolder()
        {
            // An empty wrapper has no child whose holder could be cleared.
            if (transform.childCount <= 0) return;

            // Food, surface and extinguisher holders are cleared independently; more than one can
            // apply.
            if (transform.GetChild(0).TryGetComponent(out FoodObject foodObject))
            {
                foodObject.holder = null;
            }
            
            if (transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
            {
                surface.holder = null;
            }

            // The extinguisher component is on the wrapper, matching how it was set in
            // ChangeParentOverNetwork.
            if (TryGetComponent(out Extinguisher extinguisher))
            {
                extinguisher.holder = null;
            }
        }
        
        /// <summary>
        /// Throws the object in the direction of the player
        /// </summary>
        [PunRPC]
        private void RPC_ThrowObject(int playerControllerId)
        {
            // checks for player
            PhotonView playerPhotonView = PhotonView.Find(playerControllerId);
            // Find returning null throws on this line, before the null check below is reached.
            Transform playerTransform = playerPhotonView.transform;

            // Only reached when the view was found; an unknown ID has already thrown.
            if (playerTransform == null) return;

            // if the object has a rigidbody. throw it in its forward direction
            if (TryGetComponent(out Rigidbody rb))
            {
                // Speed is set, not added: 6 forward plus 6 up gives a 45-degree arc of about 8.5
                // units per second.
                rb.velocity = playerTransform.forward * 6 + playerTransform.up * 6;
            }
        }
    }
}
