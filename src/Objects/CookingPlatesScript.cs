using Photon.Pun;
using UnityEngine;

namespace Objects {
    /// <summary>
    /// Sits under a cooking surface and slowly cooks food resting in a container placed on that
    /// surface.
    /// </summary>
    public class CookingPlatesScript : MonoBehaviour
    {
        private SnapToSurface _snapToSurfaceScript;
        /// <summary>
        /// Food loses 0.1 health every 0.4 seconds, so 1 health takes about 4 seconds.
        /// </summary>
        private const float TimerReset = 0.4f;
        private float _timer = TimerReset;
    
        // Start is called before the first frame update
        private void Start()
        {
            // Collecting Components
            _snapToSurfaceScript = transform.parent.GetComponentInChildren<SnapToSurface>();
        }
        
        // Update is called once per frame
        private void Update()
        {
            if (!_snapToSurfaceScript) return;
            // A surface on fire, or an empty one, cooks nothing.
            if (_snapToSurfaceScript.onFire || !_snapToSurfaceScript.objHeld) return;
            // Checks if there is a Object on the Surface with a FoodObject Component. then reduces health. Else does nothing
            // We know know if there is a object on top of the counter top 
            SnapToSurface otherSnapToSurface;
            // The held object's first child must carry its own SnapToSurface, such as a pan or
            // pot.
            if (_snapToSurfaceScript.objHeld.transform.childCount <= 0 || !_snapToSurfaceScript.objHeld.transform.GetChild(0).TryGetComponent(out otherSnapToSurface)) return;
            // We know if object is the player, so we dont reduce health
            if (!otherSnapToSurface.objHeld) return;
        
            // Online only the master cooks; the health change reaches others through the food's
            // RPC.
            if (_snapToSurfaceScript.isInServer && !PhotonNetwork.IsMasterClient) return;
        
            if (_timer <= 0f)
            {
                // The container's held object must have a FoodObject in its children, or this
                // throws.
                otherSnapToSurface.objHeld.GetComponentInChildren<FoodObject>().ReduceHealth(0.1f);
                _timer = TimerReset;
            }
            else _timer -= Time.deltaTime;
        }
    }
}
