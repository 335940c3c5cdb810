using UnityEngine;

namespace Server
{
    /// <summary>
    /// Connection settings read by Connect: the nickname given to Photon and the game version that
    /// keeps players of different builds apart.
    /// </summary>
    [CreateAssetMenu(menuName = "Manager/GameSettings")]
    public class GameSettings : ScriptableObject
    {
        [SerializeField] private string gameVersion = "0.0.1";
        [SerializeField] private string nickName = "Chef";

        public string GameVersion => gameVersion;
        public string NickName => nickName;
    }
}
