/*
 * Marks the linked ladder as grounded when an object tagged Player with an enabled
 * PlayerController enters this trigger, switching off the ladder's invisible wall colliders.
 */
using UnityEngine;

namespace PlayerManagement
{
    public class GroundTriggerer : MonoBehaviour
    {
        public LadderScript ladderScript;
    
        private void OnTriggerEnter(Collider other)
        {
            if (!other) return;
            if(other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled)
            {
                foreach (var wall in ladderScript.invisibleWall)
                {
                    wall.enabled = false;
                }
                ladderScript.onGround = true;
            }
        }
    
        private void OnTriggerExit(Collider other)
        {
            // Any collider leaving clears the flag, not only the player.
            ladderScript.onGround = false;
        }
    }
}
