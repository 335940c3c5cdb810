/*
 * Tweens a player's camera object to one of the configured scene points, moving position and
 * rotation together. CameraPoint triggers pick the point by index.
 */
using UnityEngine;
using PlayerManagement;

namespace GameManagement
{
    public class CameraManagement : MonoBehaviour
    {
        [SerializeField]
        private Transform[] pointsInGame;

        [SerializeField]
        private float timeBetweenPoints;

        public void ChangeCameraPosition(PlayerController player, int id)
        {
            // The id indexes pointsInGame directly, so it must lie in 0..Length-1.
            MoveCamera(player.cam, pointsInGame[id]);
        }

        private void MoveCamera(GameObject camToMove, Transform newPos)
        {
            // Both tweens share one duration, so the camera reaches the point's position and
            // orientation at the same moment.
            LeanTween.move(camToMove, newPos.position, timeBetweenPoints);
            LeanTween.rotate(camToMove, newPos.rotation.eulerAngles, timeBetweenPoints);
        }
    }
}
