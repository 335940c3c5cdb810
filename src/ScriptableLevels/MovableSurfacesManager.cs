/*
 * Moves every listed surface one step, one second after start and then after each random
 * whole-second delay. This runs on the master client, or on any instance that has no PhotonView.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace ScriptableLevels
{
    public class MovableSurfacesManager : MonoBehaviour
    {
        [SerializeField]
        private MovableSurface[] surfaces;

        [SerializeField]
        private float speedInSeconds;
        
        [SerializeField]
        private Vector2 randomElapsedBounds;

        private void Start()
        {
            if (TryGetComponent(out PhotonView _) && !PhotonNetwork.IsMasterClient) return;
            StartCoroutine(Timer(1));
        }

        private IEnumerator<WaitForSeconds> Timer(float seconds)
        {
            // The first call waits one second; every later call waits a random delay.
            yield return new WaitForSeconds(seconds);

            foreach (var surface in surfaces)
            {
                surface.Move(speedInSeconds);
            }
            
            var rnd = new System.Random();
            // Bounds are truncated to ints and the upper bound is exclusive, so (3.9, 8.2) gives 3
            // to 7 seconds.
            var elapsedTime = rnd.Next((int)randomElapsedBounds.x, (int)randomElapsedBounds.y);
            StartCoroutine(Timer(elapsedTime));
        }
    }
}
