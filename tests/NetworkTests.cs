/*
 * Exercises MasterManager's network spawning and destruction and the registered custom
 * serialization. Each test joins a room as master through JoinAsMaster, and most then build an
 * online level with Level before stepping the engine. Level stores the GameManager and its timer
 * label in the two fields, and the serialization test reads them afterwards, so Level must run
 * before those fields are used. Network prefabs come from Prefab, which gives each a PhotonView so
 * that MasterManager can give copies view IDs and pass a parent's view ID as instantiation data.
 * Every test ends by asserting that the engine logged no errors.
 */
using System.Collections.Generic;
using System.Linq;
using Exemples;
using ExitGames.Client.Photon;
using GameManagement;
using Objects;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RoomManagement;
using ScriptableLevels;
using Server;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Jobs 29 and 30: network objects spawned and destroyed through MasterManager in an online level
    /// (this client the room's master), and MyCustomSerialization registered as Photon type 77.
    /// </summary>
    public class NetworkTests : WorldTest
    {
        /// <summary>
        /// Set by Level and stays null in tests that never call it.
        /// </summary>
        private GameManager _game;
        /// <summary>
        /// The label Level assigns as GameManager's timer text; the serialization test reads it to
        /// see what the master's broadcast displayed.
        /// </summary>
        private TMP_Text _timer;

        [Fact]
        public void Job29_NetworkObjects_PlayerGetsNameColourSkinAndAnimatorAndIsDestroyedThroughTheMaster()
        {
            // The custom properties drive NameSetter: SkinIndex 1 selects the second entry of
            // GameManager.skins, so the skin is named Skin1(Clone), and ColorIndex 2 comes out as
            // Color.green on the name label.
            JoinAsMaster(new Hashtable { { "Name", "Ann" }, { "SkinIndex", 1 }, { "ColorIndex", 2 } });
            Level();
            // Five frames give GameManager time to spawn the player and NameSetter time to attach
            // its skin and animator.
            Engine.Step(5);

            var player = Assert.Single(Object.FindObjectsOfType<PlayerController>());
            var skin = Assert.Single(player.GetComponentsInChildren<SkinSetter>());
            Assert.Equal("Skin1(Clone)", skin.name);
            // The skin carries the player's view ID as its only instantiation data and sits under
            // the player, whose private anim field points at the skin's Animator.
            Assert.Equal(new object[] { player.photonView.ViewID }, skin.photonView.InstantiationData);
            Assert.Same(skin.GetComponent<Animator>(), Engine.Get<Animator>(player, "anim"));
            Assert.Equal(("Ann", Color.green), (player.Name.text, player.Name.color));

            var skinId = skin.photonView.ViewID;
            // Destroying the player through the master also removes its skin: one frame later
            // neither the player object nor a view with the skin's ID exists.
            MasterManager.NetworkDestroy(player.gameObject);
            Engine.Step();
            Assert.False(player);
            Assert.Null(PhotonView.Find(skinId));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job29_NameSetter_KeepsTheDefaultsForMissingOrOutOfRangeProperties()
        {
            // SkinIndex 7 is past the two skins Level provides, ColorIndex is negative and Name is
            // absent, so each falls back to its default: Skin0, the prefab's Player label text and
            // white.
            JoinAsMaster(new Hashtable { { "SkinIndex", 7 }, { "ColorIndex", -1 } });
            Level();
            Engine.Step(5);

            var player = Assert.Single(Object.FindObjectsOfType<PlayerController>());
            Assert.Equal("Skin0(Clone)", Assert.Single(player.GetComponentsInChildren<SkinSetter>()).name);
            Assert.Equal(("Player", Color.white), (player.Name.text, player.Name.color));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job29_NetworkObjects_OnlyTheMasterSpawnsTheWaitingPlayersSkin()
        {
            JoinAsMaster();
            // A second player joins and takes over as master, so this client enters the level as a
            // non-master and does not spawn its own skin.
            PhotonServer.SwitchMaster(PhotonServer.JoinPlayer("Host"));
            Engine.Step();
            Level();
            Engine.Step(5); // the host's skin for this player is still on its way
            var player = Object.FindObjectOfType<PlayerController>();
            // While the skin is outstanding, NameSetter holds the player's transform in its
            // private _transforms list.
            Assert.Single(Engine.Get<List<Transform>>(Object.FindObjectOfType<NameSetter>(), "_transforms"));

            PhotonServer.SwitchMaster(PhotonNetwork.LocalPlayer); // the host left first
            // Once this client is master again, it spawns the waiting skin, and within three
            // frames the player has exactly one skin and a live animator.
            Engine.Step(3);
            Assert.Single(player.GetComponentsInChildren<SkinSetter>());
            Assert.True(Engine.Get<Animator>(player, "anim"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job29_NetworkObjects_FoodGoesUnderItsDispenserThenIntoItsWrapper()
        {
            JoinAsMaster();
            Level();
            // The dispenser needs only a PhotonView, whose ID is handed to MasterManager as the
            // parent.
            var dispenser = new GameObject("ObjectSpawner");
            var food = Prefab("Food", typeof(FoodObject));
            Engine.Set(food.GetComponent<FoodObject>(), "healthBar", food.AddComponent<Image>());
            var wrapper = Prefab("Wrapper", typeof(ObjectHandler));
            // The wrapper's layer is set so that the test can see it copied onto the food once
            // wrapped.
            wrapper.layer = 8;

            // Spawning with the dispenser's view ID places the food copy directly under the
            // dispenser.
            MasterManager.NetworkInstantiateSceneObjects(dispenser.AddComponent<PhotonView>().ViewID, food, Vector3.zero, Quaternion.identity);
            var foodCopy = dispenser.GetComponentInChildren<FoodObject>();
            Assert.Same(dispenser.transform, foodCopy.transform.parent);
            // Spawning the wrapper with the food's view ID nests them: the wrapper goes under the
            // food's dispenser, the food moves under the wrapper, records it as displayedObject
            // and takes the wrapper's layer 8.
            MasterManager.NetworkInstantiateSceneObjects(foodCopy.photonView.ViewID, wrapper, Vector3.zero, Quaternion.identity);
            var wrapperCopy = Object.FindObjectOfType<ObjectHandler>();
            Assert.Same(dispenser.transform, wrapperCopy.transform.parent);
            Assert.Same(wrapperCopy.transform, foodCopy.transform.parent);
            Assert.Same(wrapperCopy.gameObject, foodCopy.displayedObject);
            Assert.Equal(8, foodCopy.gameObject.layer);

            // Destroying the wrapper also destroys the food inside it.
            MasterManager.NetworkDestroy(wrapperCopy.gameObject);
            Engine.Step();
            Assert.False(wrapperCopy || foodCopy);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// A ClientScript or RatScript copy is parented only when its parent is named GameManager
        /// or RatSpawner respectively; under Table it stays at the root. In every case the spawn
        /// position is kept, and the parent's view ID is the instantiation data.
        /// </summary>
        [Theory]
        [InlineData(typeof(ClientScript), "GameManager", true)]
        [InlineData(typeof(ClientScript), "Table", false)]
        [InlineData(typeof(RatScript), "RatSpawner", true)]
        [InlineData(typeof(RatScript), "Table", false)]
        public void Job29_NetworkObjects_GuestsAndRatsParentOnlyUnderTheirSpawner(System.Type script, string parentName, bool parented)
        {
            JoinAsMaster();
            var parent = new GameObject(parentName).AddComponent<PhotonView>();
            var prefab = Prefab("Spawned", script, typeof(Animator));

            MasterManager.NetworkInstantiateSceneObjects(parent.ViewID, prefab, new Vector3(1, 0, 2), Quaternion.identity);
            var spawned = Object.FindObjectsOfType<PhotonView>().First();
            Assert.Equal(new object[] { parent.ViewID }, spawned.InstantiationData);
            Assert.Equal(parented ? parent.transform : null, spawned.transform.parent);
            Assert.Equal(new Vector3(1, 0, 2), spawned.transform.position);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job30_CustomSerialization_IsRegisteredAsType77AndWritesSixBigEndianInts()
        {
            JoinAsMaster();
            Level();
            Engine.Step();

            // After the level starts, type code 77 is registered with the server, which returns
            // the type and its write and read delegates.
            Assert.True(PhotonServer.TryGetRegisteredType(77, out var type, out var write, out var read));
            Assert.Equal(typeof(MyCustomSerialization), type);
            var bytes = write(new MyCustomSerialization
            {
                timerMinutes = 1, timerSeconds = 258, randomOrder = -1, randomOrderId = 3, score = 1, removeAtIndexInOrderList = -2
            });
            // Each field becomes four big-endian bytes in declaration order, 24 bytes in all: 1 is
            // 0,0,0,1; 258 is 0x0102, so 0,0,1,2; -1 is 255,255,255,255; -2 is 255,255,255,254.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 1, 2, 255, 255, 255, 255, 0, 0, 0, 3, 0, 0, 0, 1, 255, 255, 255, 254 }, bytes);
            // Reading the bytes back restores all six values, negatives included.
            var back = (MyCustomSerialization) read(bytes);
            Assert.Equal((1, 258, -1, 3, 1, -2),
                (back.timerMinutes, back.timerSeconds, back.randomOrder, back.randomOrderId, back.score, back.removeAtIndexInOrderList));
            // The master's first broadcast went out in this form and is what shows.
            Assert.Equal("05:00", _timer.text);
            Assert.Empty(Engine.Errors);
        }

        #region Scene

        /// <summary>An online level: GameManager and OrderManager with a view, the player prefab it spawns, NameSetter, a camera.</summary>
        private void Level()
        {
            // Objects created between BeginBuild and Play make up the Kitchen scene, and Play
            // starts it.
            Engine.BeginBuild("Kitchen");
            var manager = new GameObject("GameManager");
            manager.AddComponent<PhotonView>();
            _game = manager.AddComponent<GameManager>();
            // OrderManager's private queuePoints array is filled with an empty one.
            Engine.Set(manager.AddComponent<OrderManager>(), "queuePoints", new GameObject[0]);
            _timer = new GameObject("Timer").AddComponent<TMP_Text>();
            Engine.Set(_game, "timerText", _timer);
            Engine.Set(_game, "scoreText", new GameObject("Score").AddComponent<TMP_Text>());
            // Five minutes here is what the timer shows as 05:00 in the serialization test.
            Engine.Set(_game, "levelTimeMinutes", 5);
            // Two skin prefabs at indexes 0 and 1, chosen between by the SkinIndex property.
            _game.skins = new List<GameObject> { Prefab("Skin0", typeof(SkinSetter), typeof(Animator)), Prefab("Skin1", typeof(SkinSetter), typeof(Animator)) };

            var player = Prefab("Player", typeof(Rigidbody), typeof(PlayerController));
            var controller = player.GetComponent<PlayerController>();
            // The label starts as Player, which is the name kept when the player has no Name
            // property.
            controller.Name = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            controller.Name.text = "Player";
            controller.Name.transform.SetParent(player.transform);
            controller.skin = _game.skins[0];
            // cameraToSpawn and playerPrefab are private fields, so they are set by name through
            // Engine.Set.
            Engine.Set(controller, "cameraToSpawn", Engine.Prefab("PlayerCamera"));
            Engine.Set(_game, "playerPrefab", player);
            new GameObject("Names").AddComponent<NameSetter>();
            new GameObject("Camera").tag = "MainCamera";
            Engine.Play();
        }

        /// <summary>A network prefab: a PhotonView, then the components.</summary>
        private static GameObject Prefab(string name, params System.Type[] components)
        {
            var prefab = Engine.Prefab(name);
            prefab.AddComponent<PhotonView>();
            // Components are added in the order given, after the PhotonView.
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }

        #endregion
    }
}
