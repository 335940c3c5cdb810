using ExitGames.Client.Photon;
using GameManagement;
using LocalizationTools;
using Photon.Pun;
using Photon.Realtime;
using RoomManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every test starts from an empty world: the stand-ins reset, and the scripts' statics back
    /// to what a fresh start of the game has.
    /// </summary>
    public abstract class WorldTest
    {
        protected WorldTest()
        {
            Engine.Reset();
            LocalisationSystem.language = LocalisationSystem.Language.English;
            GameManager.Instance = null;
            OrderManager.Instance = null;
        }

        /// <summary>Connects and creates a room, as the lobby does, so that this client is its master.</summary>
        internal static void JoinAsMaster(Hashtable playerProperties = null)
        {
            PhotonNetwork.ConnectUsingSettings();
            Engine.Step();
            if (playerProperties != null) PhotonNetwork.SetPlayerCustomProperties(playerProperties);
            PhotonNetwork.JoinOrCreateRoom("Room", new RoomOptions { MaxPlayers = 4 }, null);
            Engine.Step();
            Assert.True(PhotonNetwork.IsMasterClient);
        }
    }
}
