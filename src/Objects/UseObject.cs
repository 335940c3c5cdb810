using PlayerManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Objects
{
    /// <summary>
    /// Simple script to attribute to the object (must have a snapToSurface script inside) that it can be use (fryingpan, cutting board, blender) 
    /// </summary>
    public class UseObject : MonoBehaviour
    {
        //  Variable 
        #region Variables

        private SnapToSurface _surface;

        #endregion
        
        // Functions 
        #region Functions

        private void Awake()
        {
            _surface = GetComponent<SnapToSurface>();
        }
        
        
        /// <summary>
        /// Each use takes 0.1 off the held food's health, so ten uses take off 1.0 in total.
        /// Nothing happens while the surface is on fire or the player is carrying something.
        /// </summary>
        public void Use(PlayerController player)
        {
            // Stops the function if the surface is on fire
            if (_surface.onFire)
                return;

            // stops the function if the player is carrying an object
            if (player && player.objHeld)
                return;

            // stops the function if the surface script isn't assigned
            if (!_surface)
                return;

            // Reduces the health of the food going ontop
            if (_surface.objHeld)
                _surface.objHeld.GetComponentInChildren<FoodObject>().ReduceHealth(0.1f);
        }
        #endregion
    }
}
