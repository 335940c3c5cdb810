/*
 * Periodically sends a rat after food left on a surface. On the master client, or on any instance
 * without a PhotonView, a timer spawns one rat after one second and then after each random
 * whole-second delay. SpawnRat scans every SnapToSurface in the scene and picks the first eligible
 * one. The rat starts at this object's position and is given this transform as its return point.
 */
using System;
using System.Collections.Generic;
using Objects;
using Photon.Pun;
using PlayerManagement;
using Server;
using UnityEngine;

namespace ScriptableLevels
{
    public class RatManager : MonoBehaviour
    {
        [SerializeField]
        private GameObject ratPrefab;
        
        [SerializeField]
        private Vector2 randomElapsedBounds;
        
        /// <summary>
        /// True only when this object has a PhotonView; it chooses between network and local
        /// spawning.
        /// </summary>
        private bool _isInServer;
        private PhotonView _photonView;

        private void Start()
        {
            if (TryGetComponent(out _photonView))
            {
                _isInServer = true;
            }
            if (_isInServer && !PhotonNetwork.IsMasterClient) return;
            StartCoroutine(Timer(1));
        }

        private IEnumerator<WaitForSeconds> Timer(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            SpawnRat();

            var rnd = new System.Random();

            // The float bounds are truncated and the upper bound is exclusive, so (5, 10) gives 5
            // to 9 seconds.
            var elapsedTime = rnd.Next((int)randomElapsedBounds.x, (int)randomElapsedBounds.y);
            
            StartCoroutine(Timer(elapsedTime));
        }

        private void SpawnRat()
        {
            var surfaces = FindObjectsOfType<SnapToSurface>();
            
            foreach (var surface in surfaces)
            {
                // A surface is skipped if it is off the default layer, empty, a food dispenser, or
                // held by a player.
                if (surface.gameObject.layer != 0) continue;
                if (surface.objHeld == null) continue;
                if (surface.TryGetComponent<FoodDispenser>(out _)) continue;
                if (surface.holder && surface.holder.transform.parent.TryGetComponent<PlayerController>(out _)) continue;
                // Only the held object's first child is checked for a FoodObject.
                if (surface.objHeld.transform.childCount > 0)
                {
                    if (surface.objHeld.transform.GetChild(0).TryGetComponent<FoodObject>(out _))
                    {
                        // spawn rat con el item y que se lo lleve

                        if (_isInServer)
                        {
                            MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, ratPrefab, 
                                transform.position, Quaternion.identity);
                            // The new rat is taken to be this object's last child. This relies on
                            // RatScript.OnPhotonInstantiate parenting it here, which that method
                            // does only when the spawner is named RatSpawner.
                            transform.GetChild(transform.childCount - 1).GetComponent<RatScript>().Initialize(surface, transform);
                            return;
                        }
                        // Both branches return after one spawn, so at most one rat is sent per
                        // tick, and none if no surface qualifies.
                        var rat = Instantiate(ratPrefab, transform.position,
                            Quaternion.identity).GetComponent<RatScript>();
                        rat.Initialize(surface, transform);
                        return;
                    }
                }
            }
        }
    }
}
