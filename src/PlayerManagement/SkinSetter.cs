/*
 * On network spawn, it places this skin under the PhotonView whose ID arrives as the single
 * instantiation value and passes its Animator to that view's PlayerController; missing data, extra
 * data or an unknown ID leave the skin unparented.
 */
using Photon.Pun;
using UnityEngine;

namespace PlayerManagement {
    public class SkinSetter : MonoBehaviourPun, IPunInstantiateMagicCallback {
        public void OnPhotonInstantiate(PhotonMessageInfo info) {
            object[] instanceData = photonView.InstantiationData;
            if (instanceData == null || instanceData.Length != 1) {
                return;
            }
            
            PhotonView parentView = PhotonView.Find((int)instanceData[0]);
            if (!parentView) {
                return;
            }
            
            transform.SetParent(parentView.transform);
            parentView.GetComponent<PlayerController>().SetAnimator(GetComponent<Animator>());
        }
    }
}
