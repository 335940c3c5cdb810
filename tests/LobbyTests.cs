/*
 * Exercises the online flow from the main menu through the lobby scene to the start of a level,
 * against PhotonServer, which lists and removes rooms, joins and drops players, delivers RPCs and
 * queries the SQL lobby. BuildLobby assembles the lobby scene from code and wires private fields
 * by name, and GoOnline then connects and joins the lobby as Chef. Network actions show their
 * effects only after Engine.Step or Engine.Run, so each assertion follows a step. Rows and
 * RowColors read each listing row's text and colour in child order.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Lobby;
using MainMenu;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 3 to 7: going online, creating, browsing and joining rooms, the room panel, leaving and
    /// settings; the lobby scene as the game joins it, on the Photon stand-in.
    /// </summary>
    public class LobbyTests : WorldTest
    {
        /// <summary>
        /// Rooms are listed in this typed lobby. Queries such as "C0 = 1" filter on the C0 room
        /// property, which the tests expect to hold the selected level's index: 0 for the kitchen,
        /// 1 for the bar.
        /// </summary>
        private static readonly TypedLobby SqlLobby = new TypedLobby("lobby", LobbyType.SqlLobby);

        /// <summary>
        /// BuildLobby fills these fields. xUnit creates a new instance for each test, so no test
        /// sees another's scene objects.
        /// </summary>
        private RoomsCanvases _canvases;
        private CreateRoomMenu _create;
        private TMP_Text _newRoomName, _roomName, _playerCount, _readyText, _placeholder;
        private Slider _maxPlayers;
        private Transform _roomRows, _playerRows, _skinHolder;
        private LevelSelector _selector;
        private PlayerListingMenu _panel;
        private PlayerSelection _selection;
        private LeaveRoomMenu _leave;
        private TMP_InputField _nameField;
        private GameObject _settings;
        private Button _play;

        [Fact]
        public void Job3_GoOnline_ConnectsJoinsTheLobbyAndLoadsSceneOne()
        {
            // Only the two registered scenes can load. The objects built next belong to Main Menu.
            Engine.SetScenes("Main Menu", "Lobby");
            Engine.BeginBuild("Main Menu");
            var menu = Make<MainMenuScript>("Menu");
            var connect = Make<Connect>("Connect");
            var button = Make<TMP_Text>("LobbyButton");
            Set(connect, "lobbyButton", button);
            Set(menu, "connectScript", connect);
            Engine.Play();

            // The server drops the first attempt.
            PhotonServer.DropClient(DisconnectCause.ServerTimeout);
            // The first attempt meets the dropped connection. After a step the button shows the
            // cause and the menu scene stays active.
            menu.JoinLobby();
            Assert.Equal("Connecting to server ...", button.text);
            Engine.Step();
            Assert.Equal("Disconnected because ServerTimeout", button.text);
            Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);

            // The second attempt goes through: the button shows the nickname and the Lobby scene
            // loads.
            menu.JoinLobby();
            Engine.Step();
            Assert.Equal("Chef", button.text);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            // Joining the lobby itself takes one more step.
            Engine.Step();
            Assert.True(PhotonNetwork.InLobby);
            Assert.Equal(("Chef", "0.0.1"), (PhotonNetwork.NickName, PhotonNetwork.GameVersion));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job4_CreateRoom_BlankNameTakesTheNicknameAndTheLevelType()
        {
            BuildLobby();
            GoOnline();
            // Opening settings first lets the test check below that creating a room closes them.
            _canvases.ToggleSettings();
            // One step right reaches the last level, which turns its right arrow off and the left
            // one on.
            _selector.Right();
            Assert.Equal("The bar", _selector.display.text);
            Assert.True(_selector.left.interactable);
            Assert.False(_selector.right.interactable);

            // A blank name is replaced by the nickname, and the room takes the selected level's
            // index, 1, in C0.
            CreateRoom(" ", 3);

            var room = PhotonNetwork.CurrentRoom;
            Assert.Equal(("Chef", 3), (room.Name, (int) room.MaxPlayers));
            Assert.True(PhotonNetwork.IsMasterClient);
            // The room appears only under the bar's level value.
            Assert.Equal("Chef", Assert.Single(PhotonServer.Query(SqlLobby, "C0 = 1")).Name);
            Assert.Empty(PhotonServer.Query(SqlLobby, "C0 = 0"));
            Assert.True(_canvases.CurrentRoomCanvas.gameObject.activeSelf);
            Assert.False(_settings.activeSelf);
            Assert.Equal("Chef", _roomName.text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job5_BrowseAndJoin_ListsTheRoomsOfTheLevelTypeAndJoinsOne()
        {
            // Pasta and Bar are in the SQL lobby with different level values. Elsewhere sits in
            // the default lobby and is never listed.
            PhotonServer.ListRoom("Pasta", SqlLobby, new Hashtable { { "C0", 0 } }, 1, 4);
            PhotonServer.ListRoom("Bar", SqlLobby, new Hashtable { { "C0", 1 } }, 2, 3);
            PhotonServer.ListRoom("Elsewhere", null, new Hashtable { { "C0", 0 } }, 1, 4);
            BuildLobby();
            GoOnline();
            // One second refreshes the list. Each row reads "name (players/max)".
            Engine.Run(1);
            Assert.Equal(new[] { "Pasta (1/4)" }, Rows(_roomRows));

            // The list is replaced, not appended: the removed room goes and the new one appears
            // alone.
            PhotonServer.RemoveRoom("Pasta");
            PhotonServer.ListRoom("Soup", SqlLobby, new Hashtable { { "C0", 0 } }, 1, 2);
            Engine.Run(1);
            Assert.Equal(new[] { "Soup (1/2)" }, Rows(_roomRows));

            // Switching to the bar lists only rooms whose C0 is 1.
            _selector.Right();
            Engine.Run(1);
            Assert.Equal(new[] { "Bar (2/3)" }, Rows(_roomRows));

            _canvases.ToggleSettings();
            // Clicking the row joins Bar. Its two players plus Chef make three player rows, the
            // room rows are cleared, and settings close.
            _roomRows.GetChild(0).GetComponent<RoomListing>().OnClick_Button();
            Engine.Step();
            Assert.Equal("Bar", PhotonNetwork.CurrentRoom.Name);
            Assert.True(_canvases.CurrentRoomCanvas.gameObject.activeSelf);
            Assert.False(_settings.activeSelf);
            Assert.Equal(3, _playerRows.childCount);
            Assert.Equal(0, _roomRows.childCount);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job6_RoomPanel_ListsPlayersPublishesChoicesAndStartsWhenFullAndReady()
        {
            BuildLobby();
            GoOnline();
            CreateRoom("Soup", 3);
            Assert.Equal(("Soup", "Chef"), (_roomName.text, _placeholder.text));
            // Clicking start alone in the room does not load a level.
            _panel.OnClick_StartGame();
            Engine.Step();
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            var ann = PhotonServer.JoinPlayer("Ann");
            Engine.Step();
            Assert.Equal("Players in the room (2/3) :", _playerCount.text);
            Assert.Equal("Waiting for players...", _readyText.text);

            // Name, colour and skin are published as player properties Name, ColorIndex and
            // SkinIndex.
            _nameField.text = "Bob";
            _panel.ChangePlayerName();
            _panel.ChangeColorIndex(2);
            _selection.ChangeSelection(1);
            Engine.Step();
            Assert.Equal(new[] { "Bob\n(Not Ready)", "Ann\n(Not Ready)" }, Rows(_playerRows));
            // The master's row takes masterClientColor, magenta as BuildLobby sets it.
            Assert.Equal(new[] { Color.magenta, Color.white }, RowColors());
            var mine = PhotonNetwork.LocalPlayer.CustomProperties;
            Assert.Equal(("Bob", 1, 2), ((string) mine["Name"], (int) mine["SkinIndex"], (int) mine["ColorIndex"]));
            Assert.Equal(Color.green, _placeholder.color);
            // The holder keeps one child, now the chosen skin's clone, and the right arrow is off
            // on the last skin.
            Assert.Equal((1, "Skin1(Clone)"), (_skinHolder.childCount, _skinHolder.GetChild(0).name));
            Assert.False(Engine.Get<Button>(_selection, "right").interactable);

            // A third player fills the room of three, which then becomes closed and invisible.
            var cid = PhotonServer.JoinPlayer("Cid");
            Engine.Step();
            Assert.False(PhotonNetwork.CurrentRoom.IsOpen || PhotonNetwork.CurrentRoom.IsVisible);
            // Only one of the two others is ready, so the master's start click loads nothing.
            Ready(ann);
            Assert.Equal("Waiting for Clients to be ready", _readyText.text);
            _panel.OnClick_StartGame();
            Engine.Step();
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);

            // With every other player ready, start shows "Loading...", disables the play button
            // and loads Kitchen, the selected level's scene.
            Ready(cid);
            Assert.Equal("Cid\n(Ready)", Rows(_playerRows)[2]);
            Assert.Equal("Start Game", _readyText.text);
            _panel.OnClick_StartGame();
            Assert.Equal(("Loading...", false), (_readyText.text, _play.enabled));
            Engine.Step();
            Assert.Equal("Kitchen", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job6_RoomPanel_APlayerLeavingAFullRoomReopensIt()
        {
            BuildLobby();
            GoOnline();
            // A room of two becomes full when Ann joins and drops out of lobby queries.
            CreateRoom("Soup", 2);
            var ann = PhotonServer.JoinPlayer("Ann");
            Engine.Step();
            Assert.Empty(PhotonServer.Query(SqlLobby, ""));

            // When Ann leaves, the room reopens, shows up in queries again and the panel returns
            // to one player.
            PhotonServer.LeavePlayer(ann);
            Engine.Step();
            Assert.Equal("Soup", Assert.Single(PhotonServer.Query(SqlLobby, "")).Name);
            Assert.True(PhotonNetwork.CurrentRoom.IsOpen);
            Assert.Equal(new[] { "Chef\n(Not Ready)" }, Rows(_playerRows));
            Assert.Equal("Players in the room (1/2) :", _playerCount.text);
            Assert.Equal("Waiting for players...", _readyText.text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job6_RoomPanel_ANonMasterTogglesReady()
        {
            // Bar already holds one player, who stays master. Chef joins as a non-master and sees
            // "Ready ?".
            PhotonServer.ListRoom("Bar", SqlLobby, new Hashtable { { "C0", 0 } }, 1, 2);
            BuildLobby();
            GoOnline();
            PhotonNetwork.JoinRoom("Bar");
            Engine.Step();
            Assert.Equal("Ready ?", _readyText.text);

            // For a non-master, start toggles its own ready state. The first click marks Chef
            // ready, and the row follows after a step.
            _panel.OnClick_StartGame();
            Assert.Equal("Waiting for MasterClient", _readyText.text);
            Engine.Step();
            Assert.Equal(new[] { "Player 1\n(Not Ready)", "Chef\n(Ready)" }, Rows(_playerRows));
            Assert.Equal(new[] { Color.magenta, Color.white }, RowColors());

            // A second click clears the ready state and loads nothing.
            _panel.OnClick_StartGame();
            Engine.Step();
            Assert.Equal("Ready ?", _readyText.text);
            Assert.Equal("Chef\n(Not Ready)", Rows(_playerRows)[1]);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job7_LeaveAndSettings_LeaveGoesBackToBrowsingAndMainMenuDisconnects()
        {
            BuildLobby();
            GoOnline();
            CreateRoom("Soup", 2);
            _canvases.ToggleSettings();
            Assert.True(_settings.activeSelf);

            // Leaving hides the room canvas and settings at once. The room list shows rooms again
            // once the leave has gone through, here after 1.1 s.
            _leave.OnClick_LeaveRoom();
            Assert.False(_canvases.CurrentRoomCanvas.gameObject.activeSelf);
            Assert.False(_settings.activeSelf);
            PhotonServer.ListRoom("Pasta", SqlLobby, new Hashtable { { "C0", 0 } }, 1, 4);
            Engine.Run(1.1f);
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Equal(0, _playerRows.childCount);
            Assert.Equal(new[] { "Pasta (1/4)" }, Rows(_roomRows));

            // Going back to the main menu disconnects and loads the Main Menu scene.
            _canvases.MainMenu();
            Engine.Step();
            Assert.False(PhotonNetwork.IsConnected);
            Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job7_LeaveAndSettings_AMasterSwitchLeavesTheRoom()
        {
            // Bar's only existing player is the master. Its leaving makes Chef leave the room and
            // return to the lobby within two steps.
            var bar = PhotonServer.ListRoom("Bar", SqlLobby, new Hashtable { { "C0", 0 } }, 1, 3);
            BuildLobby();
            GoOnline();
            PhotonNetwork.JoinRoom("Bar");
            Engine.Step();

            PhotonServer.LeavePlayer(bar.Players.Values.First());
            Engine.Step(2);
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.True(PhotonNetwork.InLobby);
            Assert.False(_canvases.CurrentRoomCanvas.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        #region Scene

        /// <summary>Connects and joins the lobby as Connect does.</summary>
        private static void GoOnline()
        {
            // One step completes the connection and another the lobby join, matching what Connect
            // does.
            PhotonNetwork.NickName = "Chef";
            PhotonNetwork.ConnectUsingSettings();
            Engine.Step();
            PhotonNetwork.JoinLobby();
            Engine.Step();
        }

        /// <summary>Types the room name, sets the slider and clicks create.</summary>
        private void CreateRoom(string name, int maxPlayers)
        {
            // A step follows the click so the room creation completes before the test asserts.
            _newRoomName.text = name;
            _maxPlayers.value = maxPlayers;
            _create.OnClick_CreateRoom();
            Engine.Step();
        }

        /// <summary>That player clicks ready on its side: its RPC, then its published property.</summary>
        private void Ready(Player player)
        {
            // Both updates are sent before a single step, so the panel handles them together.
            PhotonServer.ReceiveRpc(player, _panel.photonView, "RPC_ChangeReadyState", player, true);
            PhotonServer.SetPlayerProperties(player, new Hashtable { { "Ready", true } });
            Engine.Step();
        }

        /// <summary>The lobby scene: room browser and creation, the room canvas (hidden), settings, level selector.</summary>
        private void BuildLobby()
        {
            // Registers every scene the lobby tests load, including both level scenes the selector
            // names.
            Engine.SetScenes("Main Menu", "Lobby", "Kitchen", "Bar");
            Engine.BeginBuild("Lobby");
            _canvases = Make<RoomsCanvases>("Canvases");
            var createOrJoin = Make<CreateOrJoinRoomCanvas>("CreateOrJoin", _canvases);
            _create = Make<CreateRoomMenu>("Create", createOrJoin);
            _newRoomName = Make<TMP_Text>("RoomName", _create);
            _maxPlayers = Make<Slider>("MaxPlayers", _create);
            Set(_create, "roomName", _newRoomName, "maxPlayers", _maxPlayers);
            var rooms = Make<RoomListingMenu>("Rooms", createOrJoin);
            _roomRows = Node("Content", rooms);
            Set(rooms, "roomListing", Row<RoomListing>("RoomRow"), "content", _roomRows);
            Set(createOrJoin, "createRoomMenu", _create, "roomListingMenu", rooms);

            var room = Make<CurrentRoomCanvas>("Room", _canvases);
            _panel = Make<PlayerListingMenu>("Players", room);
            // The panel needs a PhotonView to receive ready-state RPCs.
            _panel.gameObject.AddComponent<PhotonView>();
            _playerRows = Node("Content", _panel);
            var listing = Row<PlayerListing>("PlayerRow");
            // BuildLobby sets the master row colour that the row-colour assertions compare
            // against.
            Set(listing, "masterClientColor", Color.magenta);
            _play = Make<Button>("Play", _panel);
            _readyText = Make<TMP_Text>("ReadyText", _panel);
            _playerCount = Make<TMP_Text>("PlayerNumber", _panel);
            _roomName = Make<TMP_Text>("RoomName", _panel);
            _nameField = Make<TMP_InputField>("NameField", _panel);
            _placeholder = Make<TMP_Text>("Placeholder", _nameField);
            _nameField.placeholder = _placeholder;
            _leave = Make<LeaveRoomMenu>("Leave", room);
            _selection = Make<PlayerSelection>("Skins", room);
            _skinHolder = Node("Holder", _selection);
            // A starting skin sits in the holder, and choosing a skin must leave only the new
            // clone there.
            Node("Skin0", _skinHolder);
            Set(_selection, "menu", _panel, "skins", new[] { Engine.Prefab("Skin0"), Engine.Prefab("Skin1") },
                "left", Make<Button>("Left", _selection), "right", Make<Button>("Right", _selection), "skinHolder", _skinHolder);
            // Settings start hidden, and ToggleSettings shows them.
            _settings = new GameObject("Settings");
            _settings.SetActive(false);

            _selector = Make<LevelSelector>("Levels");
            _selector.levelList = new[] { "The kitchen", "The bar" }.ToList();
            _selector.levelNames = new[] { "Kitchen", "Bar" }.ToList();
            _selector.display = Make<TextMeshProUGUI>("Display", _selector);
            _selector.left = Make<Button>("Left", _selector);
            _selector.right = Make<Button>("Right", _selector);
            Set(_selector, "createRoomMenu", _create, "roomListing", rooms);
            // The panel reads the level selector to decide which scene to load at start.
            Set(_panel, "playerListing", listing, "content", _playerRows, "playButton", _play, "readyText", _readyText,
                "playerNumber", _playerCount, "roomName", _roomName, "inputField", _nameField, "LevelSelector", _selector);
            Set(room, "playerListingMenu", _panel, "leaveRoomMenu", _leave);
            Set(_canvases, "createOrJoinRoomCanvas", createOrJoin, "currentRoomCanvas", room, "settingsCanvas", _settings);
            // The room canvas starts hidden, as when browsing rooms, and is shown only after
            // creating or joining a room.
            room.gameObject.SetActive(false);
            // Play starts the scene only after every field is wired.
            Engine.Play();
        }

        /// <summary>A row prefab: the script and the text it writes.</summary>
        private static T Row<T>(string name) where T : Component
        {
            // A row prefab carries its script and the TMP_Text that the script writes and Rows
            // reads.
            var prefab = Engine.Prefab(name);
            var row = prefab.AddComponent<T>();
            Set(row, "text", prefab.AddComponent<TMP_Text>());
            return row;
        }

        /// <summary>
        /// Row texts in child order, so assertions also check ordering.
        /// </summary>
        private static string[] Rows(Transform content) =>
            Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<TMP_Text>().text).ToArray();

        private Color[] RowColors() =>
            Enumerable.Range(0, _playerRows.childCount).Select(i => _playerRows.GetChild(i).GetComponent<TMP_Text>().color).ToArray();

        private static T Make<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static Transform Node(string name, Component parent)
        {
            var node = new GameObject(name).transform;
            node.SetParent(parent.transform);
            return node;
        }

        /// <summary>
        /// Arguments alternate between field name and value. An odd count would make the last
        /// name's value index go out of range.
        /// </summary>
        private static void Set(object target, params object[] fieldsAndValues)
        {
            for (var i = 0; i < fieldsAndValues.Length; i += 2) Engine.Set(target, (string) fieldsAndValues[i], fieldsAndValues[i + 1]);
        }

        #endregion
    }
}
