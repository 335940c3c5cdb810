/*
 * Checks the main menu, the single-player level picker, the level's result screen and the in-game
 * settings, building each scene from code and driving it with simulated frames and time. Make and
 * Hidden create parented objects, Hidden's inactive, and private fields are wired by name through
 * Engine.Set before Engine.Play starts the scene. ToEndScreen leaves a LevelGodScript with a score
 * and thresholds, then loads the victory scene, whose canvas BuildEndCanvas builds on load.
 * Assertions read active flags, texts, colours, positions, and the Discord presence through
 * DiscordClient.Shown.
 */
using System.Collections.Generic;
using System.Linq;
using AudioManagement;
using Discord;
using GameManagement;
using LocalizationTools;
using MainMenu;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RichPresence;
using RoomManagement;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 1, 2, 16 and 17: the main menu, the level picker, the end screen and the in-game settings.
    /// </summary>
    public class MenuTests : WorldTest
    {
        /// <summary>
        /// Opaque white. A star counts as lit when its colour converts to this; BuildEndCanvas
        /// starts every star black.
        /// </summary>
        private static readonly Color32 _lit = new Color32(255, 255, 255, 255);

        private static T Make<T>(string name, GameObject parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static GameObject Hidden(string name, GameObject parent = null)
        {
            var go = Make<Transform>(name, parent).gameObject;
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Positions within 1e-3 units count as equal, absorbing float error from the animated
        /// moves.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        private static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>The main menu: camera, fridge door, main buttons, two hidden canvases and the level description.</summary>
        private static MainMenuScript Menu()
        {
            // One step after Play lets the menu run a frame before the test acts on it.
            Engine.BeginBuild();
            var menu = Make<MainMenuScript>("Menu");
            var main = new GameObject("Main canvas");
            Make<Button>("Play", main);
            Make<Button>("Online", main);
            Engine.Set(menu, "cam", new GameObject("Camera"));
            Engine.Set(menu, "fridgeDoor", new GameObject("Fridge door"));
            Engine.Set(menu, "mainCanvas", main);
            Engine.Set(menu, "canvas", new[] { Hidden("Solo"), Hidden("Settings") });
            Engine.Set(menu, "levelDescription", Hidden("Level description"));
            Engine.Play();
            Engine.Step();
            return menu;
        }

        [Fact]
        public void Job1_MainMenu_OpenShowsOneCanvas_CloseBringsButtonsBack_ExitQuits()
        {
            var menu = Menu();
            var cam = Engine.Get<GameObject>(menu, "cam").transform;
            var door = Engine.Get<GameObject>(menu, "fridgeDoor").transform;
            var main = Engine.Get<GameObject>(menu, "mainCanvas");
            var buttons = main.GetComponentsInChildren<Button>();
            var canvases = Engine.Get<GameObject[]>(menu, "canvas");
            var description = Engine.Get<GameObject>(menu, "levelDescription");

            // Opening menu 1 shows the second canvas by 1.4 s, with the main buttons gone. The
            // level description appears only by 1.5 s, when the camera and the door at 150° have
            // reached their targets.
            menu.OpenMenu(1);
            Engine.Run(1.4f);
            Assert.True(canvases[1].activeSelf);
            Assert.False(canvases[0].activeSelf);
            Assert.True(main.activeSelf);
            Assert.Empty(main.GetComponentsInChildren<Button>());
            Assert.False(description.activeSelf);
            Engine.Run(0.1f);
            Assert.True(description.activeSelf);
            Near(new Vector3(-2.5f, -0.55f, 1.25f), cam.position);
            Assert.Equal(150f, door.eulerAngles.y, 2);

            // Closing hides the canvases and the description at once. The main buttons return only
            // after a full second, and the camera and door go back to zero.
            menu.CloseMenu();
            Assert.All(canvases, c => Assert.False(c.activeSelf));
            Assert.False(description.activeSelf);
            Engine.Run(0.9f);
            Assert.Empty(main.GetComponentsInChildren<Button>());
            Engine.Run(0.1f);
            Assert.All(buttons, b => Assert.True(b.gameObject.activeSelf));
            Near(Vector3.zero, cam.position);
            Near(Vector3.zero, door.eulerAngles);

            Assert.False(Engine.QuitRequested);
            // QuitRequested records the quit request in place of closing the application.
            menu.ExitGame();
            Assert.True(Engine.QuitRequested);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job2_LevelPicker_ShowsLevelInLanguage_ArrowsOffAtEnds_LoadsIntro()
        {
            Engine.SetScenes("Main Menu", "Level 2 (Intro)");
            Engine.BeginBuild("Main Menu");
            var picker = Make<SinglePlayerSelector>("Picker");
            var icons = new[] { new Sprite(), new Sprite() };
            var left = Make<Button>("Left");
            var right = Make<Button>("Right");
            var icon = Make<Image>("Icon");
            var text = new Dictionary<string, TextMeshProUGUI>();
            foreach (var field in new[] { "textDisplay", "buttonText", "languageText", "descriptionText" })
                Engine.Set(picker, field, text[field] = Make<TextMeshProUGUI>(field));
            Engine.Set(picker, "levelIcons", icons);
            Engine.Set(picker, "levelText", new[] { "Level 1", "Level 2" });
            Engine.Set(picker, "levelDescriptionEN", new[] { "The bar", "The classroom" });
            Engine.Set(picker, "levelDescriptionFR", new[] { "Le bar", "La classe" });
            Engine.Set(picker, "left", left);
            Engine.Set(picker, "right", right);
            Engine.Set(picker, "levelIconDisplay", icon);
            Engine.Play();
            Engine.Step();
            // The picker starts at level 0 with its icon and English description.
            Assert.Equal("Play Level 1", text["buttonText"].text);
            Assert.Same(icons[0], icon.sprite);
            Assert.Equal("The bar", text["descriptionText"].text);

            // Moving to the last level shows its name, button text, description and icon, and
            // turns off the right arrow.
            picker.ChangeSelection(1);
            Assert.Equal(("Level 2", "Play Level 2", "The classroom"),
                (text["textDisplay"].text, text["buttonText"].text, text["descriptionText"].text));
            Assert.Same(icons[1], icon.sprite);
            Assert.True(left.interactable);
            Assert.False(right.interactable);

            // Each call switches the language, French then back to English. The description
            // follows both the language and the selected level.
            picker.ChangeLanguage();
            Assert.Equal(LocalisationSystem.Language.French, LocalisationSystem.language);
            Assert.Equal("Language: French", text["languageText"].text);
            Assert.Equal("La classe", text["descriptionText"].text);
            picker.ChangeSelection(-1);
            Assert.Equal("Le bar", text["descriptionText"].text);
            Assert.False(left.interactable);
            Assert.True(right.interactable);
            picker.ChangeLanguage();
            Assert.Equal("Language: English", text["languageText"].text);
            Assert.Equal("The bar", text["descriptionText"].text);

            picker.ChangeSelection(1);
            // The button shows the loading text at once, and the intro scene of the chosen level
            // loads after a step.
            picker.PlaySingleGame();
            Assert.Equal("Loading Level 2", text["buttonText"].text);
            Engine.Step();
            Assert.Equal("Level 2 (Intro)", Scene);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>The result scene's end canvas, as the level's GameManager finds it loaded.</summary>
        private static void BuildEndCanvas()
        {
            var canvas = Make<EndCanvasScript>("End canvas");
            // The canvas's TextMeshProUGUI children go in this order, so index 1 is ScoreText when
            // the test reads it.
            foreach (var name in new[] { "TitleText", "ScoreText", "T1Text", "T2Text", "T3Text" })
                Make<TextMeshProUGUI>(name, canvas.gameObject);
            foreach (var name in new[] { "Star1", "Star2", "Star3" })
                Make<Image>(name, canvas.gameObject).color = Color.black;
            canvas.Mainmusic = Make<AudioSource>("Menu music");
        }

        /// <summary>A level god left by the level, then the result scene.</summary>
        private static EndCanvasScript ToEndScreen(int score)
        {
            // The god is built in its own scene and survives the load of the result scene, which
            // then reads its score and thresholds.
            Engine.BeginBuild();
            var god = Make<LevelGodScript>("LevelGod");
            god.score = score;
            god.thresholds = new List<int> { 10, 20, 40 };
            Engine.Play();
            Engine.Step();
            SceneManager.LoadScene("Level 1 (Victory)");
            Engine.Step();
            return Object.FindObjectOfType<EndCanvasScript>();
        }

        [Fact]
        public void Job16_EndScreen_ShowsThresholds_CountsScoreLightingStars_RestartsOrGoesToMenu()
        {
            Engine.SetScenes("Main Menu", "Level 1", "Level 1 (Victory)");
            // Each load of the victory scene builds a fresh end canvas.
            Engine.OnLoad("Level 1 (Victory)", BuildEndCanvas);
            Engine.BeginBuild("Level 1");
            var music = Make<MusicManagement>("Music");
            var levelMusic = music.track = Make<AudioSource>("Level music");
            var status = Make<StatusManagement>("Discord");
            Engine.Play();

            var end = ToEndScreen(25);
            var text = end.GetComponentsInChildren<TextMeshProUGUI>().ToDictionary(t => t.name, t => t.text);
            // The titles and thresholds are set on load, while the score text stays blank until
            // the count starts.
            var stars = end.GetComponentsInChildren<Image>();
            Assert.Equal(new[] { "Level 1 ", "", "10", "20", "40" },
                new[] { "TitleText", "ScoreText", "T1Text", "T2Text", "T3Text" }.Select(n => text[n]));
            // After one step the god has been removed and the count shows 10, lighting the first
            // star (threshold 10).
            Engine.Step();
            Assert.Null(Object.FindObjectOfType<LevelGodScript>());
            Assert.Equal("Accumulated Score: 10", end.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
            Assert.Equal(new[] { true, false, false }, stars.Select(s => _lit.Equals((Color32) s.color)));
            // Five more steps finish the count at 25, which lights the stars for 10 and 20 but not
            // 40.
            Engine.Step(5);
            Assert.Equal("Accumulated Score: 25", end.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
            Assert.Equal(new[] { true, true, false }, stars.Select(s => _lit.Equals((Color32) s.color)));

            // Restart reloads the level the score came from.
            end.Restart();
            Engine.Step();
            Assert.Equal("Level 1", Scene);

            end = ToEndScreen(0);
            // Sets a post-game presence, so the test can see the main menu replace it.
            status.PostGame("Level 1", "Post-game: Victory");
            // Going to the menu hands the music manager the end canvas's menu music and stops the
            // level track.
            end.MainMenu();
            Engine.Step();
            Assert.Equal("Main Menu", Scene);
            Assert.Same(end.Mainmusic, music.track);
            Assert.True(end.Mainmusic && end.Mainmusic.isPlaying);
            Assert.False(levelMusic.isPlaying);
            Assert.Equal("In the Main Menu", DiscordClient.Shown?.State);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        [InlineData(true, false)]
        public void Job17_InGameSettings_TogglesAndQuitsToMainMenu(bool online, bool master)
        {
            Engine.SetScenes("Main Menu", "Level 1");
            // Online, the client connects and then either creates the room as master or joins a
            // listed room of one player as non-master.
            if (online)
            {
                PhotonNetwork.ConnectUsingSettings();
                Engine.Step();
                if (master) PhotonNetwork.JoinOrCreateRoom("Room", new RoomOptions { MaxPlayers = 2 }, null);
                else
                {
                    PhotonServer.ListRoom("Room", null, null, 1, 2);
                    PhotonNetwork.JoinRoom("Room");
                }
                Engine.Step();
                Assert.Equal(master, PhotonNetwork.IsMasterClient);
            }
            Engine.BeginBuild("Level 1");
            Make<StatusManagement>("Discord");
            var level = new GameObject("GameManager");
            if (online) level.AddComponent<PhotonView>();
            // No queue points, so the level starts without guest queues.
            Engine.Set(level.AddComponent<OrderManager>(), "queuePoints", new GameObject[0]);
            var game = level.AddComponent<GameManager>();
            Engine.Set(game, "levelTimeMinutes", 2);
            Engine.Set(game, "timerText", Make<TextMeshProUGUI>("Timer"));
            Engine.Set(game, "scoreText", Make<TextMeshProUGUI>("Score"));
            var settings = Make<SettingsInGame>("Settings");
            if (online) settings.gameObject.AddComponent<PhotonView>();
            var canvas = Hidden("Settings canvas");
            Engine.Set(settings, "canvasSettings", canvas);
            Engine.Play();
            // After a second of play, the presence shows an in-game state.
            Engine.Run(1f);
            Assert.StartsWith("In a game", DiscordClient.Shown?.Details);

            // Each toggle flips the settings canvas.
            settings.Toggle();
            Assert.True(canvas.activeSelf);
            settings.Toggle();
            Assert.False(canvas.activeSelf);

            // Quitting takes two steps to reach the main menu, and in every case leaves the client
            // disconnected and outside any room.
            settings.Quit();
            Engine.Step(2);
            Assert.Equal("Main Menu", Scene);
            Assert.Equal("In the Main Menu", DiscordClient.Shown?.State);
            Assert.False(PhotonNetwork.IsConnected);
            Assert.Null(PhotonNetwork.CurrentRoom);
            Assert.Empty(Engine.Errors);
        }
    }
}
