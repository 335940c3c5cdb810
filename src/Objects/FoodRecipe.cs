using System.Collections.Generic;
using UnityEngine;

namespace Objects {
    // A scriptable object used to store recipes how food items are baked / mixed together.
    // The FoodProperties values "recipe" variable is an array of these objects. Meaning a FoodProperties can have multiple ways of being baked / mixed. 
    [CreateAssetMenu(menuName = "FoodObjects/FoodRecipe")]
    public class FoodRecipe : ScriptableObject
    {
        [SerializeField] private FoodProperties[] ingredients;
        [SerializeField] public FoodProperties result;
    
        [HideInInspector] public List<FoodProperties> ingredientsList = new List<FoodProperties>();

        // Takes the serialized field and adds it to the list
        public void Awake()
        {
            // Rebuilt each time from the serialized array, so the list never gathers duplicates
            // between loads.
            ingredientsList = new List<FoodProperties>();
            foreach (var foodProperties in ingredients)
                ingredientsList.Add(foodProperties);
        }
    }
}
