using Photon.Pun;
using Server;
using UnityEngine;

namespace Objects
{
    /// <summary>
    /// Script linked to a surface and that signal the object ontop that it can be trashed 
    /// </summary>
    public class TrashScript : MonoBehaviour
    {
        private SnapToSurface _snapToSurfaceScript;
        private bool _inServer;

        private void Start()
        {
            // The SnapToSurface is looked up from the parent, so it can sit on a sibling object.
            _snapToSurfaceScript = transform.parent.GetComponentInChildren<SnapToSurface>();
            _inServer = TryGetComponent(out PhotonView _);
        }

        /// <summary>
        /// Objects on layers 14 and 9 are ignored. Anything else is destroyed over the network when
        /// this object has a PhotonView, and locally when it does not.
        /// </summary>
        public void TrashObject(GameObject other)
        {
            // return when food is already burned
            if (other.layer == 14 || other.layer == 9)
                return;

            /*
             * Networking related functions
             */
            if (_inServer)
            {
                MasterManager.NetworkDestroy(other);
            }
            else
            {
                Destroy(other);
            }
        }
    }
}
