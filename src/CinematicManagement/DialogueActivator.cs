using UnityEngine;

namespace CinematicManagement
{
    // Activates the cinematic when this component gets enabled
    public class DialogueActivator : MonoBehaviour
    {
        public void OnEnable()
        {
            // Needs a CinematicManager in the scene, or this throws.
            FindObjectOfType<CinematicManager>().CanStartDialogue();
        }
    }
}
