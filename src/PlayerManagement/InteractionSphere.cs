/*
 * Forwards every collider entering or leaving this trigger to the serialized PlayerController as
 * interaction enter and exit calls, passing the collider's GameObject without filtering.
 */
using UnityEngine;

namespace PlayerManagement
{
    public class InteractionSphere : MonoBehaviour
    {
        [SerializeField] private PlayerController playerController;

        private void OnTriggerEnter(Collider other)
        {
            playerController.InteractionCubeEnter(other.gameObject);
        }

        private void OnTriggerExit(Collider other)
        {
            playerController.InteractionCubeExit(other.gameObject);
        }
    }
}
