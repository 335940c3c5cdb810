/*
 * Each frame, sets the bar fill to currentTimer divided by timer; for example, 3 of 12 gives 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RoomManagement
{
    public class OrderDisplay : MonoBehaviour
    {
        public Order order;
        [SerializeField] private Image fillBar;

        void Update()
        {
            fillBar.fillAmount = order.currentTimer / order.timer;
        }
    }
}
