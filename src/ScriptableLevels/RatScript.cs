/*
 * Controls one rat. Initialize gives it a target surface and a return point, and Pick walks it
 * there with a NavMeshAgent, takes the surface's item and carries it one unit above itself. Return
 * then walks the rat back and destroys it. Surfaces on layer 10 or 11, or belonging to a pass
 * surface, are refused and the rat is destroyed at once. In a networked game the pickup is
 * mirrored through an RPC.
 */
using System.Collections.Generic;
using Objects;
using Photon.Pun;
using PlayerManagement;
using Server;
using UnityEngine;
using UnityEngine.AI;

namespace ScriptableLevels
{
    public class RatScript : MonoBehaviour, IPunInstantiateMagicCallback
    {
        private NavMeshAgent _agent;

        public SnapToSurface _surface;
        private Transform _returnPoint;
        private bool _isInServer;
        private PhotonView _photonView;
        /// <summary>
        /// Runs when Photon instantiates the rat. It expects one instantiation value holding the
        /// spawner's view ID; without it, or if that view is missing, the rat stays in local mode.
        /// Only a spawner named RatSpawner becomes the parent.
        /// </summary>
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            var instantiationData = GetComponent<PhotonView>().InstantiationData;
            
            if (instantiationData == null || instantiationData.Length != 1) return;
            
            var spawnerView = PhotonView.Find((int) instantiationData[0]);

            if (!spawnerView) return;

            _isInServer = true;
            _photonView = GetComponent<PhotonView>();

            if (spawnerView.name == "RatSpawner")
            {
                transform.SetParent(spawnerView.transform);
            }
        }
        
        public void Initialize(SnapToSurface surface, Transform spawnPoint)
        {
            _surface = surface;
            _returnPoint = spawnPoint;
            // _agent is fetched only here, so Pick and Return depend on Initialize having run
            // first.
            _agent = GetComponent<NavMeshAgent>();
            _agent.SetDestination(_surface.transform.position);
            
            Debug.Log(_surface.gameObject.layer);
            
            // The destination is already set, but a refused surface destroys the rat before it
            // moves.
            if (_surface.gameObject.layer == 11 ||
                _surface.gameObject.layer == 10)
            {
                Destroy(this.gameObject);
                Destroy(this);
                return;
            }
            if (_surface.GetComponentInParent<PassSurfaceScript>() ||
                _surface.GetComponent<PassSurfaceScript>())
            {
                Destroy(this.gameObject);
                Destroy(this);
                return;
            }
            StartCoroutine(Pick());
        }

        private IEnumerator<WaitUntil> Pick()
        {
            _agent.SetDestination(_surface.transform.position);
            
            // If the surface is destroyed on the way, the condition becomes true and the rat heads
            // home empty-handed.
            yield return new WaitUntil(() => _surface ? Vector3.Distance(transform.position, _surface.transform.position) <= 2f : true);
            
            if (_surface)
            {
                // The same refusal checks are made again on arrival; if one matches, the rat only
                // logs and leaves with nothing.
                if (_surface.gameObject.layer == 11 ||
                _surface.gameObject.layer == 10 || _surface.GetComponentInParent<PassSurfaceScript>()
                    || _surface.GetComponent<PassSurfaceScript>())
                {
                    Debug.Log("passsurface or canclean");
                }
                else
                {
                    // A surface that a player now holds keeps its item.
                    if (!_surface.holder ||
                        !_surface.holder.transform.parent.TryGetComponent<PlayerController>(out _))
                    {
                        var item = _surface.PickFromSurface();
                        // If PickFromSurface yields no item, the rat still returns.
                        if (item)
                        {
                            if (_isInServer)
                            {
                                // Sending the item's view ID lets every client, this one included,
                                // parent the same item to its copy of the rat. This means the item
                                // must carry a PhotonView.
                                _photonView.RPC("RPC_PickOnServer", RpcTarget.AllViaServer, item.GetComponent<PhotonView>().ViewID);
                            }
                            else
                            {
                                item.transform.SetParent(transform);
                                item.transform.localPosition = new Vector3(0f, 1f, 0);
                            }
                        }
                    }
                }
            }

            StartCoroutine(Return());
        }

        private IEnumerator<WaitUntil> Return()
        {
            _agent.SetDestination(_returnPoint.position);
            
            // The rat arrives home within 1 unit of the return point, but at the surface within 2
            // units.
            yield return new WaitUntil (() => Vector3.Distance(transform.position, _returnPoint.position) <= 1f);

            // Only the master client destroys a networked rat through MasterManager; any other
            // client, or an offline rat, destroys its copy locally.
            if (TryGetComponent(out PhotonView _) && PhotonNetwork.IsMasterClient)
            {
                MasterManager.NetworkDestroy(this.gameObject);
            }
            else
                Destroy(this.gameObject);
        }
        
        [PunRPC]
        void RPC_PickOnServer(int objId)
        {
            var item = PhotonNetwork.GetPhotonView(objId).transform;
            item.SetParent(transform);
            // Uses the same one-unit-up carry offset as the offline branch in Pick.
            item.localPosition = new Vector3(0f, 1f, 0);
        }
    }
}
