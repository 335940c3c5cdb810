using System.Collections.Generic;
using UnityEngine;

namespace Objects {
    // This scriptable object is used to store the properties of the food item
    // variables like how long and what the item can be baked to mixed with other items. (SEE FOODRECIPE)
    [CreateAssetMenu(menuName = "FoodObjects/FoodProperties")]
    public class FoodProperties : ScriptableObject
    {
        /// <summary>
        /// Health values with a meaning of their own.
        /// </summary>
        public static class Healths
        {
            /// <summary>
            /// Burnt food, which sets its surface on fire.
            /// </summary>
            public const float Broken = -2;
        }

        /// <summary>
        /// Singleplayer and networked play take different prefab fields for the model and the
        /// cocktail.
        /// </summary>
        public GameObject objectToDisplaySingleplayer;
        public GameObject objectToDisplay;
        public FoodRecipe[] recipes;
        /// <summary>
        /// Starting freshness; a value of -2 marks food that sets its surface on fire.
        /// </summary>
        public float health;
        /// <summary>
        /// Layer the holder must have for the food to change; 0 means any.
        /// </summary>
        public int requiredLayer;
        public FoodProperties transformedObject;
        public FoodProperties spawnDirtyObject;

        [Header("Only for cocktails")] 
        public GameObject cocktailToSpawnSingleplayer;
        public GameObject cocktailToSpawn;
        
        public List<FoodProperties> ingredientsList = new List<FoodProperties>();
    }
}
