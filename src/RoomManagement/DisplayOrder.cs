/*
 * Keeps a table's order icon and drink icon turned toward the main camera. It shows them from the
 * PassSurfaceScript on the same object: the order sprite while tableOrder is set, and the drink
 * canvas while askForCoke is true.
 */
using Objects;
using UnityEngine;
using UnityEngine.UI;

namespace RoomManagement
{
    public class DisplayOrder : MonoBehaviour
    {
        [SerializeField] private Image order;
        [SerializeField] private Canvas _canvas;
        [SerializeField] private Canvas _canvascoca;
        [SerializeField] private Image coca;
        private PassSurfaceScript _passSurfaceScript;
        private GameObject _mainCamera;
        void Start()
        {
            _passSurfaceScript = GetComponent<PassSurfaceScript>();
            _mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        }

        // Update is called once per frame
        void Update()
        {
            // The camera is looked up again on any frame where the cached reference is missing or
            // destroyed.
            if (!_mainCamera)
            {
                _mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
            }
            _canvas.transform.LookAt(_mainCamera.transform);
            _canvascoca.transform.LookAt(_mainCamera.transform);
            if (_passSurfaceScript.tableOrder)
            {
                order.sprite = _passSurfaceScript.tableOrder.imageToDisplay;
                order.enabled = true;
            }
            else
            {
                order.enabled = false;
            }
            _canvascoca.enabled = _passSurfaceScript.askForCoke;
        }
    }
}
