/*
 * Builds one complete kitchen level from the project's own components and returns a Kitchen that
 * holds handles to its key parts. Build registers the scenes and a reload hook, then calls Create,
 * then the optional configure callback, then Engine.Play. Create wires the level in a fixed order:
 * food definitions and the salad order, the GameManager and OrderManager with their UI and guest
 * prefabs, the counter row, the table, and last the player. Private fields of the components are
 * filled by name through Engine.Set. The small helpers below Create each return one ready part,
 * placed by local position under an optional parent.
 */
using System;
using System.Collections.Generic;
using GameManagement;
using Objects;
using PlayerManagement;
using RoomManagement;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Handles on one built kitchen level, for the program and the tests.
    /// </summary>
    public class Kitchen
    {
        /// <summary>
        /// GameManager and OrderManager sit on the same GameObject, as Create adds both to one
        /// node.
        /// </summary>
        public GameManager GameManager;
        public OrderManager OrderManager;
        public PlayerController Player;
        public TableScript Table;
        /// <summary>Left (tableId 1) and right (tableId 2) pass surfaces of the table.</summary>
        public PassSurfaceScript[] PassSurfaces;
        public FoodDispenser Dispenser;
        public UseObject Board;
        /// <summary>The two counters that start with a clean plate.</summary>
        public SnapToSurface[] PlateCounters;
        public TrashScript Trash;
        /// <summary>
        /// The three foods form one chain: Lettuce transforms into Salad, and a Salad spawns a
        /// DirtyPlate.
        /// </summary>
        public FoodProperties Lettuce, Salad, DirtyPlate;
        /// <summary>The GameManager's timer ("mm:ss") and score ("0000") texts.</summary>
        public TMP_Text TimerText, ScoreText;
        public GameObject SpawnPoint;
        public GameObject[] QueuePoints;
    }

    /// <summary>
    /// Builds, on the stand-in engine, one single-player kitchen level from the project's own
    /// classes, with blank placeholders for the art. Ground plan (x right, z up, y = 0 everywhere):
    /// a counter row at z = -2 (lettuce dispenser x -2, board 0, plate counters 2 and 4, trash 6),
    /// the player at (0, -0.8), the table at (3, 4) with its pass surfaces at (2.4, 3) and
    /// (3.6, 3), guests coming in at (-9, 2) to queue at (-3, 2) and (-4, 5).
    /// </summary>
    public static class KitchenLevel
    {
        /// <summary>
        /// The result scene names derive from this one, giving "Kitchen (Victory)" and "Kitchen
        /// (Defeat)".
        /// </summary>
        public const string SceneName = "Kitchen";
        public const string Victory = SceneName + " (Victory)";
        public const string Defeat = SceneName + " (Defeat)";

        /// <summary>
        /// Puts the level and its result scenes in the build list, builds the level in build mode,
        /// lets configure change serialized values, then plays it (Awake and OnEnable; Start runs at
        /// the first frame). Loading "Kitchen" again (EndCanvasScript.Restart) rebuilds it.
        /// Does not reset the engine.
        /// </summary>
        public static Kitchen Build(Action<Kitchen> configure = null)
        {
            Engine.SetScenes(SceneName, Victory, Defeat);
            // On a reload the callback's Kitchen is discarded, so the handles this method returns
            // belong to the first build only.
            Engine.OnLoad(SceneName, () => Create());
            Engine.BeginBuild(SceneName);
            // Create must come after BeginBuild so that its objects are made in build mode.
            var kitchen = Create();
            // configure runs before Play, so any values it changes are already in place when Awake
            // and OnEnable run.
            configure?.Invoke(kitchen);
            Engine.Play();
            return kitchen;
        }

        private static Kitchen Create()
        {
            var k = new Kitchen();

            #region Food

            // A single food prefab serves both the dispenser and the table (foodPrefab and
            // foodObjectPrefab below).
            var food = FoodPrefab();
            k.Lettuce = Food("Lettuce", Wrapper("Lettuce", 0), 0.35f);
            k.Salad = Food("Salad", Wrapper("Salad", 0), 1f);
            // The dirty plate's wrapper is on layer 10, while the other two foods use layer 0.
            k.DirtyPlate = Food("DirtyPlate", Wrapper("DirtyPlate", 10), 1f);
            k.Lettuce.transformedObject = k.Salad;
            k.Salad.spawnDirtyObject = k.DirtyPlate;
            // The salad's one ingredient is lettuce.
            k.Salad.ingredientsList.Add(k.Lettuce);

            var order = Engine.Prefab("Salad Order");
            var saladOrder = order.AddComponent<Order>();
            saladOrder.food = k.Salad;
            saladOrder.timer = 60;
            saladOrder.imageToDisplay = new Sprite { name = "Salad" };

            #endregion

            #region Game manager and its UI

            var canvas = Node("Canvas", null, Vector3.zero);
            canvas.AddComponent<Canvas>();
            k.TimerText = Node("TimerText", canvas.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
            k.ScoreText = Node("ScoreText", canvas.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
            var orderList = Node("OrderList", canvas.transform, Vector3.zero);

            var orderDisplay = Engine.Prefab("OrderDisplay");
            orderDisplay.AddComponent<Image>();
            var fillBar = Node("FillBar", orderDisplay.transform, Vector3.zero).AddComponent<Image>();
            // Engine.Set writes a private serialized field by its name, here OrderDisplay.fillBar.
            Engine.Set(orderDisplay.AddComponent<OrderDisplay>(), "fillBar", fillBar);

            // Program.Ended looks for a LevelGodScript after the result scene loads and prints its
            // score.
            var levelGod = Engine.Prefab("LevelGod");
            levelGod.AddComponent<LevelGodScript>();

            k.SpawnPoint = Node("SpawnPoint", null, new Vector3(-9, 0, 2));
            k.QueuePoints = new[]
            {
                Node("QueuePoint 1", null, new Vector3(-3, 0, 2)),
                Node("QueuePoint 2", null, new Vector3(-4, 0, 5))
            };

            var manager = Node("GameManager", null, Vector3.zero);
            k.GameManager = manager.AddComponent<GameManager>();
            k.OrderManager = manager.AddComponent<OrderManager>();
            var gm = k.GameManager;
            gm.levelName = SceneName;
            gm.inGameFoodProperties = new List<FoodProperties> { k.Lettuce, k.Salad, k.DirtyPlate };
            // There are three entries, one per food in inGameFoodProperties, and only the first
            // has a sprite.
            gm.ingredientsSprites = new List<Sprite> { new Sprite { name = "Lettuce" }, null, null };
            // With 1 minute and 0 seconds, the level lasts 60 s, and the last 10 s are the rush
            // time.
            Engine.Set(gm, "levelTimeMinutes", 1);
            Engine.Set(gm, "levelTimeSeconds", 0);
            Engine.Set(gm, "rushTimeSeconds", 10);
            Engine.Set(gm, "timerText", k.TimerText);
            Engine.Set(gm, "scoreText", k.ScoreText);
            Engine.Set(gm, "scoreForValidOrder", 20);
            Engine.Set(gm, "scoreForInvalidOrder", -10);
            Engine.Set(gm, "scoreForBonus", 10);
            // A single valid order, worth 20, reaches exactly the first threshold of 20.
            Engine.Set(gm, "thresholds", new List<int> { 20, 40, 60 });
            Engine.Set(gm, "levelGod", levelGod);
            Engine.Set(gm, "orderContentList", orderList.transform);
            Engine.Set(gm, "orderPrefab", orderDisplay);

            var om = k.OrderManager;
            om.possibleOrders = new List<Order> { saladOrder };
            // A new order comes after 2 to 3 s, and eating takes 3 to 4 s.
            om.boundsTimeBeforeOrder = new Vector2(2, 3);
            om.boundsTimeForEating = new Vector2(3, 4);
            Engine.Set(om, "maxAmountGroup", 2);
            Engine.Set(om, "maxClientsPerGroup", 2);
            Engine.Set(om, "timeBetweenNewClient", 1f);
            Engine.Set(om, "spawnPoint", k.SpawnPoint);
            Engine.Set(om, "queuePoints", k.QueuePoints);
            // Each of the two guest prefabs is built separately by Guest.
            Engine.Set(om, "clientPrefab", new List<GameObject> { Guest("Guest A"), Guest("Guest B") });

            #endregion

            #region Kitchen

            var dispenser = Surface("LettuceDispenser", "LettuceCrate", new Vector3(-2, 0, -2));
            // The dispenser is added to the surface object itself, not to its positioning parent.
            k.Dispenser = dispenser.gameObject.AddComponent<FoodDispenser>();
            k.Dispenser.foodToDispense = k.Lettuce;
            Engine.Set(k.Dispenser, "foodPrefab", food);

            k.Board = Surface("Board", "BoardCounter", new Vector3(0, 0, -2)).gameObject.AddComponent<UseObject>();

            k.PlateCounters = new[]
            {
                Surface("Counter", "Counter 1", new Vector3(2, 0, -2)),
                Surface("Counter", "Counter 2", new Vector3(4, 0, -2))
            };
            var plate = PlatePrefab();
            foreach (var counter in k.PlateCounters)
            {
                // Each counter gets its own copy of the one plate prefab, parented under the
                // counter.
                var copy = UnityEngine.Object.Instantiate(plate, counter.transform);
                // Instantiate appends "(Clone)" to a copy's name, so the name is reset;
                // Program.Describe prints held.name.
                copy.name = "Plate";
                // Making the copy kinematic keeps physics from moving the plate off its counter.
                copy.GetComponent<Rigidbody>().isKinematic = true;
                // The plate's own surface (its child) records the counter as its holder, and the
                // next line makes the counter hold the plate, so the two links point both ways.
                copy.GetComponentInChildren<SnapToSurface>().holder = counter.gameObject;
                counter.objHeld = copy;
            }

            var trash = Surface("TrashCan", "Trash", new Vector3(6, 0, -2));
            k.Trash = trash.gameObject.AddComponent<TrashScript>();

            #endregion

            #region Table

            // The table goes on layer 11 and gets no tag.
            var table = Node("Table", null, new Vector3(3, 0, 4), null, 11);
            table.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
            k.Table = table.AddComponent<TableScript>();
            // A capacity of 4 matches the four seats created below.
            k.Table.capacity = 4;
            k.Table.foodObjectPrefab = food;
            var seats = new List<Transform>();
            // Seats sit at x ±1.2 and z ±0.5 from the table centre; for example, (-1.2, 0.5) lands
            // at world (1.8, 3.5).
            foreach (var (x, z) in new[] { (-1.2f, 0.5f), (-1.2f, -0.5f), (1.2f, 0.5f), (1.2f, -0.5f) })
                seats.Add(Node("Seat", table.transform, new Vector3(x, 0, z)).transform);
            Engine.Set(k.Table, "seats", seats);
            var passes = Node("PassSurfaces", table.transform, Vector3.zero);
            // Pass puts each surface at local z -1, so the left one at x -0.6 ends up at world (3
            // - 0.6, 4 - 1) = (2.4, 3).
            k.PassSurfaces = new[] { Pass("PassSurface Left", passes.transform, -0.6f, 1), Pass("PassSurface Right", passes.transform, 0.6f, 2) };
            // The table is given a new list built from the array, not the array itself.
            Engine.Set(k.Table, "passSurfaces", new List<PassSurfaceScript>(k.PassSurfaces));

            #endregion

            // The board's centre lies 1.2 from this spot, which is inside the player's 1.6
            // interaction sphere.
            k.Player = Player(new Vector3(0, 0, -0.8f));
            return k;
        }

        #region Parts

        /// <summary>A scene object (or a prefab's child) at a local position.</summary>
        private static GameObject Node(string name, Transform parent, Vector3 position, string tag = null, int layer = 0)
        {
            // The layer is set in the initializer, so every node gets a layer, 0 by default.
            var go = new GameObject(name) { layer = layer };
            if (tag != null) go.tag = tag;
            // Passing false to SetParent keeps local values, so the localPosition below is
            // relative to the parent; with no parent it is a world position.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>A 1-unit surface under its own parent (ObjectHandler reads the holder's parent).</summary>
        private static SnapToSurface Surface(string name, string parentName, Vector3 position)
        {
            // The position sits on the parent, and the tagged surface child stays at the parent's
            // origin.
            var parent = Node(parentName, null, position);
            var surface = Node(name, parent.transform, Vector3.zero, "Surface");
            surface.AddComponent<BoxCollider>();
            return surface.AddComponent<SnapToSurface>();
        }

        /// <summary>A pass surface on the table's near edge, with its order and coke icons.</summary>
        private static PassSurfaceScript Pass(string surfaceName, Transform parent, float x, int tableId)
        {
            // Local z -1 places the surface one unit toward -z from the table's centre.
            var surface = Node(surfaceName, parent, new Vector3(x, 0, -1), "Surface");
            surface.AddComponent<BoxCollider>();
            surface.AddComponent<SnapToSurface>();
            var pass = surface.AddComponent<PassSurfaceScript>();
            Engine.Set(pass, "tableId", tableId);
            var display = surface.AddComponent<DisplayOrder>();
            // Each tuple names a DisplayOrder Canvas field, its Image field, and a label used in
            // the node names.
            foreach (var (canvas, image, name) in new[] { ("_canvas", "order", "Order"), ("_canvascoca", "coca", "Coke") })
            {
                // Each icon canvas sits one unit above the surface.
                var icon = Node(name + "Canvas", surface.transform, new Vector3(0, 1, 0));
                Engine.Set(display, canvas, icon.AddComponent<Canvas>());
                Engine.Set(display, image, Node(name + "Icon", icon.transform, Vector3.zero).AddComponent<Image>());
            }
            return pass;
        }

        /// <summary>The model a food shows as: the wrapper the FoodObject goes under as child 0.</summary>
        private static GameObject Wrapper(string name, int layer)
        {
            var wrapper = Engine.Prefab(name);
            // Every food and plate wrapper is tagged "Pickable" and carries a Rigidbody, a 0.5 box
            // collider and an ObjectHandler.
            wrapper.tag = "Pickable";
            wrapper.layer = layer;
            wrapper.AddComponent<Rigidbody>();
            wrapper.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            wrapper.AddComponent<ObjectHandler>();
            return wrapper;
        }

        private static FoodProperties Food(string name, GameObject wrapper, float health)
        {
            var food = ScriptableObject.CreateInstance<FoodProperties>();
            food.name = name;
            food.objectToDisplaySingleplayer = wrapper;
            food.health = health;
            // Every food gets an empty recipes array, never null.
            food.recipes = new FoodRecipe[0];
            return food;
        }

        /// <summary>The food object spawned by dispensers and tables, with its health bar and ingredient icons.</summary>
        private static GameObject FoodPrefab()
        {
            var food = Engine.Prefab("Food");
            var foodObject = food.AddComponent<FoodObject>();
            var ui = Node("Canvas", food.transform, new Vector3(0, 1, 0));
            var healthBar = Node("HealthBar", ui.transform, Vector3.zero);
            // The health bar starts inactive.
            healthBar.SetActive(false);
            // The ingredient icon is a separate prefab, handed over as ingredientsPrefab.
            var icon = Engine.Prefab("Ingredient");
            icon.AddComponent<Image>();
            Engine.Set(foodObject, "healthBar", healthBar.AddComponent<Image>());
            Engine.Set(foodObject, "ingredientsDisplay", Node("Ingredients", ui.transform, Vector3.zero).transform);
            Engine.Set(foodObject, "ingredientsPrefab", icon);
            return food;
        }

        /// <summary>A clean plate: a wrapper whose child 0 is a plate surface (no collider of its own).</summary>
        private static GameObject PlatePrefab()
        {
            var plate = Wrapper("Plate", 0);
            // The plate surface sits 0.1 above the wrapper and is flagged isPlate; it gets no
            // collider.
            Node("PlateSurface", plate.transform, new Vector3(0, 0.1f, 0)).AddComponent<SnapToSurface>().isPlate = true;
            return plate;
        }

        private static GameObject Guest(string name)
        {
            var guest = Engine.Prefab(name);
            // Guests are tagged "Client" and get a 0.4 sphere collider and a NavMeshAgent.
            guest.tag = "Client";
            guest.AddComponent<SphereCollider>().radius = 0.4f;
            guest.AddComponent<NavMeshAgent>();
            guest.AddComponent<ClientScript>();
            // The Animator goes on a "Model" child, not on the guest root; the player is built the
            // same way.
            Node("Model", guest.transform, Vector3.zero).AddComponent<Animator>();
            return guest;
        }

        /// <summary>
        /// The player (layer 9): body, animated model, the placeholder held objects hang from, the
        /// interaction sphere that feeds it surfaces and the point of its pick box, 0.6 ahead.
        /// </summary>
        private static PlayerController Player(Vector3 position)
        {
            // The player is tagged "Player" and placed on layer 9.
            var player = Node("Player", null, position, "Player", 9);
            player.AddComponent<Rigidbody>();
            player.AddComponent<SphereCollider>().radius = 0.4f;
            var controller = player.AddComponent<PlayerController>();
            Node("Model", player.transform, Vector3.zero).AddComponent<Animator>();
            // Held objects hang 0.5 up and 0.5 forward from the player's origin.
            var placeholder = Node("ObjectPlaceholder", player.transform, new Vector3(0, 0.5f, 0.5f));
            var sphere = Node("InteractionSphere", player.transform, Vector3.zero);
            var trigger = sphere.AddComponent<SphereCollider>();
            trigger.radius = 1.6f;
            // The 1.6 sphere is a trigger, so it detects nearby surfaces without blocking
            // movement.
            trigger.isTrigger = true;
            Engine.Set(sphere.AddComponent<InteractionSphere>(), "playerController", controller);
            // This node carries only a position; the controller receives its transform as
            // boxCollider.
            var box = Node("InteractionBox", player.transform, new Vector3(0, 0, 0.6f));

            var camera = Engine.Prefab("Main Camera");
            camera.tag = "MainCamera";
            Engine.Set(controller, "cameraToSpawn", camera);
            Engine.Set(controller, "objectPlaceholder", placeholder.transform);
            Engine.Set(controller, "boxCollider", box.transform);
            // Tuning values: movement speed 2.5, boost force 5, boost tank 1, and a 0.2 s cooldown
            // between surface uses.
            Engine.Set(controller, "movementSpeed", 2.5f);
            Engine.Set(controller, "boostForce", 5f);
            Engine.Set(controller, "boostTank", 1f);
            Engine.Set(controller, "useSurfaceCoolDown", 0.2f);
            return controller;
        }

        #endregion
    }
}
