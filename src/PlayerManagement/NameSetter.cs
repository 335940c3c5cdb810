/*
 * Applies each networked player's name, skin and name colour from their Photon custom properties
 * to the matching PlayerController. It then turns every registered name label toward the main
 * camera each frame. GetProperties is called once per PhotonView and adds that view's label to the
 * list Update iterates. Labels whose LookAt throws, such as destroyed ones, are dropped from the
 * list.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace PlayerManagement
{
    public class NameSetter : MonoBehaviour
    {
        private GameObject _cam;
        /// <summary>
        /// ColorIndex selects from this array; an index outside 0 to 7 leaves the label colour
        /// unchanged.
        /// </summary>
        private readonly Color[] _colors = new[]
            {Color.white, Color.red, Color.green, Color.blue, Color.cyan, Color.magenta, Color.yellow, Color.black};
        private List<Transform> _transforms = new List<Transform>();

        private void Start()
        {
            _cam = GameObject.FindGameObjectWithTag("MainCamera");
        }

        public void GetProperties(PhotonView photonView)
        {
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                if (!Equals(photonView.Owner, player)) continue;
                var playerController = photonView.GetComponent<PlayerController>();
                if (player.CustomProperties["Name"] is string playerName)
                    playerController.Name.text = playerName;
                var skins = GameManagement.GameManager.Instance.skins;
                // The int pattern fails for a missing key or a non-int value, so the skin stays as
                // it was; SkinIndex 3 with only 3 skins also fails IsInRange.
                if (player.CustomProperties["SkinIndex"] is int skinIndex && IsInRange(skins, skinIndex))
                    playerController.skin = skins[skinIndex];
                if (player.CustomProperties["ColorIndex"] is int colorIndex && IsInRange(_colors, colorIndex))
                    playerController.Name.color = _colors[colorIndex];
                _transforms.Add(playerController.Name.transform);
            }
        }

        private static bool IsInRange(System.Collections.ICollection items, int index)
        {
            return items != null && index >= 0 && index < items.Count;
        }

        private void Update()
        {
            // Finds the camera again if it is missing, for example after the camera object was
            // destroyed; until one is found, the labels wait.
            if(!_cam) Start();
            
            if (!_cam || _transforms.Count == 0) return;

            for (int i = 0; i < _transforms.Count; i++)
            {
                try
                {
                    _transforms[i].LookAt(_cam.transform);
                }
                catch (Exception)
                {
                    _transforms.Remove(_transforms[i]);
                    // Stepping i back keeps the element that shifted into slot i from being
                    // skipped after the removal.
                    i--;
                }
            }
        }
    }
}
