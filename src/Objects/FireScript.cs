/*
 * Counts a fire's health down one point per call, directly or by RPC, and asks the linked surface
 * to put the fire out once health reaches zero.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

namespace Objects {
    public class FireScript : MonoBehaviour
    {
        [Header("FireScript Attributes")]
        public GlobalSurfaceObject surface;
        [SerializeField] private Image healthBar;
        private float _health = 50f;

        #region RPC

        [PunRPC]
        private void RPC_ReduceHealth()
        {
            ReduceHealth();
        }

        #endregion

        public void ReduceHealth()
        {
            if (_health <= -1) return;
        
            _health--;
        
            if (!healthBar.gameObject.activeSelf) healthBar.gameObject.SetActive(true);
            // The bar shows the share of the 50 starting points left: after 10 calls, 40 / 50
            // gives a fill of 0.8.
            healthBar.fillAmount = _health / 50f;
        
            if (!surface) return;
            if (_health <= 0) surface.PutOffFire();
        }
    }
}
