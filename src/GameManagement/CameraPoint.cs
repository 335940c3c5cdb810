/*
 * Trigger volume that moves a player's camera to the point matching this id. It does this when a
 * collider carrying a PlayerController enters.
 */
using PlayerManagement;
using UnityEngine;

namespace GameManagement
{
    public class CameraPoint : MonoBehaviour
    {
        private CameraManagement _cameraManagement;
        
        [SerializeField]
        int id;
    
        private void Start()
        {
            // The CameraManagement is looked up on the grandparent, so each point must sit two
            // levels below it in the hierarchy.
            _cameraManagement = transform.parent.parent.GetComponent<CameraManagement>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out PlayerController player)) return;
        
            _cameraManagement.ChangeCameraPosition(player, id);
        }
    }
}
