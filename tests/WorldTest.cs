using GameManagement;
using LocalizationTools;
using RoomManagement;
using UnityEngine;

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
    }
}
