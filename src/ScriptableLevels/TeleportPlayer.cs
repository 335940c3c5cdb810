/*
 * Moves any collider tagged Player to dest's position on every physics step it stays inside this
 * trigger.
 */
using UnityEngine;

namespace ScriptableLevels
{
    public class TeleportPlayer : MonoBehaviour
    {
        [SerializeField]
        private Transform dest;
        
        private void OnTriggerStay(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                other.transform.position = dest.position;
            }
        }
    }
}
