/*
 * Runs a single customer at the pass surface. It places an order at Start and times out unserved
 * orders with the same -1 completion as the classroom delegate. While isEating is true it plays
 * the eating animation until its own timer expires, then leaves the table. The condStep animator
 * value is 1 after ordering, 2 while eating, and 0 at start and after a meal. isEating is never
 * set to true in this class.
 */
using System.Collections.Generic;
using Objects;
using PlayerManagement;
using RoomManagement;
using UnityEngine;

namespace ScriptableLevels
{    
    
    public class MrInsatiable : MonoBehaviour
    {
        [SerializeField]
        private GameManagement.GameManager gameManager;

        [SerializeField]
        private OrderManager orderManager;

        [SerializeField]
        private PassSurfaceScript passSurface;

        public FoodProperties dirtyPlateProperty;
        public GameObject foodObjectPrefab;

        [SerializeField]
        public List<Order> possibleOrders;

        private Order _currentOrder;
        
        public bool isEating = false;
        
        [SerializeField]
        private float timer;
        
        private float _currentTimer;
        private readonly System.Random _rnd = new System.Random();

        private Animator anim;

        private void Awake()
        {
            orderManager.possibleOrders = possibleOrders;
        }

        private void Start()
        {
            anim = GetComponentInChildren<Animator>();
            anim.SetInteger("condStep", 0);
            GenerateOrder();
            // The meal countdown starts full here and is refilled after each meal, so every meal
            // lasts timer seconds.
            _currentTimer = timer;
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
                    // The order timer is refilled rather than cleared, so an unserved order
                    // reports -1 once per full period.
                    passSurface.tableOrder.currentTimer = passSurface.tableOrder.timer;
                    gameManager.CompleteOrder(-1);
                }
            }
            if (isEating)
            {
                anim.SetInteger("condStep", 2);
                // Leaving the table does not call GenerateOrder, so a new order needs an outside
                // call to the public method.
                if (_currentTimer <= 0)
                {
                    _currentTimer = timer;
                    passSurface.LeaveTable();
                    isEating = false;
                    anim.SetInteger("condStep", 0);
                }
                else
                {
                    _currentTimer -= Time.deltaTime;
                }
            }
        }

        public void GenerateOrder()
        {   
            // anim must already be set, so this method only works after Start has run.
            anim.SetInteger("condStep", 1);
            passSurface.GenerateOrder(this);
        }
    }
}
