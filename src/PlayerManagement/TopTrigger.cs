/*
 * Works with a LadderScript at the top of a ladder: an enabled player entering the trigger allows
 * climbing, while leaving it flips canClimb, sets the invisible walls to match and nudges the
 * player downward.
 */
using Objects;
using UnityEngine;

namespace PlayerManagement {
    public class TopTrigger : MonoBehaviour {
        public LadderScript ladderScript;
        public Collider Collider;

        private void OnTriggerEnter(Collider other) {
            if (!other) return;
            if (other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled) {
                ladderScript.canClimb = true;
            }
        }

        private void Update() {
            // The collider is active only while climbing, and during a climb the invisible walls
            // are switched off again every frame.
            Collider.enabled = ladderScript.climbing;

            if (ladderScript.climbing) {
                foreach (var wall in ladderScript.invisibleWall) wall.enabled = false;
            }
        }


        private void OnTriggerExit(Collider other) {
            if (!other) return;
            if (other.gameObject.CompareTag("Player") && other.gameObject.GetComponent<PlayerController>().enabled) {
                ladderScript.canClimb = !ladderScript.canClimb;
                foreach (var wall in ladderScript.invisibleWall) wall.enabled = ladderScript.canClimb;
                ladderScript.player.transform.Translate(new Vector3(0, -1, 0) * (Time.deltaTime * 10f));
            }
        }
    }
}
