/*
 * Scenario tests for the tutorial guest, the classroom, the teacher, the rats, the moving surfaces
 * and the teleport. Each test builds GameObjects with the game's own components, fills their
 * private fields through Engine.Set, starts play, and advances simulated time with Engine.Run or
 * Engine.Step. It then checks scene state and that Engine.Errors stayed empty. ScriptedScene holds
 * the builders, which compose: Pass builds on Counter, and Dish and Plate build on Wrapper. Level
 * opens build mode itself, and RatSpawner starts play itself, so RatSpawner must come last in a
 * test.
 */
using System.Collections.Generic;
using System.Linq;
using GameManagement;
using Objects;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RoomManagement;
using ScriptableLevels;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 24-27: the tutorial guest, the classroom and its teacher, the rats, the moving surfaces
    /// and the teleport, each on a small scene of the project's own classes.
    /// </summary>
    public class ScriptedLevelTests : ScriptedScene
    {
        /// <summary>
        /// The guest orders on the first frame and already places the next order while it eats the
        /// served one.
        /// </summary>
        [Fact]
        public void Job24_TutorialGuest_OrdersAtOnceAddsTimeEatsLeavesDirtyPlateAndOrdersAgain()
        {
            var level = new Level();
            var salad = Food("Salad");
            var dirty = Food("DirtyPlate", 10);
            // The order lasts 30 s. The guest's dirty plate is set afterwards because Tutorial
            // does not set it.
            var (pass, guest) = Tutorial(level, salad, 30);
            guest.dirtyPlateProperty = dirty;
            // A single Step after Play is enough for the first order, its display entry and
            // condStep 1.
            Engine.Play();
            Engine.Step();
            var anim = guest.GetComponent<Animator>();
            Assert.Equal(salad, pass.tableOrder.food);
            Assert.Equal(1, anim.GetInteger("condStep"));
            Assert.Single(level.Gm.GameObjectOrderList);

            // The level runs 1 minute by default, so 2 s of play leave "00:58".
            Engine.Run(2);
            Assert.Equal("00:58", level.Timer.text);
            var first = pass.tableOrder;
            // Serving the plate makes the clock jump from 00:58 to 01:43, 45 s later than before.
            // It also replaces the order at once with a new object that the single display entry
            // now shows.
            pass.surfaceScript.DropOnSurface(Plate(salad));
            Assert.Equal("01:43", level.Timer.text);
            Assert.True(guest.isEating);
            Assert.NotNull(pass.tableOrder);
            Assert.NotSame(first, pass.tableOrder);
            Assert.Same(pass.tableOrder, level.Gm.GameObjectOrderList.Single().GetComponent<OrderDisplay>().order);
            Engine.Step();
            Assert.Equal(2, anim.GetInteger("condStep"));

            // Tutorial sets the eating timer to 3 s, so 3.1 s ends the meal. That scores +20 for a
            // valid order, resets condStep to 0 and leaves the dirty plate on the pass.
            Engine.Run(3.1f);
            Assert.Equal("0020", level.Score.text);
            Assert.False(guest.isEating);
            Assert.Equal(0, anim.GetInteger("condStep"));
            Assert.Equal(dirty, pass.surfaceScript.objHeld.GetComponentInChildren<FoodObject>().foodProperties);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job25_Classroom_OrdersAfterFiveSecondsThenEveryNSecondsOnceServed()
        {
            // The salad's spawnDirtyObject is what the classroom leaves on the pass once served.
            var level = new Level();
            var salad = Food("Salad");
            salad.spawnDirtyObject = Food("DirtyPlate", 10);
            var pass = Classroom(level, salad, 100);
            Engine.Play();
            // The first order appears at 5 s: none at 4.9 s, and one at 5.1 s carrying the table
            // id 3 given to Pass.
            Engine.Run(4.9f);
            Assert.Null(pass.tableOrder);
            Engine.Run(0.2f);
            Assert.Equal(3, pass.tableOrder.id);
            Assert.Single(level.Gm.GameObjectOrderList);

            // Serving clears the order and its display entry at once. The score and the dirty
            // plate show up 1.8 s later.
            pass.surfaceScript.DropOnSurface(Plate(salad));
            Assert.Null(pass.tableOrder);
            Assert.Empty(level.Gm.GameObjectOrderList);
            Engine.Run(1.8f);
            Assert.Null(pass.tableOrder);
            Assert.Equal("0020", level.Score.text);
            Assert.Equal(salad.spawnDirtyObject, pass.surfaceScript.objHeld.GetComponentInChildren<FoodObject>().foodProperties);
            // 2.0 s after serving, matching secondsBetweenOrder, a new order for the same food
            // arrives and is displayed.
            Engine.Run(0.2f);
            Assert.Equal(salad, pass.tableOrder.food);
            Assert.Same(pass.tableOrder, level.Gm.GameObjectOrderList.Single().GetComponent<OrderDisplay>().order);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>The tutorial guest and the classroom keep an expired order: it scores invalid and its timer restarts.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TutorialAndClassroom_ExpiredOrderScoresInvalidAndRestarts(bool classroom)
        {
            var level = new Level();
            var salad = Food("Salad");
            // The order time is 2 s. The classroom needs 5.1 s to place its first order, the
            // tutorial guest only 0.1 s.
            var pass = classroom ? Classroom(level, salad, 2) : Tutorial(level, salad, 2).pass;
            Engine.Play();
            Engine.Run(classroom ? 5.1f : 0.1f);
            var order = pass.tableOrder;
            // After 3 s the 2 s order has expired once. The same Order object remains, its
            // currentTimer has restarted between 0.01 and 2, and the score has gone negative.
            Engine.Run(3);
            Assert.Same(order, pass.tableOrder);
            Assert.InRange(order.currentTimer, 0.01f, 2f);
            Assert.StartsWith("-00", level.Score.text);
            Assert.Single(level.Gm.GameObjectOrderList);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job25_Teacher_LightsUpLooksAndMovementWhileLookingEndsTheLookCostingPointsOnline(bool online)
        {
            // Online runs join a room as master first, and both the GameManager and the teacher
            // get a PhotonView.
            if (online) JoinAsMaster();
            // The level is given 10 minutes so the clock cannot run out during the long loop
            // below.
            var level = new Level(online, 10);
            var lights = Node("Lights");
            lights.SetActive(false);
            var teacher = Node("Teacher");
            if (online) teacher.AddComponent<PhotonView>();
            var anim = teacher.AddComponent<Animator>();
            var script = teacher.AddComponent<Teacher>();
            Engine.Set(script, "lights", lights);
            Engine.Set(script, "randomElapsedBounds", new Vector2(1, 2));
            Engine.Set(script, "pointsDeduced", 5);
            Engine.Play();
            // The lights stay off for the first 15 s and switch on at the very next step.
            Engine.Run(15);
            Assert.False(lights.activeSelf);
            Engine.Step();
            Assert.True(lights.activeSelf);

            var turnedAway = false;
            // The loop steps until the teacher has been seen at condTurn 1 with the lights off and
            // then reaches condTurn 2. It is capped at 9000 steps so a teacher that never turns
            // cannot hang the test.
            for (var i = 0; i < 9000 && !(turnedAway && anim.GetInteger("condTurn") == 2); i++)
            {
                Engine.Step();
                turnedAway |= anim.GetInteger("condTurn") == 1 && !lights.activeSelf;
            }
            Assert.True(turnedAway);
            Assert.Equal(2, anim.GetInteger("condTurn"));
            Assert.True(lights.activeSelf);
            Assert.True(Engine.Get<bool>(script, "_isLooking"));
            // Holding the Vertical axis at -1 for three steps counts as movement and ends the
            // look.
            Engine.SetAxis("Vertical", -1);
            Engine.Step(3);
            Engine.SetAxis("Vertical", 0);
            Assert.False(Engine.Get<bool>(script, "_isLooking"));
            Engine.Run(1);
            // Online the deduction of 5 points reaches the score as "-0005". Offline the score
            // stays "0000".
            Assert.Equal(online ? "-0005" : "0000", level.Score.text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job26_Rats_TakeFoodFromFirstPlainCounterRunBackAndDisappear()
        {
            // Four surfaces hold cheese. Only the last is a plain counter: the first has a
            // FoodDispenser, the second is on layer 11, and the third has a holder under the
            // player.
            Engine.BeginBuild();
            var dispenser = Counter("Dispenser", new Vector3(-2, 0, 4));
            dispenser.gameObject.AddComponent<FoodDispenser>();
            var table = Counter("Table", new Vector3(0, 0, 4));
            table.gameObject.layer = 11;
            var carried = Counter("Tray", new Vector3(1, 0, 4));
            var player = Node("Player");
            player.AddComponent<Rigidbody>();
            Node("Model", player.transform).AddComponent<Animator>();
            Engine.Set(player.AddComponent<PlayerController>(), "cameraToSpawn", Engine.Prefab("Camera"));
            carried.holder = Node("Hands", player.transform);
            var counter = Counter("Counter", new Vector3(4, 0, 4));
            var food = new Dictionary<SnapToSurface, GameObject>();
            // Each dish is stored by surface so the test can later check that only the counter's
            // dish disappeared.
            foreach (var s in new[] { dispenser, table, carried, counter }) food[s] = s.objHeld = Dish(Food("Cheese"), s);
            RatSpawner();
            // The first rat exists after 1.1 s and has picked the plain counter as its target.
            Engine.Run(1.1f);
            var runner = Object.FindObjectOfType<RatScript>();
            Assert.Same(counter, runner._surface);
            // After 2 more seconds the rat has taken the food: the counter is empty and the dish
            // is parented to the rat.
            Engine.Run(2);
            Assert.Null(counter.objHeld);
            Assert.Same(runner.transform, food[counter].transform.parent);
            Engine.Run(1.5f);
            // Unity's Object bool conversion is false for destroyed objects. This asserts that the
            // rat and the carried dish are both gone, while the other three surfaces still hold
            // their own dishes.
            Assert.False(runner);
            Assert.False(food[counter]);
            foreach (var s in new[] { dispenser, table, carried }) Assert.Same(food[s], s.objHeld);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// A rat sent to a pass surface is gone at once; one whose food was taken, or whose surface a
        /// player took up, meanwhile comes back empty and the surface keeps what it holds.
        /// </summary>
        [Theory]
        [InlineData("pass")]
        [InlineData("taken")]
        [InlineData("carried")]
        public void Rats_LeavePassSurfacesAloneAndComeBackEmptyWhenTheFoodIsGoneOrCarried(string meanwhile)
        {
            // The Level is built only for its build mode, camera and managers. Its fields are not
            // used.
            new Level();
            var onPass = meanwhile == "pass";
            // The "pass" case puts the food on a pass surface. The other cases use a plain counter
            // at the same position.
            var surface = onPass ? Pass(0).GetComponent<SnapToSurface>() : Counter("Counter", new Vector3(0, 0, 6));
            var food = surface.objHeld = Dish(Food("Cheese"), surface);
            var player = Node("Player", null, new Vector3(0, 0, -6));
            player.AddComponent<Rigidbody>();
            Node("Model", player.transform).AddComponent<Animator>();
            Engine.Set(player.AddComponent<PlayerController>(), "cameraToSpawn", Engine.Prefab("Camera"));
            RatSpawner();
            Engine.Run(1.1f);
            // For a pass surface no rat remains after 1.1 s. For a counter exactly one is on its
            // way.
            Assert.Equal(!onPass, Object.FindObjectOfType<RatScript>() != null);
            // Either change happens while the rat is on its way: "taken" empties the surface,
            // "carried" gives it a holder under the player.
            if (meanwhile == "taken") surface.PickFromSurface();
            if (meanwhile == "carried") surface.holder = Node("Hands", player.transform);
            // After 6 s no rat is left in any case. The dish still exists, and the surface keeps
            // it unless it was picked up.
            Engine.Run(6);
            Assert.Null(Object.FindObjectOfType<RatScript>());
            Assert.True(food);
            Assert.Equal(meanwhile == "taken" ? null : food, surface.objHeld);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job27_MovingSurfaces_GoToTheirNextNodeAtEachTick()
        {
            Engine.BeginBuild();
            // The shelf starts at the origin and has one node at x = 4.
            var surface = Node("Shelf").AddComponent<MovableSurface>();
            Engine.Set(surface, "positions", new List<Transform> { Node("Node", null, new Vector3(4, 0, 0)).transform });
            var manager = Node("Manager").AddComponent<MovableSurfacesManager>();
            Engine.Set(manager, "surfaces", new[] { surface });
            // A move takes 0.5 s, and the first tick falls between 1 s and 1.6 s.
            Engine.Set(manager, "speedInSeconds", 0.5f);
            Engine.Set(manager, "randomElapsedBounds", new Vector2(2, 3));
            Engine.Play();
            // Traced times: the shelf is still at the origin at 1.0 s, between x = 1 and 3 at 1.3
            // s, and at the node at 1.6 s. It stays there through 3.0 s and is back at the origin
            // at 3.6 s.
            Engine.Run(1);
            Assert.Equal(Vector3.zero, surface.transform.position);
            Engine.Run(0.3f);
            Assert.InRange(surface.transform.position.x, 1f, 3f);
            Engine.Run(0.3f);
            Assert.Equal(new Vector3(4, 0, 0), surface.transform.position);
            Engine.Run(1.4f);
            Assert.Equal(new Vector3(4, 0, 0), surface.transform.position);
            Engine.Run(0.6f);
            Assert.Equal(Vector3.zero, surface.transform.position);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job27_Teleport_PutsAPlayerInsideAtItsDestination()
        {
            Engine.BeginBuild();
            // The pad is a trigger box at the origin. Both spheres overlap it, at x = 0.3 and x =
            // -0.3.
            var pad = Node("Teleport");
            var trigger = pad.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            Engine.Set(pad.AddComponent<TeleportPlayer>(), "dest", Node("Exit", null, new Vector3(10, 0, 3)).transform);
            var player = Node("Player", null, new Vector3(0.3f, 0, 0));
            player.tag = "Player";
            player.AddComponent<SphereCollider>();
            var box = Node("Box", null, new Vector3(-0.3f, 0, 0));
            box.AddComponent<SphereCollider>();
            Engine.Play();
            // Two steps let the trigger fire. Only the object tagged "Player" is moved to the
            // exit, and the untagged box stays put.
            Engine.Step(2);
            Assert.Equal(new Vector3(10, 0, 3), player.transform.position);
            Assert.Equal(new Vector3(-0.3f, 0, 0), box.transform.position);
            Assert.Empty(Engine.Errors);
        }

        #region Scene

        /// <summary>The tutorial table: a pass surface run by MrInsatiable, who eats for 3 s.</summary>
        private static (PassSurfaceScript pass, MrInsatiable guest) Tutorial(Level level, FoodProperties food, float orderTime)
        {
            // The tutorial uses table id 0. The pass and the guest are linked both ways, the guest
            // through passSurface and the pass through insatiable.
            var pass = Pass(0);
            pass.gameManager = level.Gm;
            var guest = Node("MrInsatiable").AddComponent<MrInsatiable>();
            guest.gameObject.AddComponent<Animator>();
            guest.foodObjectPrefab = FoodPrefab();
            Engine.Set(guest, "gameManager", level.Gm);
            Engine.Set(guest, "orderManager", level.Om);
            Engine.Set(guest, "passSurface", pass);
            Engine.Set(guest, "possibleOrders", new List<Order> { Order(food, orderTime) });
            // The guest's timer of 3 s is the eating time the tests step past.
            Engine.Set(guest, "timer", 3f);
            Engine.Set(pass, "insatiable", guest);
            return (pass, guest);
        }

        /// <summary>The classroom table (id 3): its delegate orders after 5 s, then tries every 2 s.</summary>
        private static PassSurfaceScript Classroom(Level level, FoodProperties food, float orderTime)
        {
            var pass = Pass(3);
            // The TableScript goes on the pass counter's base node, two levels above the pass
            // because of Counter's nesting. Its seats are left empty.
            var table = pass.transform.parent.parent.gameObject.AddComponent<TableScript>();
            table.foodObjectPrefab = FoodPrefab();
            Engine.Set(table, "seats", new Transform[0]);
            var delegator = Node("Classroom").AddComponent<ClassroomOrderDelegate>();
            Engine.Set(delegator, "gameManager", level.Gm);
            Engine.Set(delegator, "orderManager", level.Om);
            Engine.Set(delegator, "passSurface", pass);
            // secondsBetweenOrder is 2, which gives the 2.0 s re-order the classroom test checks.
            Engine.Set(delegator, "secondsBetweenOrder", 2);
            delegator.possibleOrders = new List<Order> { Order(food, orderTime) };
            // The pass gets a reference back to the delegate, as Tutorial does for the guest.
            Engine.Set(pass, "classroom", delegator);
            return pass;
        }

        /// <summary>A rat spawner (first rat after 1 s, the next after 100 s) whose rats run at 2 units/s; then plays the scene.</summary>
        private static void RatSpawner()
        {
            // The rat prefab gets a NavMeshAgent at speed 2 so its travel time is predictable.
            var rat = Engine.Prefab("Rat");
            rat.AddComponent<NavMeshAgent>().speed = 2;
            rat.AddComponent<RatScript>();
            var manager = Node("RatSpawner").AddComponent<RatManager>();
            Engine.Set(manager, "ratPrefab", rat);
            // These bounds put any further rat at 100 s or later, beyond every test's run time.
            Engine.Set(manager, "randomElapsedBounds", new Vector2(100, 101));
            // Play starts here, so callers must finish building the scene before calling this.
            Engine.Play();
        }

        #endregion
    }

    /// <summary>Scene parts the scripted-level and AI tests share.</summary>
    public abstract class ScriptedScene : WorldTest
    {
        /// <summary>A level's GameManager and OrderManager (1 min unless told, +20 valid, -10 invalid), its texts and the camera, in build mode.</summary>
        protected class Level
        {
            public readonly GameManager Gm;
            public readonly OrderManager Om;
            public readonly TMP_Text Timer, Score;

            public Level(bool online = false, int minutes = 1)
            {
                // The constructor opens build mode itself, so every scene part must be created
                // after new Level().
                Engine.BeginBuild("Level");
                Timer = Node("Timer").AddComponent<TextMeshProUGUI>();
                Score = Node("Score").AddComponent<TextMeshProUGUI>();
                Node("Camera").tag = "MainCamera";
                var go = Node("GameManager");
                if (online) go.AddComponent<PhotonView>();
                Gm = go.AddComponent<GameManager>();
                Om = go.AddComponent<OrderManager>();
                // The OrderManager gets an empty queuePoints array rather than none.
                Engine.Set(Om, "queuePoints", new GameObject[0]);
                var display = Engine.Prefab("OrderDisplay");
                display.AddComponent<Image>();
                // The display prefab uses its own Image as the fill bar and is what GameManager
                // clones into orderContentList.
                Engine.Set(display.AddComponent<OrderDisplay>(), "fillBar", display.GetComponent<Image>());
                // The pairs are written by field name in order. A wrong name or type only fails
                // inside Engine.Set.
                foreach (var (field, value) in new (string, object)[]
                {
                    ("levelTimeMinutes", minutes), ("timerText", Timer), ("scoreText", Score), ("scoreForValidOrder", 20),
                    ("scoreForInvalidOrder", -10), ("orderContentList", Node("Orders").transform), ("orderPrefab", display)
                })
                    Engine.Set(Gm, field, value);
            }
        }

        protected static GameObject Node(string name, Transform parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            // The parent is set without keeping world position and the position is then applied
            // locally, so it is relative to the parent. With no parent it is the world position.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>A food whose model is a wrapper prefab (Rigidbody, ObjectHandler) on that layer.</summary>
        protected static FoodProperties Food(string name, int layer = 0, float health = 1)
        {
            // The food has no recipes, so nothing combines with it, and health defaults to 1.
            var food = ScriptableObject.CreateInstance<FoodProperties>();
            food.name = name;
            food.health = health;
            food.recipes = new FoodRecipe[0];
            // The model prefab carries the food's name, and the layer lets a food sit on a chosen
            // layer, such as the dirty plate on 10.
            food.objectToDisplaySingleplayer = Wrapper(Engine.Prefab(name), layer);
            return food;
        }

        protected static GameObject Wrapper(GameObject go, int layer = 0)
        {
            go.layer = layer;
            // The body is kinematic, so physics does not move the model, and it has a BoxCollider
            // and an ObjectHandler.
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<BoxCollider>();
            go.AddComponent<ObjectHandler>();
            return go;
        }

        /// <summary>The food object prefab dispensers and tables spawn, with its health bar and ingredient list.</summary>
        protected static GameObject FoodPrefab()
        {
            var prefab = Engine.Prefab("Food");
            var food = prefab.AddComponent<FoodObject>();
            // The health bar and the ingredient list sit under the prefab, the list inside a
            // "Canvas" child.
            Engine.Set(food, "healthBar", Node("HealthBar", prefab.transform).AddComponent<Image>());
            Engine.Set(food, "ingredientsDisplay", Node("Ingredients", Node("Canvas", prefab.transform).transform).transform);
            return prefab;
        }

        protected static Order Order(FoodProperties food, float time)
        {
            // The prefab is named after the food plus " Order". time becomes the order's timer,
            // which counts down towards expiry.
            var order = Engine.Prefab(food.name + " Order").AddComponent<Order>();
            order.food = food;
            order.timer = time;
            return order;
        }

        /// <summary>A surface under its own parent and grandparent, as counters are.</summary>
        protected static SnapToSurface Counter(string name, Vector3 position)
        {
            // The hierarchy is Base, then Top, then the surface, with the position on the base.
            // Classroom relies on this to reach the base from the pass.
            var go = Node(name, Node(name + "Top", Node(name + "Base", null, position).transform).transform);
            go.tag = "Surface";
            return go.AddComponent<SnapToSurface>();
        }

        /// <summary>A pass surface of a table, with that id.</summary>
        protected static PassSurfaceScript Pass(int id)
        {
            // The pass reuses Counter, so it is tagged "Surface" and always placed at (0, 0, 6).
            var pass = Counter("Pass", new Vector3(0, 0, 6)).gameObject.AddComponent<PassSurfaceScript>();
            Engine.Set(pass, "tableId", id);
            return pass;
        }

        /// <summary>A food lying on that holder: its model wrapper with the FoodObject as child 0.</summary>
        protected static GameObject Dish(FoodProperties food, Component holder)
        {
            // The model is parented under the holder. The FoodObject is its first child and points
            // back to both the model and the holder.
            var model = Wrapper(Node(food.name, holder.transform));
            var fo = Node("Food", model.transform).AddComponent<FoodObject>();
            fo.foodProperties = food;
            fo.displayedObject = model;
            fo.holder = holder.gameObject;
            return model;
        }

        /// <summary>A plate (wrapper around a plate surface) holding that food, as a player carries it.</summary>
        protected static GameObject Plate(FoodProperties food)
        {
            var plate = Wrapper(Node("Plate"));
            var surface = Node("PlateSurface", plate.transform).AddComponent<SnapToSurface>();
            // isPlate marks this surface as a plate, and its held dish is the food that pass
            // surfaces receive in DropOnSurface.
            surface.isPlate = true;
            surface.objHeld = Dish(food, surface);
            return plate;
        }
    }
}
