/*
 * Runs a repeating lights-and-look round. On the master client, or offline, a timer waits 15
 * seconds, turns the lights on, then flips a coin a second later. On one side the teacher looks
 * for five seconds, and any movement input during that time ends the look and, when networked,
 * costs points. On the other side a different turn animation plays, the lights go off and it waits
 * two seconds. Both sides reset the animation and look flag, then wait a random whole-second delay
 * before the next round.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace ScriptableLevels
{
    public class Teacher : MonoBehaviour
    {
        [SerializeField]
        private GameObject lights;
        
        [SerializeField]
        private Vector2 randomElapsedBounds;
        
        [SerializeField]
        private int pointsDeduced;

        private PhotonView _photonView;
        private bool _isInServer;
        /// <summary>
        /// This marks the window in which movement is punished; RPC_CurrLooking sets it when
        /// networked, and Timer sets it directly offline.
        /// </summary>
        private bool _isLooking;
        
        
        private Animator anim;
        private void Start()
        {
            anim = GetComponent<Animator>();
            
            anim.SetInteger("condTurn", 0);

            if (TryGetComponent(out _photonView))
            {
                _isInServer = true;
            }
            
            Debug.Log(_photonView);
            
            if (_isInServer && !PhotonNetwork.IsMasterClient) return;



            StartCoroutine(Timer(15));
        }

        public void Update()
        {
            // Input is read on every client, so each client checks only its own local player's
            // axes.
            if (!_isLooking) return;

            // Any nonzero raw value on either axis counts as moving.
            if (Math.Abs(Input.GetAxisRaw("Horizontal")) > 0.0f || Math.Abs(Input.GetAxisRaw("Vertical")) > 0.0f)
            {
                if (_isInServer)
                {
                    // The look ends here at once, so one move sends one RPC before the master's
                    // reply ends it for everyone.
                    _photonView.RPC("RPC_Detected", RpcTarget.MasterClient);
                    _isLooking = false;
                }
                else
                {
                    // Offline, a detected move only ends the look; no points are removed.
                    _isLooking = false;
                }
            }
        }

        private IEnumerator<WaitForSeconds> Timer(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            if (_isInServer)
            {
                _photonView.RPC("RPC_TurnLights", RpcTarget.AllViaServer, true);
            }
            else
            {
                lights.SetActive(true);
            }
            
            yield return new WaitForSeconds(1);
            
            var rnd = new System.Random();
            
            // Next(0, 2) returns 0 or 1, so each branch has an even chance.
            if (rnd.Next(0, 2) != 0)
            {
                if (_isInServer)
                {
                    _photonView.RPC("RPC_CurrLooking", RpcTarget.AllViaServer, true);
                    _photonView.RPC("RPC_PlayAnim", RpcTarget.AllViaServer, 2);
                }
                else
                {
                    _isLooking = true;
                    anim.SetInteger("condTurn", 2);
                }
                
                // The look window lasts five seconds; the lights stay on until it ends.
                yield return new WaitForSeconds(5);
                
                if (_isInServer)
                {
                    _photonView.RPC("RPC_TurnLights", RpcTarget.AllViaServer, false);
                }
                else
                {
                    lights.SetActive(false);
                }
            }
            else
            {
                if (_isInServer)
                {
                    _photonView.RPC("RPC_PlayAnim", RpcTarget.AllViaServer, 1);
                    _photonView.RPC("RPC_TurnLights", RpcTarget.AllViaServer, false);
                }
                else
                {
                    anim.SetInteger("condTurn", 1);
                    lights.SetActive(false);
                }

                yield return new WaitForSeconds(2);
            }
            
            // Both branches reach this reset, so every round ends with condTurn 0 and no look
            // active.
            if (_isInServer)
            {
                _photonView.RPC("RPC_PlayAnim", RpcTarget.AllViaServer, 0);
                _photonView.RPC("RPC_CurrLooking", RpcTarget.AllViaServer, false);
            }
            else
            {
                anim.SetInteger("condTurn", 0);
                _isLooking = false;
            }
            
            // The same Random is reused; the bounds are truncated with an exclusive upper bound,
            // so (10, 20) gives 10 to 19 seconds.
            var elapsedTime = rnd.Next((int)randomElapsedBounds.x, (int)randomElapsedBounds.y);
            
            StartCoroutine(Timer(elapsedTime));
        }

        [PunRPC]
        private void RPC_TurnLights(bool value)
        {
            lights.SetActive(value);
        }

        [PunRPC]
        private void RPC_CurrLooking(bool value)
        {
            _isLooking = value;
        }

        [PunRPC]
        private void RPC_PlayAnim(int value)
        {
            anim.SetInteger("condTurn", value);
        }

        [PunRPC]
        private void RPC_Detected()
        {
            // This runs on the master client, which deducts points once per received RPC and then
            // ends the look on all clients.
            GameManagement.GameManager.Instance.RemovePoints(pointsDeduced);
            _photonView.RPC("RPC_CurrLooking", RpcTarget.AllViaServer, false);
        }
    }
}
