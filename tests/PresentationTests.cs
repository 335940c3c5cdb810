/*
 * Drives the music, volume, rich-presence, localisation, dialogue, camera-point and ladder scripts
 * through the test engine. Each test builds a scene with BeginBuild, fills private fields with
 * Engine.Set and calls Play. It then advances time with Step or Run and checks the visible state.
 * Make, Trigger and Box create the scene objects, Music and Volume build ready audio setups,
 * Dialogue builds linked dialogue assets, and Hold simulates holding a key for some seconds.
 * Scenes registered with SetScenes and OnLoad let the persistence tests load a second scene that
 * brings its own manager and check that the first one remains the only instance.
 */
using System.Linq;
using AudioManagement;
using CinematicManagement;
using CinematicManagement.DialogueSystem;
using Discord;
using DialogueSystem;
using GameManagement;
using LocalizationTools;
using PlayerManagement;
using RichPresence;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 18 to 23: music and volume, rich presence, localisation, dialogue, camera points and ladders.
    /// </summary>
    public class PresentationTests : WorldTest
    {
        /// <summary>
        /// Creates a new object with the given name, optionally under parent, adds one component T
        /// and returns that component.
        /// </summary>
        private static T Make<T>(string name, GameObject parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Compares positions within 0.001 units, so that small floating error from physics or
        /// tweening doesn't fail the test.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        /// <summary>
        /// Presses the key, advances the engine by the given seconds, releases it, then steps one
        /// more frame before control returns to the assertions.
        /// </summary>
        private static void Hold(KeyCode key, float seconds)
        {
            Engine.Press(key);
            Engine.Run(seconds);
            Engine.Release(key);
            Engine.Step();
        }

        #region Music, volume and presence

        /// <summary>A music manager playing the track on its own object.</summary>
        private static MusicManagement Music(string track, bool lite = false)
        {
            // The AudioSource and the MusicManagement share one object, named after the track.
            var music = Make<AudioSource>(track).gameObject.AddComponent<MusicManagement>();
            music.track = music.GetComponent<AudioSource>();
            // With IsLite true the manager ignores its calls, as the lite-mode test checks.
            music.IsLite = lite;
            return music;
        }

        [Fact]
        public void Job18_Music_OneInstanceKeepsItsTrack_StopFadesNextIn_TransitionFadesOut()
        {
            // Main Menu is built here; Level 1 creates a second music manager on load, and that
            // second one must give way to the first.
            Engine.SetScenes("Main Menu", "Level 1");
            Engine.OnLoad("Level 1", () => Music("Level copy"));
            Engine.BeginBuild("Main Menu");
            var music = Music("Menu music");
            // Kept to check that the surviving manager still holds the menu track after the load.
            var menuTrack = music.track;
            Engine.Play();
            Engine.Step();
            SceneManager.LoadScene("Level 1");
            Engine.Step(2);
            Assert.Same(music, Object.FindObjectsOfType<MusicManagement>().Single());
            Assert.Same(menuTrack, music.track);
            Assert.True(menuTrack.isPlaying && menuTrack.loop);

            var next = Make<AudioSource>("Rush music");
            // Stop with another source stops the current track, swaps to the new source and starts
            // it at volume 0.
            music.Stop(next);
            Assert.Same(next, music.track);
            Assert.False(menuTrack.isPlaying);
            Assert.True(next.isPlaying);
            Assert.Equal(0f, next.volume, 3);
            Engine.Run(2f);
            // The fade-in rises about 0.125 per second: 0.25 after 2 s, then holding at 0.5 after
            // just over 4 s.
            Assert.Equal(0.25f, next.volume, 2);
            Engine.Run(2.1f);
            Assert.Equal(0.5f, next.volume, 3);

            // Transition fades the current track out: its volume is 0.475 right after the call and
            // near zero 4 s later.
            music.Transition();
            Assert.Equal(0.475f, next.volume, 3);
            Engine.Run(4f);
            Assert.Equal(0f, next.volume, 2);

            // A fade-out started during a fade-in replaces it; Stop(null) during a fade ends the music.
            music.Stop(next);
            // Stop starts a new fade-in, Transition interrupts it after 1 s, and the fade-out
            // still reaches zero.
            Engine.Run(1f);
            music.Transition();
            Engine.Run(4f);
            Assert.Equal(0f, next.volume, 2);
            music.Stop(next);
            Engine.Run(1f);
            // Stop(null) during a fade-in ends the music, and two frames later neither track
            // plays.
            music.Stop(null);
            Engine.Step(2);
            Assert.False(menuTrack.isPlaying || next.isPlaying);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job18_Music_LiteModeChangesNothing()
        {
            Engine.BeginBuild();
            var music = Music("Menu music", true);
            var next = Make<AudioSource>("Level music");
            Engine.Play();
            Engine.Step();
            // In lite mode Stop, FullTransition and Transition leave everything as it was: the
            // track isn't swapped, nothing plays and the volume stays 1.
            music.Stop(next);
            music.FullTransition(next);
            music.Transition();
            Engine.Run(1f);
            Assert.NotSame(next, music.track);
            Assert.False(next.isPlaying || music.track.isPlaying);
            Assert.Equal(1f, music.track.volume);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>A music manager and the settings panel whose sliders drive it.</summary>
        private static (MusicManagement, VolumeManagement) Volume()
        {
            // Builds and starts a scene holding the music manager and a VolumeManagement, whose
            // two sliders take their values from the manager on start.
            Engine.BeginBuild();
            var music = Music("Menu music");
            var volume = Make<VolumeManagement>("Settings");
            volume.generalVolumeSlider = Make<Slider>("General");
            volume.musicVolumeSlider = Make<Slider>("Music");
            Engine.Play();
            Engine.Step();
            return (music, volume);
        }

        /// <summary>Also: the music level follows the new general volume, not the previous one.</summary>
        [Fact]
        public void Job18_Volume_SlidersFromManager_Mute_MasterAndMusicVolume()
        {
            var (music, volume) = Volume();
            Assert.Equal((1f, 0.5f), (volume.generalVolumeSlider.value, volume.musicVolumeSlider.value));
            // Mute toggles the track's mute flag; the second call unmutes it.
            volume.Mute();
            Assert.True(music.track.mute);
            volume.Mute();
            Assert.False(music.track.mute);

            volume.generalVolumeSlider.value = 0f;
            volume.MasterVolume(0f);
            Assert.Equal((0f, 0f), (music.track.volume, music.maxVolume));
            // With general volume 0 the music stays silent whatever its own level, because 0 times
            // anything is 0.
            volume.MusicVolume(0.4f);
            Assert.Equal(0f, music.track.volume);
            volume.generalVolumeSlider.value = 0.8f;
            // MasterVolume(0.8) gives 0.4, which is 0.8 times the music slider's 0.5; the 0.4
            // passed to MusicVolume earlier, without moving that slider, doesn't count.
            volume.MasterVolume(0.8f);
            Assert.Equal(0.4f, music.track.volume, 4);
            volume.musicVolumeSlider.value = 0.25f;
            volume.MusicVolume(0.25f);
            // 0.8 times 0.25 is 0.2, and maxVolume, the fade ceiling, follows the same product.
            Assert.Equal((0.2f, 0.2f), (music.track.volume, music.maxVolume));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job18_Volume_NextPanelShowsTheMusicSliderAsLeft()
        {
            // A panel built later restores the music slider to the last music level, 0.5, not to
            // its product with the 0.8 general volume; the new panel has no general slider.
            var (_, volume) = Volume();
            volume.generalVolumeSlider.value = 0.8f;
            volume.MasterVolume(0.8f);
            Engine.BeginBuild();
            var next = Make<VolumeManagement>("Next settings");
            next.musicVolumeSlider = Make<Slider>("Music");
            Engine.Play();
            Engine.Step();
            Assert.Equal(0.5f, next.musicVolumeSlider.value);
        }

        [Fact]
        public void Job19_RichPresence_OneInstanceShowsEachPhase_UpdaterPosts_FailingClientRemovesIt()
        {
            // The intro scene brings its own StatusManagement, which must not replace the first,
            // and an Updater whose Level names the level the intro belongs to.
            Engine.SetScenes("Main Menu", "Level 1 (Intro)");
            Engine.OnLoad("Level 1 (Intro)", () =>
            {
                Make<StatusManagement>("Discord copy");
                Make<Updater>("Updater").Level = "Level 1";
            });
            Engine.BeginBuild("Main Menu");
            var status = Make<StatusManagement>("Discord");
            Engine.Play();
            Engine.Step();
            Assert.Equal("In the Main Menu", DiscordClient.Shown?.State);

            // Lobby's flags choose the details text: true,true gives In a lobby, false,false gives
            // Creating a lobby. The second call keeps the start timestamp from the first.
            status.Lobby("Room (1/4)", true, true);
            var shown = DiscordClient.Shown.Value;
            Assert.Equal(("In a lobby", "Room (1/4)"), (shown.Details, shown.State));
            status.Lobby("Room (2/4)", false, false);
            Assert.Equal(("Creating a lobby", shown.Timestamps.Start), (DiscordClient.Shown?.Details, DiscordClient.Shown?.Timestamps.Start));
            // InGame with false shows Story Mode and sets an end timestamp 150 after the start.
            status.InGame(false, "Level 1", 150);
            shown = DiscordClient.Shown.Value;
            Assert.Equal(("In a game (Story Mode)", "Level 1", 150L), (shown.Details, shown.State, shown.Timestamps.End - shown.Timestamps.Start));

            SceneManager.LoadScene("Level 1 (Intro)");
            Engine.Step(2);
            // After the load the original manager remains the only one, and the Updater has posted
            // the intro phase with Level 1 and a start timestamp of 0.
            Assert.Same(status, Object.FindObjectsOfType<StatusManagement>().Single());
            shown = DiscordClient.Shown.Value;
            Assert.Equal(("In the intro scene", "Level 1", 0L), (shown.Details, shown.State, shown.Timestamps.Start));

            // When the Discord client stops running, the manager removes its own component within
            // two frames but leaves its GameObject in place.
            DiscordClient.Running = false;
            Engine.Step(2);
            Assert.False(status);
            Assert.True(status.gameObject);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job19_RichPresence_NoClientAtStart_UpdaterBeforeManagerSendsNothing_BothRemoveThemselves()
        {
            Engine.SetScenes("Main Menu", "Level 1 (Intro)");
            Engine.OnLoad("Level 1 (Intro)", () => Make<Updater>("Updater"));
            // With no client from the start, the Menu updater, created before the manager, sends
            // nothing. After the load the manager's whole object is gone, and neither updater
            // remains.
            DiscordClient.Running = false;
            Engine.BeginBuild("Main Menu");
            Make<Updater>("Menu updater");
            var status = Make<StatusManagement>("Discord");
            Engine.Play();
            Engine.Step();
            SceneManager.LoadScene("Level 1 (Intro)");
            Engine.Step(2);
            Assert.False(status.gameObject);
            Assert.Null(Object.FindObjectOfType<Updater>());
            Assert.Empty(Engine.Errors);
        }

        #endregion

        #region Localisation and dialogue

        [Fact]
        public void Job20_Localisation_EnglishAndFrenchFromCsv_TextSetAtStart_UnknownKeyNull()
        {
            Engine.BeginBuild();
            var label = Make<TextMeshProUGUI>("Play button");
            // TextLocaliserUI sets the label's text from its key at start.
            label.gameObject.AddComponent<TextLocaliserUI>().key = "main_play";
            Engine.Play();
            Engine.Step();
            Assert.Equal("Play", label.text);
            // Lookups use English by default, and GetLocalisedValue reads the current language on
            // each call.
            Assert.Equal("Welcome, chef! The guests are waiting.", LocalisationSystem.GetLocalisedValue("lvl1-welcome"));

            // Switching language affects only later lookups: the label set at start keeps Play,
            // and an unknown key gives null.
            LocalisationSystem.language = LocalisationSystem.Language.French;
            Assert.Equal("Paramètres", LocalisationSystem.GetLocalisedValue("main_settings"));
            Assert.Equal("Bienvenue, chef ! Les clients attendent.", LocalisationSystem.GetLocalisedValue("lvl1-welcome"));
            Assert.Null(LocalisationSystem.GetLocalisedValue("no_such_key"));
            Assert.Equal("Play", label.text);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Builds a Dialogue asset with speaker names and text keys as parallel arrays, and one
        /// DialogueOption for each pair of label key and next dialogue.
        /// </summary>
        private static Dialogue Dialogue(string[] names, string[] keys, params (string label, Dialogue next)[] options)
        {
            var dialogue = ScriptableObject.CreateInstance<Dialogue>();
            dialogue.namePerKey = names;
            dialogue.dialogueKeys = keys;
            dialogue.options = options.Select(o =>
            {
                var option = ScriptableObject.CreateInstance<DialogueOption>();
                option.optionString = o.label;
                option.dialogue = o.next;
                return option;
            }).ToArray();
            return dialogue;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job21_Dialogue_SentencesPerSpace_ActionsAndOptions_EndPanel(bool withAgent)
        {
            var notYet = Dialogue(new[] { "Barman" }, new[] { "lvl1-option_wait" });
            // The second line has an empty speaker and a key starting with *: instead of showing
            // text, it runs an action, here turning the barman round. Both options lead to notYet.
            var first = Dialogue(new[] { "Barman", "", "Barman" }, new[] { "lvl1-welcome", "*lvl1-get_drink", "lvl1-ask_drink" },
                ("lvl1-option_start", notYet), ("lvl1-option_wait", notYet));
            Engine.BeginBuild();
            var dm = Make<DialogueManager>("Dialogue");
            var cm = Make<CinematicManager>("Cinematic");
            var nameBox = Make<TextMeshProUGUI>("Name");
            var sentence = Make<TextMeshProUGUI>("Sentence");
            var choices = new GameObject("Choices").transform;
            var choice = Engine.Prefab("Choice");
            choice.AddComponent<RectTransform>();
            choice.AddComponent<Button>();
            Make<TextMeshProUGUI>("Label", choice);
            var barman = new GameObject("Barman");
            var panel = new GameObject("Panel");
            var endPanel = new GameObject("End panel");
            var activator = new GameObject("Activator");
            activator.AddComponent<DialogueActivator>();
            // The panel, the end panel and the activator start inactive; the activator is switched
            // on only in the agent case.
            foreach (var go in new[] { panel, endPanel, activator }) go.SetActive(false);
            var point = new GameObject("Bar").transform;
            point.position = new Vector3(3, 0, 4);
            // With an agent, no sentence shows until the guest has walked to the Bar point;
            // without one, the first sentence shows at once.
            var agent = withAgent ? Make<NavMeshAgent>("Guest") : null;
            Engine.Set(dm, "cm", cm);
            Engine.Set(dm, "choiceBox", choices);
            Engine.Set(dm, "choicePrefab", choice);
            Engine.Set(dm, "nameBox", nameBox);
            Engine.Set(dm, "dialogueBox", sentence);
            Engine.Set(dm, "barman", barman);
            Engine.Set(cm, "dialogues", new[] { first });
            Engine.Set(cm, "dm", dm);
            Engine.Set(cm, "agent", agent);
            Engine.Set(cm, "agentPoint", point);
            Engine.Set(cm, "panel", panel);
            Engine.Set(cm, "endPanel", endPanel);
            Engine.Play();
            Engine.Step();
            // The sentence is empty at first; after 2 s the agent stands at (3, 0, 4), and
            // enabling the activator opens the panel.
            if (withAgent)
            {
                Assert.Equal("", sentence.text);
                Engine.Run(2f);
                Near(point.position, agent.transform.position);
                activator.SetActive(true);
                Assert.True(panel.activeSelf);
            }
            Assert.Equal(("Barman", "Welcome, chef! The guests are waiting."), (nameBox.text, sentence.text));

            // The first press reaches the * line, which leaves the text unchanged and turns the
            // barman to 180 degrees over the next second.
            Hold(KeyCode.Space, 0.02f);
            Assert.Equal("Welcome, chef! The guests are waiting.", sentence.text);
            Engine.Run(1f);
            Assert.Equal(180f, barman.transform.eulerAngles.y, 2);
            Hold(KeyCode.Space, 0.02f);
            Assert.Equal("Could you bring me a drink?", sentence.text);
            // Two more presses bring up the option buttons, whose labels are localised from the
            // option keys.
            Hold(KeyCode.Space, 0.02f);
            Hold(KeyCode.Space, 0.02f);
            var buttons = choices.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "Start the service", "Not yet" }, buttons.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text));

            // Choosing Not yet removes the buttons and shows the notYet dialogue.
            buttons[1].onClick.Invoke();
            Engine.Step();
            Assert.Equal(0, choices.childCount);
            Assert.Equal("Not yet", sentence.text);
            Assert.False(endPanel.activeSelf);
            Hold(KeyCode.Space, 0.02f);
            // The final press ends the dialogue, and the end panel opens only in the run without
            // an agent.
            Assert.Equal(!withAgent, endPanel.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        #endregion

        #region Camera points and ladders

        /// <summary>An offline player whose controller moves it on the axes (no gravity, to keep heights exact).</summary>
        private static PlayerController Player(Vector3 at)
        {
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = at;
            // Without gravity, the player's height changes only through the controller, so
            // climbing heights can be compared exactly.
            player.AddComponent<Rigidbody>().useGravity = false;
            player.AddComponent<BoxCollider>().size = Vector3.one * 0.8f;
            player.AddComponent<Animator>();
            var controller = player.AddComponent<PlayerController>();
            // cameraToSpawn is the prefab copied as the player's camera; in the camera test the
            // remote copy gets none.
            Engine.Set(controller, "cameraToSpawn", Engine.Prefab("Camera"));
            Engine.Set(controller, "movementSpeed", 1f);
            return controller;
        }

        /// <summary>
        /// Creates a T at the given position with a trigger BoxCollider of the given size.
        /// </summary>
        private static T Trigger<T>(string name, Vector3 at, Vector3 size, GameObject parent = null) where T : Component
        {
            var script = Make<T>(name, parent);
            script.transform.position = at;
            var box = script.gameObject.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = true;
            return script;
        }

        /// <summary>
        /// Creates a solid box collider at a position, enabled or not; the tests use it for the
        /// crate, the ladder's walls and its lid.
        /// </summary>
        private static BoxCollider Box(string name, Vector3 at, bool enabled)
        {
            var box = Make<BoxCollider>(name);
            box.transform.position = at;
            box.enabled = enabled;
            return box;
        }

        [Fact]
        public void Job22_CameraPoint_PlayerWalkingIn_TweensCameraToThatPoint()
        {
            JoinAsMaster();
            Engine.BeginBuild();
            var cameras = Make<CameraManagement>("Cameras");
            var points = new GameObject("Points");
            points.transform.SetParent(cameras.transform);
            var views = new[] { new GameObject("View 0").transform, new GameObject("View 1").transform };
            views[0].position = new Vector3(2, 6, -5);
            views[0].rotation = Quaternion.Euler(40, 0, 0);
            views[1].position = new Vector3(0, 6, 9);
            // The CameraPoint id indexes pointsInGame, so point 0 leads to views[0];
            // timeBetweenPoints sets a 1 s tween.
            Engine.Set(cameras, "pointsInGame", views);
            Engine.Set(cameras, "timeBetweenPoints", 1f);
            Engine.Set(Trigger<CameraPoint>("Point 0", new Vector3(2, 0.5f, 0), Vector3.one, points), "id", 0);
            Engine.Set(Trigger<CameraPoint>("Point 1", new Vector3(0, 0.5f, 4), Vector3.one, points), "id", 1);
            // The crate sits inside Point 1's trigger, yet the camera ends at view 0, so a
            // collider other than the player doesn't move the camera.
            Box("Crate", new Vector3(0, 0.5f, 4), true);
            var player = Player(new Vector3(0, 0.5f, 0));
            // Another player's copy: it spawns no camera.
            var remote = Player(new Vector3(-3, 0.5f, 0));
            // Owner actor 2 makes this player another client's copy.
            Engine.Set(remote.gameObject.AddComponent<Photon.Pun.PhotonView>(), "_ownerActorNr", 2);
            Make<NameSetter>("Names");
            Engine.Play();
            Engine.Run(0.5f);
            var cam = player.cam.transform;
            // After half a second the local camera has spawned one unit above the player.
            Near(new Vector3(0, 1.5f, 0), cam.position);

            Engine.SetAxis("Horizontal", 1);
            Engine.Run(1f);
            Engine.SetAxis("Horizontal", 0);
            // After walking right for one second into Point 0, the camera is partway along its
            // tween.
            Assert.InRange(cam.position.x, 0.1f, 1.9f);
            Engine.Run(1f);
            // One more second completes the tween onto view 0's position and rotation.
            Near(views[0].position, cam.position);
            Assert.True(views[0].rotation == cam.rotation);

            remote.transform.position = new Vector3(2, 0.5f, 0);
            Engine.Run(1f);
            // The remote copy standing in Point 0 has no camera and leaves the local camera where
            // it was.
            Assert.Null(remote.cam);
            Near(views[0].position, cam.position);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job23_Ladder_ClimbWithDAndQ_WallsOpenAtFootAndTop()
        {
            // The top shares the ladder's footprint and is made first, so walking off at the top
            // leaves both in one frame and the top's exit runs before the ladder's.
            Engine.BeginBuild();
            // Top sits at height 5.5, where the climb ends, and the Lid above it is a solid box
            // that the ladder switches off.
            var top = Trigger<TopTrigger>("Top", new Vector3(0, 5.5f, 0), Vector3.one);
            var ladder = Trigger<LadderScript>("Ladder", new Vector3(0, 3, 0), new Vector3(1, 6, 1));
            // The foot trigger stands just in front of the ladder and refers to the ladder script.
            Trigger<GroundTriggerer>("Foot", new Vector3(0, 0.5f, -1.05f), new Vector3(1, 1, 0.9f)).ladderScript = ladder;
            var walls = new[] { Box("Wall left", new Vector3(-1, 3, 0), false), Box("Wall right", new Vector3(1, 3, 0), false) };
            ladder.invisibleWall = walls.Cast<Collider>().ToList();
            top.ladderScript = ladder;
            top.Collider = Box("Lid", new Vector3(0, 7, 0), true);
            var player = Player(new Vector3(0, 0.5f, -3)).transform;
            Engine.Play();

            Engine.SetAxis("Vertical", 1);
            // Walking forward for 1.2 s reaches the foot: the player stops at (0, 0.5, -0.6), the
            // side walls stay off and the lid is switched off.
            Engine.Run(1.2f);
            Engine.SetAxis("Vertical", 0);
            Engine.Step();
            Near(new Vector3(0, 0.5f, -0.6f), player.position);
            Assert.All(walls, w => Assert.False(w.enabled));
            Assert.False(top.Collider.enabled);

            // Holding D climbs 5 units a second, so 0.6 s takes the player from 0.5 to 3.5, and
            // the side walls are on while climbing.
            Hold(KeyCode.D, 0.6f);
            Assert.Equal(3.5f, player.position.y, 3);
            Assert.All(walls, w => Assert.True(w.enabled));
            // Q descends at the same rate, so 0.4 s drops 2 units to 1.5; 0.8 s of D then climbs 4
            // to 5.5, the top.
            Hold(KeyCode.Q, 0.4f);
            Assert.Equal(1.5f, player.position.y, 3);
            Hold(KeyCode.D, 0.8f);
            Assert.Equal(5.5f, player.position.y, 3);

            // Walking off at the top turns the walls off again, and D no longer changes the
            // height.
            Engine.SetAxis("Vertical", 1);
            Engine.Run(1f);
            Engine.SetAxis("Vertical", 0);
            Assert.All(walls, w => Assert.False(w.enabled));
            var y = player.position.y;
            Hold(KeyCode.D, 0.2f);
            Assert.Equal(y, player.position.y, 3);
            Assert.Empty(Engine.Errors);
        }

        #endregion
    }
}
