using UnityEngine;

namespace AI
{
    /// <summary>
    /// Marks an object the AI cook has picked up.
    /// </summary>
    public class AiTag : MonoBehaviour
    {
    }
}
