/*
 * Shows or hides a particle object, either by direct calls or through two Photon RPCs that just
 * forward to Activate and Deactivate so remote clients match.
 */
using Photon.Pun;
using UnityEngine;

namespace Objects {
    public class Extinguisher : MonoBehaviour
    {
        [Header("Extinguisher Attributes")]
        [SerializeField] private GameObject particules;
        public GameObject holder;
        
        public void Activate()
        {
            // Activating only when inactive leaves an already running effect untouched on repeated
            // calls.
            if (!particules.activeSelf) particules.SetActive(true);
        }
    
        public void Deactivate()
        {
            particules.SetActive(false);
        }
        
        #region RPC
        
        [PunRPC]
        private void RPC_SpawnParticles()
        {
            Activate();
        }
    
        [PunRPC]
        private void RPC_DespawnParticles()
        {
            Deactivate();
        }
        
        #endregion
    }
}
