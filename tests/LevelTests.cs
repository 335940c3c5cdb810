/*
 * Drives the kitchen level's round, guest and serving behaviour through the test world. Each test
 * builds a kitchen with Kit, advances simulated time with Engine.Run or Engine.Step, then asserts
 * on the timer and score texts, the order display list, guest states and the loaded scene. Round
 * and NewOrder prepare a timed round with fixed thresholds and hand-made orders, while the guest
 * and serving tests let guests arrive and sit through Kit.SeatGroup. The theories run once offline
 * and once online, so the same expectations must hold on both paths.
 */
using System.Collections.Generic;
using System.Linq;
using AudioManagement;
using Example;
using GameManagement;
using Objects;
using Photon.Pun;
using RoomManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 8, 9 and 13 (level round, guests, serving) on the example kitchen level, and the rules they rest on.</summary>
    public class LevelTests : WorldTest
    {
        /// <summary>A kitchen of levelSeconds with a rush of 5 s, a music manager playing a menu track, and no guests.</summary>
        private static (Kitchen, MusicManagement) Round(int levelSeconds, bool online = false)
        {
            // Assigned inside the setup callback and read after it, so the tuple can hand back the
            // manager created there.
            MusicManagement music = null;
            // The callback sets private fields by name through Engine.Set, so each string must
            // match a GameManager or OrderManager field exactly.
            var k = Kit.Kitchen(k =>
            {
                // Only the online round gets a PhotonView; the round test expects _isInServer to
                // follow the online flag.
                if (online) k.GameManager.gameObject.AddComponent<PhotonView>();
                Engine.Set(k.GameManager, "levelTimeMinutes", 0);
                // With 0 minutes the round lasts levelSeconds; for 12 the timer text starts at
                // "00:12".
                Engine.Set(k.GameManager, "levelTimeSeconds", levelSeconds);
                // The round tests expect the rush track and the blinking timer from "00:05" on.
                Engine.Set(k.GameManager, "rushTimeSeconds", 5);
                // A final score of 15 reaches the first threshold and loads Victory offline; a
                // score of 0 stays under 10 and loads Defeat.
                Engine.Set(k.GameManager, "thresholds", new List<int> { 10, 30, 50 });
                // The end screen starts inactive, so the online round test can see it turn active
                // when time is up.
                var end = new GameObject("EndScreen");
                end.SetActive(false);
                Engine.Set(k.GameManager, "endScreen", end);
                // With no groups allowed, no guests come, and the only orders are the ones the
                // test creates.
                Engine.Set(k.OrderManager, "maxAmountGroup", 0);
                // Two separate sources let the tests tell by identity which one music.track holds
                // at each moment.
                k.GameManager.music = new GameObject("Classic").AddComponent<AudioSource>();
                k.GameManager.rush = new GameObject("Rush").AddComponent<AudioSource>();
                var manager = new GameObject("Music");
                music = manager.AddComponent<MusicManagement>();
                // The track starts as the manager's own source; the round test expects gm.music to
                // take its place once the level starts.
                music.track = manager.AddComponent<AudioSource>();
            });
            return (k, music);
        }

        /// <summary>A scene order for the display list, with timeLeft of its 10 s.</summary>
        private static Order NewOrder(Kitchen k, FoodProperties food, int id, float timeLeft)
        {
            // Each order lives on its own GameObject, so its display row can refer back to it.
            var order = new GameObject("Order " + id).AddComponent<Order>();
            order.food = food;
            order.id = id;
            // Over a 10 s timer, a timeLeft of 0 makes the order already expired when RemoveOrder
            // runs.
            order.timer = 10;
            order.currentTimer = timeLeft;
            // A fresh sprite, so the test can compare it by identity with the display Image.
            order.imageToDisplay = new Sprite();
            return order;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job8_LevelRound_CountsDownScoresAndEnds(bool online)
        {
            // Joining as master before the level is built makes the GameManager see itself in a
            // room.
            if (online) JoinAsMaster();
            var (k, music) = Round(12, online);
            var gm = k.GameManager;
            Assert.Equal(online, gm._isInServer);
            Assert.Equal("00:12", k.TimerText.text);
            // The score is padded to four digits.
            Assert.Equal("0000", k.ScoreText.text);
            Assert.Same(gm.music, music.track);
            Assert.True(gm.music.isPlaying);

            var first = NewOrder(k, k.Salad, 1, 10);
            var expired = NewOrder(k, k.Salad, 2, 0);
            // The orders go in as salad, expired salad, then lettuce; the display must keep the
            // first two in that order.
            gm.CreateNewOrder(first);
            gm.CreateNewOrder(expired);
            gm.CreateNewOrder(NewOrder(k, k.Lettuce, 3, 10)); // no possible order has lettuce: dropped
            // Two simulated seconds take the timer from 12 to 10.
            Engine.Run(2);
            Assert.Equal("00:10", k.TimerText.text);
            var shown = gm.GameObjectOrderList.Select(o => o.GetComponent<OrderDisplay>().order).ToArray();
            Assert.Equal(new[] { first, expired }, shown);
            Assert.Same(first.imageToDisplay, gm.GameObjectOrderList[0].GetComponent<Image>().sprite);

            // These four calls must net 15. With each expired order costing 10, as RemoveOrder
            // shows below with -20 for two, completion plus bonus add 30 and 30 - 5 - 10 = 15.
            gm.CompleteOrder(0);
            gm.CompleteBonus();
            gm.RemovePoints(5);
            gm.RemoveOrder();
            // The score text is read after a second has run, since the test only checks it after a
            // step.
            Engine.Run(1);
            Assert.Equal("00:09", k.TimerText.text);
            Assert.Equal("0015", k.ScoreText.text);
            // Unity's bool conversion makes destroyed display objects false, so this passes only
            // when every remaining entry has been destroyed.
            Assert.DoesNotContain(gm.GameObjectOrderList, o => o);

            // Four more seconds reach "00:05", the rush point: the rush source replaces the
            // classic one and the classic one stops.
            Engine.Run(4);
            Assert.Equal("00:05", k.TimerText.text);
            Assert.Same(gm.rush, music.track);
            Assert.False(gm.music.isPlaying);
            // Two consecutive rush seconds must show different timer colours.
            var blink = k.TimerText.faceColor;
            Engine.Run(1);
            Assert.NotEqual(blink, k.TimerText.faceColor);

            // Five seconds reach zero and one more ends the round.
            Engine.Run(6);
            // The LevelGodScript outlives the level, carrying the score and thresholds to the
            // result scene.
            var god = Object.FindObjectOfType<LevelGodScript>();
            Assert.Equal(15, god.score);
            Assert.Equal(new[] { 10, 30, 50 }, god.thresholds);
            Assert.False(gm.rush.isPlaying);
            // Online the end screen is shown in place; offline the Victory scene loads.
            if (online) Assert.True(Engine.Get<GameObject>(gm, "endScreen").activeSelf);
            else Assert.Equal(KitchenLevel.Victory, SceneManager.GetActiveScene().name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job8_ScoreUnderFirstThreshold_LoadsDefeat()
        {
            // A 1 s round in which nothing is scored: after 2 s it has ended, and 0 is under the
            // first threshold of 10.
            Round(1);
            Engine.Run(2);
            Assert.Equal(KitchenLevel.Defeat, SceneManager.GetActiveScene().name);
            Assert.Equal(0, Object.FindObjectOfType<LevelGodScript>().score);
        }

        [Fact]
        public void Job8_RemoveOrder_DropsAndScoresEveryExpiredEntry()
        {
            var (k, _) = Round(12);
            var gm = k.GameManager;
            var live = NewOrder(k, k.Salad, 1, 10);
            foreach (var order in new[] { live, NewOrder(k, k.Salad, 2, 0), NewOrder(k, k.Salad, 3, 0) })
                gm.CreateNewOrder(order);

            // Both expired entries go in one call, at 10 each, while the live order stays listed.
            gm.RemoveOrder();
            Engine.Run(1);
            Assert.Same(live, gm.GameObjectOrderList.Single().GetComponent<OrderDisplay>().order);
            Assert.Equal("-0020", k.ScoreText.text);
        }

        [Fact]
        public void Job8_AddSecondsAfterRush_BackToClassicOnceAndRearmsCues()
        {
            var (k, music) = Round(10);
            var gm = k.GameManager;
            // A 10 s round reaches its 5 s rush mark after five seconds.
            Engine.Run(5);
            Assert.Same(gm.rush, music.track);

            // The new total shows at once, before any step: 5 + 10 = 15.
            gm.AddSeconds(10);
            Assert.Equal("00:15", k.TimerText.text);
            // With more than the rush time left again, the classic track comes back on the next
            // second.
            Engine.Run(1);
            Assert.Same(gm.music, music.track);
            // 15 - 1 - 4 leaves 10 s. A fade restarted each second would keep the volume low, so
            // near full volume shows the switch happened once.
            Engine.Run(4);
            Assert.Equal("00:10", k.TimerText.text);
            // The classic track faded in fully: it was not restarted every second.
            Assert.InRange(music.track.volume, 0.9f * music.maxVolume, music.maxVolume);
            // Five more seconds bring the timer back to the rush mark, and the rush cue fires
            // again.
            Engine.Run(5);
            Assert.Equal("00:05", k.TimerText.text);
            Assert.Same(gm.rush, music.track);
        }

        [Fact]
        public void Job9_TableCleanedOnlyWhenNoPassSurfaceHolds_SeatsOfferedOnce()
        {
            var k = Kit.Kitchen(false, 0);
            // Guests seated at the first pass surface leave: a dirty plate there, the second one empty.
            var pass = k.PassSurfaces[0];
            // Seating and then leaving at the first pass leaves a dirty plate there once a frame
            // has run.
            pass.GenerateOrder();
            pass.LeaveTable();
            Engine.Step();
            Assert.True(pass.surfaceScript.objHeld);
            Assert.False(k.Table.cleaned);

            // Places the player 1.2 units in front of the pass, facing it, so pressing A reaches
            // that surface.
            Kit.At(k, pass.transform.position - new Vector3(0, 0, 1.2f), pass.transform.position);
            Kit.Press(KeyCode.A);
            Assert.Equal(k.DirtyPlate, k.Player.objHeld.GetComponentInChildren<FoodObject>().foodProperties);
            // Taking the last dirty plate cleans the table. Its free-seat list is refilled to
            // match the seats array, element for element.
            Assert.True(k.Table.cleaned);
            var seats = Engine.Get<List<Transform>>(k.Table, "_availableSeats");
            Assert.Equal(Engine.Get<Transform[]>(k.Table, "seats"), seats);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job9_Guests_QueueFollowSeatOrderEatLeaveAndComeAgainOnceCleaned(bool online)
        {
            // Once a group sits, each guest stands on one of the table's seat positions with its
            // navigation agent off.
            var k = Kit.Kitchen(online, 1);
            var seats = Engine.Get<Transform[]>(k.Table, "seats").Select(s => s.position).ToList();
            var group = Kit.SeatGroup(k);
            Assert.All(group, g => Assert.Contains(seats, s => s == g.transform.position));
            Assert.All(group, g => Assert.False(g.agent.enabled));

            // After 3.1 s the group orders and frees its queue point, and a guest with a spawn
            // point set comes to wait there.
            Engine.Run(3.1f);
            // The queue point was freed: a new group came to wait.
            Assert.Contains(Object.FindObjectsOfType<ClientScript>(), c => c.spawnPoint);
            // Exactly one pass surface holds an order, and that order is the only one on the
            // display.
            var pass = k.PassSurfaces.Single(p => p.tableOrder);
            Assert.Same(pass.tableOrder, k.GameManager.GameObjectOrderList.Single().GetComponent<OrderDisplay>().order);
            // State 4 is the seated guests' state while they wait for the dish.
            Assert.All(group, g => Assert.Equal(4, g.currentState));

            // Serving the ordered salad moves every guest to state 5.
            Kit.Serve(k, pass, k.Salad);
            Assert.All(group, g => Assert.Equal(5, g.currentState));
            // A further 3.1 s later the guests are destroyed (false by Unity's bool conversion),
            // leaving a dirty plate on the pass and an empty but uncleaned table.
            Engine.Run(3.1f);
            Assert.All(group, g => Assert.False(g));
            Assert.Equal(k.DirtyPlate, pass.surfaceScript.objHeld.GetComponentInChildren<FoodObject>().foodProperties);
            Assert.True(k.Table.empty);
            Assert.False(k.Table.cleaned);
            // Not cleaned yet: the next group is led there, does not fit, and waits again.
            Assert.All(Kit.SeatGroup(k), g => Assert.Equal(0, g.currentState));

            // Picks the dirty plate up from the pass, then puts it down elsewhere, which cleans
            // the table.
            Kit.At(k, pass.transform.position - new Vector3(0, 0, 1.2f), pass.transform.position);
            Kit.Press(KeyCode.A);
            Kit.At(k, 2);
            Kit.Press(KeyCode.A);
            Assert.True(k.Table.cleaned);
            // With the table cleaned, the waiting group is seated on its seat positions again.
            Assert.All(Kit.SeatGroup(k), g => Assert.Contains(seats, s => s == g.transform.position));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>Groups of two, of the first guest prefab.</summary>
        private class Pairs : System.Random
        {
            /// <summary>
            /// Every draw is fixed, so group size and prefab choice are the same on every run.
            /// </summary>
            public override int Next(int maxValue) => 1;
            public override int Next(int minValue, int maxValue) => minValue;
        }

        [Fact]
        public void Job9_NoTableThatFits_GroupWaitsAgain()
        {
            var k = Kit.Kitchen(false, 1, k =>
            {
                // Zero capacity means no table can take the group of two.
                k.Table.capacity = 0;
                Engine.Set(k.OrderManager, "_rndSys", new Pairs());
            });
            var group = Kit.SeatGroup(k);
            Assert.Equal(2, group.Count);
            // The group stays in state 0 with agents on, the table stays empty, and the group
            // still counts toward currAmountGroup.
            Assert.All(group, g => Assert.Equal(0, g.currentState));
            Assert.All(group, g => Assert.True(g.agent.enabled));
            Assert.True(k.Table.empty);
            Assert.Equal(1, k.OrderManager.currAmountGroup);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job13_Serving_WrongItemScoresInvalidOrderedDishCompletesOrder(bool online)
        {
            var k = Kit.Kitchen(online, 1);
            var group = Kit.SeatGroup(k);
            Engine.Run(3.1f);
            var pass = k.PassSurfaces.Single(p => p.tableOrder);

            // A wrong item brought on a plate is taken off the plate, and the order stays listed.
            Kit.Serve(k, pass, k.Lettuce, 1);
            Assert.False(k.Player.objHeld.GetComponentInChildren<SnapToSurface>().objHeld);
            Assert.Single(k.GameManager.GameObjectOrderList);
            Engine.Run(1);
            // The wrong item costs 10 once the next second has run.
            Assert.Equal("-0010", k.ScoreText.text);

            // The empty plate goes back on its counter first, so the player can carry the salad
            // next.
            Kit.At(k, 4); // the empty plate back on its counter
            Kit.Press(KeyCode.A);
            Kit.Serve(k, pass, k.Salad);
            Assert.All(group, g => Assert.Equal(5, g.currentState));
            // The dish stays on the pass and leaves the player's hands. The order is removed and
            // the score goes from -10 to 10.
            Assert.Equal(k.Salad, pass.surfaceScript.objHeld.GetComponentInChildren<FoodObject>().foodProperties);
            Assert.False(k.Player.objHeld);
            Engine.Run(1);
            Assert.DoesNotContain(k.GameManager.GameObjectOrderList, o => o);
            Assert.Equal("0010", k.ScoreText.text);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job13_ExpiredOrder_ScoresInvalidAndRestarts(bool online)
        {
            var k = Kit.Kitchen(online, 0);
            var pass = k.PassSurfaces[1];
            pass.GenerateOrder();
            var order = pass.tableOrder;
            // Half a second left, so one simulated second expires it.
            order.currentTimer = 0.5f;
            Engine.Run(1);
            Assert.Equal("-0010", k.ScoreText.text);
            // Expiry costs 10 but keeps the same order, with its timer restarted near 60 s and its
            // single display row.
            Assert.Same(order, pass.tableOrder);
            Assert.InRange(order.currentTimer, 59f, 60f);
            Assert.Single(k.GameManager.GameObjectOrderList);
            // The offline run stops here; the rest needs a second player as master.
            if (!online) return;

            // Another player becomes master: only its steps move the timer here.
            var ann = PhotonServer.JoinPlayer("Ann");
            PhotonServer.SwitchMaster(ann);
            // One step lets the master switch take effect before the timer is read.
            Engine.Step();
            var left = order.currentTimer;
            // The new master's RPC carries the elapsed second. After one more second the timer has
            // dropped by exactly that 1, so it is not also counted down locally.
            PhotonServer.ReceiveRpc(ann, pass.GetComponent<PhotonView>(), "RPC_OrderTimer", 1f);
            Engine.Run(1);
            Assert.Equal(left - 1, order.currentTimer, 3);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job13_FullCokeGlass_GivesBonusAndEmptyBottle()
        {
            var k = Kit.Kitchen(false, 0);
            // The bottle given to the player in exchange comes from the coca field, set here to a
            // carried CocaBottle instance.
            var bottle = Kit.Carried(Engine.Prefab("CocaBottle"));
            Engine.Set(k.Player, "coca", bottle);
            var pass = k.PassSurfaces[0];
            pass.askForCoke = true;
            var front = pass.transform.position - new Vector3(0, 0, 1.2f);
            var glass = Kit.Carried(new GameObject("CocaGlass"));
            // The glass's contents sit in a glass SnapToSurface child, and serving reads it.
            var inside = new GameObject("MoveablePlaceHolder").AddComponent<SnapToSurface>();
            inside.transform.SetParent(glass.transform);
            inside.isGlass = true;
            Kit.At(k, front, pass.transform.position);
            k.Player.PickObject(glass);
            // An empty glass is refused: the player keeps holding it, and nothing is logged as an
            // error.
            Kit.Press(KeyCode.A); // an empty glass is refused
            Assert.Same(glass, k.Player.objHeld);
            Assert.Empty(Engine.Errors);

            // Any object in the glass's surface counts as full.
            inside.objHeld = new GameObject("CocaGlassFull");
            Kit.Press(KeyCode.A);
            // The full glass is destroyed, the player holds a bottle clone, the pass stops asking,
            // and the score gains 10.
            Assert.False(glass);
            Assert.Equal("CocaBottle(Clone)", k.Player.objHeld.name);
            Assert.False(pass.askForCoke);
            Engine.Run(1);
            Assert.Equal("0010", k.ScoreText.text);
        }
    }
}
