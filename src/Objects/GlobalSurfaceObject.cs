using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Server;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Objects {
    // Script that tags a surface as something that can be counted as a surface (counterTop, Oven, etc.) It is used as a script to check if a surface can have objects on it
    // It uses the OverlapSphere to find the neighbouring surfaces.
    public class GlobalSurfaceObject : MonoBehaviour
    {
        #region Attributes

        [Header("GlobalSurfaceObject Attributes")] 
        [SerializeField] private GameObject fireParticules;
        [SerializeField] public bool onFire;

        private bool _inServer;
        private SnapToSurface _snapToSurface;
        private Random _rnd;

        #endregion

        #region Start

        // Start is called before the first frame update
        private void Start()
        {
            // Getting parent object information
            _snapToSurface = GetComponent<SnapToSurface>();

            // Detect multiplayer
            if (TryGetComponent(out PhotonView _))
                _inServer = true;
            
            // Syncing the SnapToSurface script to know if it's a multiplayer).
            _snapToSurface.isInServer = _inServer;
            // isInServer must be set before Init so the surface starts in the right mode.
            _snapToSurface.Init();
            
            // Fire randomizer
            _rnd = new Random();
        }
        #endregion
    
        #region Game Logic
        
        /// <summary>
        /// This method creates a fire particle effect on top of the surface.
        /// </summary>
        public void PutOnFire()
        {
            // Checks if the fire particle has been set in inspector, and if the surface is not already on fire. Returns to cancel method.
            if (!fireParticules || onFire) return;
        
            onFire = true;
        
            // Instantiate the fireParticle
            if (_inServer)
            {
                // The fire is parented under the surface view, and FireScript finds it as a child.
                MasterManager.NetworkInstantiateSceneObjects(_snapToSurface.photonView.ViewID, fireParticules, _snapToSurface.transform.position, Quaternion.identity);
            }
            else
            {
                // Setting the fireParticles object transform (singleplayer) to the Surface its transform, for organizational purposes.
                GameObject fireGameObject = Instantiate(fireParticules, _snapToSurface.transform.position, Quaternion.identity);
                
                fireGameObject.transform.SetParent(_snapToSurface.transform);
                Vector3 fireScale = fireGameObject.transform.localScale;
                // Scale is made uniform from its x value, e.g. (2,1,3) becomes (2,2,2).
                fireScale = new Vector3(fireScale.x, fireScale.x, fireScale.x);
                fireGameObject.transform.localScale = fireScale;
            }
            
            // Turning off the SnapToSurfaceScript, so objects can't be spawned on fire.
            _snapToSurface.enabled = false;

            if (_inServer)
            {
                // Only needs to run once per instance
                if (!PhotonNetwork.IsMasterClient) return;
                GetComponent<PhotonView>().RPC(nameof(RPC_SetFireSettings), RpcTarget.AllViaServer);
            }
            else SetFireSettings();
            
            // Starting the object spreading method.
            StartCoroutine(SpreadFire());
        }
        #endregion

        #region RPC
        
        [PunRPC]
        private void RPC_SetFireSettings()
        {
            SetFireSettings();
        }

        protected void SetFireSettings()
        {
            // Links the fire back to this surface so that its death can call PutOffFire.
            transform.GetComponentInChildren<FireScript>().surface = this;
        }
        #endregion

        #region SurfaceFunctions

        public void PutOffFire()
        {
            // If the surface is not on fire, return.
            if (!onFire) return;
        
            onFire = false;
            
            _snapToSurface.enabled = true;

            // Stopping all coroutines.
            StopAllCoroutines();

            // Removing fire from surface.
            GameObject fireObj = GetComponentInChildren<FireScript>().gameObject;
            if (_inServer)
                MasterManager.NetworkDestroy(fireObj);
            else Destroy(fireObj);
        }
        
        /// <summary>
        /// A method that waits a set amount of time to then spread fire onto the next surface.
        /// </summary>
        private IEnumerator<WaitForSeconds> SpreadFire()
        {
            // Wait 1s
            yield return new WaitForSeconds(1.0f);

            // 10% to spread
            if (_rnd.Next(0, 10) == 5)
            {
                // Collecting the surrounding surfaces.
                var touchingSurfaces = Physics.OverlapSphere(transform.position, 1.5f).Where(surface => surface.CompareTag("Surface") && surface.gameObject != gameObject).Select(surface => surface.GetComponent<GlobalSurfaceObject>()).ToList();

                // Next with zero gives 0, which then fails the bounds check, so an empty list
                // starts no fire.
                var fireIndex = _rnd.Next(touchingSurfaces.Count);
                
                // Randomizing which surface will be set on fire.
                if (fireIndex < touchingSurfaces.Count && touchingSurfaces[fireIndex])
                        touchingSurfaces[fireIndex].PutOnFire();
            }

            // Starts itself again, so spreading goes on until PutOffFire stops the coroutines.
            StartCoroutine(SpreadFire());
        }
        #endregion
    }
}
