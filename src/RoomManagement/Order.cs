/*
 * Plain order data: a food, a total time, a display sprite, the running time and an id.
 */
using Objects;
using UnityEngine;

namespace RoomManagement
{
    public class Order : MonoBehaviour
    {
        public FoodProperties food;
        public float timer;
        public Sprite imageToDisplay;

        // Additional Properties
        public float currentTimer;
        public int id;
    }
}
