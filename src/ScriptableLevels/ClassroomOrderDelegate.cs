/*
 * Drives a timed order loop for a level. On Awake it hands its order list to the OrderManager, and
 * five seconds after Start it asks the pass surface for an order. After that it asks again every
 * secondsBetweenOrder seconds. Each frame it also counts down the timer of the order on the pass
 * surface and reports a -1 completion to the game manager when that timer runs out.
 */
using System.Collections.Generic;
using Objects;
using RoomManagement;
using UnityEngine;

namespace ScriptableLevels
{
    public class ClassroomOrderDelegate : MonoBehaviour
    {
        [SerializeField]
        private GameManagement.GameManager gameManager;

        [SerializeField]
        private OrderManager orderManager;

        [SerializeField]
        private PassSurfaceScript passSurface;

        [SerializeField]
        public List<Order> possibleOrders;

        private Order _currentOrder;
        
        [SerializeField]
        private int secondsBetweenOrder;

        private void Awake()
        {
            // Awake runs before Start, so the list is set before the first order is requested.
            orderManager.possibleOrders = possibleOrders;
        }

        private void Start()
        {
            StartCoroutine(GenerateOrder(5));
        }

        public void Update()
        {
            if (passSurface.tableOrder != null)
            {
                if (passSurface.tableOrder.currentTimer > 0)
                {
                    passSurface.tableOrder.currentTimer -= Time.deltaTime;
                }
                else
                {
                    // The expired order is not cleared here; its timer is refilled, so an order
                    // with timer 30 reports -1 every 30 seconds until it is replaced.
                    passSurface.tableOrder.currentTimer = passSurface.tableOrder.timer;
                    gameManager.CompleteOrder(-1);
                }
            }
        }

        private IEnumerator<WaitForSeconds> GenerateOrder(int seconds)
        {
            yield return new WaitForSeconds(seconds);
            
            passSurface.GenerateOrder(this);
            
            // Each pass starts a fresh coroutine rather than looping, so the chain runs for the
            // component's lifetime.
            StartCoroutine(GenerateOrder(secondsBetweenOrder));
        }
        
    }
}
