/*
 * Drives the example kitchen frame by frame and checks what the player's key presses do to held
 * objects, surfaces, animator flags and logged errors. Each test builds the level with Kit.Kitchen
 * and stands the player in front of a counter with Kit.At. It then presses keys through Kit.Press
 * or Engine.Press and Engine.Step, and asserts the outcome. The private helpers in KitchenTests
 * add counters, carried containers, foods, a sink and a glass-and-ingredient setup on top of that
 * level. Kit holds the scene helpers that other tests share. Theories that take online run once
 * offline and once as room master with PhotonViews on the scene objects.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Objects;
using Photon.Pun;
using Photon.Realtime;
using PlayerManagement;
using RoomManagement;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 10, 11, 12, 14 and 15 (player controls, food, fire, sink and trash, cocktails) in the example kitchen.</summary>
    public class KitchenTests : WorldTest
    {
        /// <summary>The food a wrapper (or a plate's wrapper) carries.</summary>
        private static FoodProperties Food(GameObject held) => held ? held.GetComponentInChildren<FoodObject>()?.foodProperties : null;

        /// <summary>A surface named name under its own parent at (x, 0, -2), the counter row; networked online.</summary>
        private static SnapToSurface Counter(string name, float x, bool online = false)
        {
            // The Surface tag and the BoxCollider make this object a counter. Because
            // transform.position is in world space and the new parent sits at the origin, the
            // surface lands at (x, 0, -2), which is the row that Kit.At(k, x) faces.
            var surface = new GameObject(name) { tag = "Surface" };
            // The PhotonView goes only on online surfaces, in the same way Kit.Networked handles
            // the level's own counters.
            if (online) surface.AddComponent<PhotonView>();
            surface.transform.SetParent(new GameObject(name + " Counter").transform);
            surface.transform.position = new Vector3(x, 0, -2);
            surface.AddComponent<BoxCollider>();
            return surface.AddComponent<SnapToSurface>();
        }

        /// <summary>A carried container: child 0 is its surface; networked online.</summary>
        private static SnapToSurface Container(string name, bool online, string inside = "MoveablePlaceHolder")
        {
            // The carried parent is what the player picks up, so callers pass
            // glass.transform.parent.gameObject to PickObject. The SnapToSurface that is returned
            // sits on the child, which is named by inside; the pan uses PanSurface for this.
            var surface = new GameObject(inside);
            surface.transform.SetParent(Kit.Carried(new GameObject(name)).transform);
            if (online)
            {
                // Online, both the surface child and its carried parent need a PhotonView.
                surface.AddComponent<PhotonView>();
                surface.transform.parent.gameObject.AddComponent<PhotonView>();
            }
            return surface.AddComponent<SnapToSurface>();
        }

        /// <summary>A food whose model (offline and online) is a new carried prefab on that layer.</summary>
        private static FoodProperties Props(string name, int layer = 0, float health = 1)
        {
            // Both display models point at one Carried prefab, so offline and online spawns give
            // the same model, and the PhotonView is added to it in either case. The layer lets a
            // food be marked: 13 for a cocktail ingredient, 14 for the ash that the trash refuses.
            var food = ScriptableObject.CreateInstance<FoodProperties>();
            food.name = name;
            food.objectToDisplay = food.objectToDisplaySingleplayer = Kit.Carried(Engine.Prefab(name));
            food.objectToDisplay.AddComponent<PhotonView>();
            food.objectToDisplay.layer = layer;
            food.health = health;
            // The food starts with an empty recipe array. Job11_Recipe later gives the salad a
            // recipe of its own.
            food.recipes = new FoodRecipe[0];
            return food;
        }

        /// <summary>A sink at x -4 (a usable surface) that puts clean plates on a rack at x -6.</summary>
        private static SinkScript Sink(Kitchen k, bool online = false)
        {
            // The sink is a counter at x -4 that can be used with E through UseObject. Engine.Set
            // writes private fields by name.
            var sink = Counter("Sink", -4, online);
            sink.gameObject.AddComponent<UseObject>();
            var washer = sink.gameObject.AddComponent<SinkScript>();
            // The clean plate it spawns is the plate held by the second plate counter. That
            // counter is at x 4 by the 2 + 2 * counter layout that Serve uses.
            Engine.Set(washer, "cleanPlatePrefab", k.PlateCounters[1].objHeld);
            Engine.Set(washer, "plateSurface", Counter("SinkObjectPlaceholder", -6, online).gameObject);
            Engine.Set(washer, "foamParticules", Engine.Prefab("Foam"));
            return washer;
        }

        /// <summary>Puts the food on the board and takes it from there (A).</summary>
        private static GameObject Take(Kitchen k, FoodProperties food)
        {
            // The player stands at x 0, facing the board. The object returned is what the player
            // now holds, which tests compare with later.
            Kit.Put(k, food, k.Board.gameObject);
            Kit.At(k, 0);
            Kit.Press(KeyCode.A);
            return k.Player.objHeld;
        }

        /// <summary>The player holding an empty glass named glassName, at the board holding an ingredient (layer 13).</summary>
        private static (SnapToSurface glass, GameObject ingredient) Bar(Kitchen k, string glassName, FoodProperties ingredient, bool online = false)
        {
            // isGlass marks the container as a glass. The player holds the glass parent, and the
            // ingredient lies on the board in front, so the test's next A presses the glass onto
            // the ingredient.
            var glass = Container(glassName, online);
            glass.isGlass = true;
            k.Player.PickObject(glass.transform.parent.gameObject);
            var held = Kit.Put(k, ingredient, k.Board.gameObject);
            Kit.At(k, 0);
            return (glass, held);
        }

        /// <summary>Fire always spreads, to the first surface in reach.</summary>
        private class Spreading : System.Random
        {
            /// <summary>
            /// Both overloads ignore their bounds, so every roll on the board repeats the same
            /// value and the spread becomes deterministic. Next(max) returning 0 picks the lowest
            /// index of any range.
            /// </summary>
            public override int Next(int minValue, int maxValue) => 5;
            public override int Next(int maxValue) => 0;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job10_PlayerControls_MoveBoostPickDropUseThrow(bool online)
        {
            // With zero groups, OrderManager's maxAmountGroup is 0, so no guests interfere with
            // the controls.
            var k = Kit.Kitchen(online, 0);
            var p = k.Player;
            // The animator is a private field of the player, read by name so its condition
            // parameters can be checked.
            var anim = Engine.Get<Animator>(p, "anim");
            Engine.SetAxis("Horizontal", -1);
            Engine.Run(0.5f);
            Assert.Equal(-2.5f, p.transform.position.x, 1); // 0.02 * 2.5 * 100 = 5 units a second
            Assert.Equal(1, anim.GetInteger("condMovement"));
            // Space is held for five frames before condMovement reads 2, the boost state; plain
            // walking reads 1.
            Engine.Press(KeyCode.Space);
            Engine.Step(5);
            Assert.Equal(2, anim.GetInteger("condMovement"));
            Engine.Run(0.4f);
            Engine.Release(KeyCode.Space);
            Engine.SetAxis("Horizontal", 0);
            Engine.Step();
            Assert.InRange(p.transform.position.x, -6.2f, -5.9f); // 2.5 more, and about 1 from the tank

            // At x -2 the player faces the dispenser. The food that arrives in hand is lettuce,
            // and it is flagged isInServer only online.
            Kit.At(k, -2);
            Kit.Press(KeyCode.A);
            var lettuce = p.objHeld;
            Assert.Equal(k.Lettuce, Food(lettuce));
            Assert.Equal(online, lettuce.GetComponentInChildren<FoodObject>().isInServer);
            Assert.True(anim.GetBool("condHold"));
            // Pressing A at the board with something in hand puts it on the board, which leaves
            // the hand empty.
            Kit.At(k, 0);
            Kit.Press(KeyCode.A);
            Assert.Same(lettuce, k.Board.GetComponent<SnapToSurface>().objHeld);
            Assert.False(p.objHeld);

            Engine.Press(KeyCode.E);
            Engine.Step(15); // the cooldown lets two cuts through: not yet a salad
            Assert.True(anim.GetBool("condCut"));
            Assert.Equal(k.Lettuce, Food(k.Board.GetComponent<SnapToSurface>().objHeld));
            // Forty more frames of E finish the cut, turning the lettuce into a salad. condCut is
            // off again after the release.
            Kit.Press(KeyCode.E, 40);
            Assert.False(anim.GetBool("condCut"));
            Assert.Equal(k.Salad, Food(k.Board.GetComponent<SnapToSurface>().objHeld));

            // The salad is picked back up and put onto the plate at the first plate counter, at x
            // 2. It ends up on the plate's own child surface.
            Kit.Press(KeyCode.A);
            Kit.At(k, 2);
            Kit.Press(KeyCode.A);
            Assert.Equal(k.Salad, Food(k.PlateCounters[0].objHeld.GetComponentInChildren<SnapToSurface>().objHeld));

            Kit.At(k, -2);
            // R held for five frames throws the lettuce. It is unparented, above y 1 and past z
            // -1.7, which is forward from the player's z of -0.8 toward the row.
            Kit.Press(KeyCode.A);
            lettuce = p.objHeld;
            Kit.Press(KeyCode.R, 5);
            Assert.False(p.objHeld);
            Assert.Null(lettuce.transform.parent);
            Assert.True(lettuce.transform.position.y > 1f && lettuce.transform.position.z < -1.7f);
            // Engine.Errors gathers everything logged as an error; each flow must finish without
            // any.
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job10_PickLooseObject_HoldsIt()
        {
            var k = Kit.Kitchen(false, 0);
            var ball = Kit.Carried(new GameObject("Ball"));
            ball.transform.position = new Vector3(0, 0, 3);
            // The player stands 0.6 in front of the loose ball and faces it.
            Kit.At(k, new Vector3(0, 0, 2.4f), ball.transform.position);
            Kit.Press(KeyCode.A);
            Assert.Same(ball, k.Player.objHeld);
            Kit.Press(KeyCode.A); // dropped where it stands
            Assert.False(k.Player.objHeld);

            // The salad is set on the floor, and then the tray is put in hand directly. The next A
            // has to scoop the loose salad into the tray.
            var salad = Take(k, k.Salad);
            Kit.At(k, new Vector3(3, 0, 0), new Vector3(3, 0, 1));
            Kit.Press(KeyCode.A); // on the floor, free to go into a carried tray
            var tray = Container("Tray", false);
            k.Player.PickObject(tray.transform.parent.gameObject);
            Kit.Press(KeyCode.A);
            Assert.Same(salad, tray.objHeld);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job11_Food_DispenserRestocksStoveCooksUntilBurntFoodSetsFire(bool online)
        {
            // Healths.Broken marks the burnt food. The configure step makes the salad turn into it
            // and lists it with the game's other foods.
            var burnt = Props("Burnt", 0, FoodProperties.Healths.Broken);
            var k = Kit.Kitchen(online, 0, k =>
            {
                k.Salad.transformedObject = burnt;
                k.GameManager.inGameFoodProperties.Add(burnt);
            });
            // The stove is a counter at x -4. CookingPlatesScript does the cooking, and a fire
            // prefab is what it lights.
            var stove = Counter("StoveTop", -4, online);
            stove.gameObject.AddComponent<CookingPlatesScript>();
            Engine.Set(stove, "fireParticules", Kit.Fire());
            var pan = Container("Pan", online, "PanSurface");
            // The pan is parented onto the stove in the same way the networked code moves objects.
            pan.transform.parent.GetComponent<ObjectHandler>().ChangeParentOverNetwork(stove.gameObject, false);

            // Taking the dispenser's item must leave a different new item in its place.
            var dispenser = k.Dispenser.GetComponent<SnapToSurface>();
            var first = dispenser.objHeld;
            Kit.At(k, -2);
            Kit.Press(KeyCode.A);
            Assert.True(dispenser.objHeld);
            Assert.NotSame(first, dispenser.objHeld);

            // Pressing A at the stove drops the taken food into the pan. After 1.8 s it is still
            // salad; after 5 s more it is burnt and the stove burns.
            Kit.At(k, -4);
            Kit.Press(KeyCode.A);
            Assert.Same(first, pan.objHeld);
            Engine.Run(1.8f);
            Assert.Equal(k.Salad, Food(pan.objHeld));
            Assert.False(stove.onFire);
            Engine.Run(5);
            Assert.Equal(burnt, Food(pan.objHeld));
            Assert.True(stove.onFire);
            // InstantiationData is non-null only when the fire was spawned over the network, so
            // this holds only online.
            Assert.Equal(online, stove.GetComponentInChildren<FireScript>().GetComponent<PhotonView>().InstantiationData != null);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job11_Recipe_IngredientOnFoodWithRecipeGivesResult_ElseRefused()
        {
            var k = Kit.Kitchen(false, 0);
            var mix = ScriptableObject.CreateInstance<FoodRecipe>();
            // The error count is taken after the level is built, so only errors raised by this
            // flow make the counts differ.
            var errors = Engine.Errors.Count;
            // The recipe is one lettuce giving Mixed. It belongs to the salad, so the lettuce only
            // combines with a salad that is already on a surface.
            mix.ingredientsList.Add(k.Lettuce);
            mix.result = Props("Mixed");
            k.Salad.recipes = new[] { mix };
            var board = k.Board.GetComponent<SnapToSurface>();
            var counter = Counter("Counter", -4);
            Kit.Put(k, k.Lettuce, board.gameObject);
            Kit.Put(k, k.Salad, counter.gameObject);

            Kit.At(k, -2);
            Kit.Press(KeyCode.A);
            var lettuce = k.Player.objHeld;
            Kit.At(k, 0);
            // The lettuce is refused: the player keeps it and the board's lettuce is left alone.
            Kit.Press(KeyCode.A); // lettuce has no recipe for lettuce
            Assert.Same(lettuce, k.Player.objHeld);
            Assert.Equal(k.Lettuce, Food(board.objHeld));

            Kit.At(k, -4);
            // On the counter's salad the recipe fires. The held lettuce is destroyed, the hand is
            // empty, and the counter shows the result.
            Kit.Press(KeyCode.A);
            Assert.False(k.Player.objHeld);
            Assert.False(lettuce);
            Assert.Equal(mix.result, Food(counter.objHeld));
            Assert.Equal(errors, Engine.Errors.Count);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job12_Fire_BlocksSpreadsAndDiesAfter50ExtinguisherHits(bool online)
        {
            var k = Kit.Kitchen(online, 0);
            var board = k.Board.GetComponent<SnapToSurface>();
            var dispenser = k.Dispenser.GetComponent<SnapToSurface>();
            // Both surfaces get a fire prefab, so the dispenser can catch fire from the board.
            Engine.Set(board, "fireParticules", Kit.Fire());
            Engine.Set(dispenser, "fireParticules", Kit.Fire());
            Engine.Set(board, "_rnd", new Spreading());
            Kit.Put(k, k.Lettuce, board.gameObject);
            // The lettuce goes on before the fire, so the blocked A that follows has something to
            // refuse.
            board.PutOnFire();
            Kit.At(k, 0);
            var fire = board.GetComponentInChildren<FireScript>();
            Assert.Same(board, fire.surface);
            Assert.Equal(online, fire.GetComponent<PhotonView>().InstantiationData != null);
            // A burning surface is disabled. That is why A cannot take the lettuce.
            Assert.False(board.enabled);
            Kit.Press(KeyCode.A); // blocked: the lettuce stays
            Assert.False(k.Player.objHeld);
            Assert.False(dispenser.onFire);
            Engine.Run(1);
            Assert.True(dispenser.onFire); // spread within 1.5 of the board

            // The extinguisher is a carried object with an inactive particle child. The particles
            // show only while E is held.
            var extinguisher = Kit.Carried(new GameObject("Extinguisher"));
            extinguisher.AddComponent<PhotonView>();
            var particles = new GameObject("Particles");
            particles.SetActive(false);
            particles.transform.SetParent(extinguisher.transform);
            Engine.Set(extinguisher.AddComponent<Extinguisher>(), "particules", particles);
            k.Player.PickObject(extinguisher);
            Engine.Press(KeyCode.E);
            // 49 held frames land 49 hits, one each frame. The fire must survive them and the
            // release must hide the particles.
            Engine.Step(49);
            Assert.True(particles.activeSelf);
            Engine.Release(KeyCode.E);
            Engine.Step();
            Assert.False(particles.activeSelf);
            Assert.True(fire && board.onFire);
            Kit.Press(KeyCode.E); // the 50th hit
            Assert.False(fire);
            Assert.False(board.onFire);
            Assert.True(board.enabled);
            // Each fire has its own health, so the dispenser's fire outlives the board's.
            Assert.True(dispenser.onFire);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job14_SinkAndTrash_WashGivesCleanPlatesTrashDestroysDirtyGlassComesBackEmpty(bool online)
        {
            var k = Kit.Kitchen(online, 0);
            var sink = Sink(k, online);
            // Online, the trash at x 6 needs a PhotonView of its own.
            if (online) k.Trash.gameObject.AddComponent<PhotonView>();
            var rack = Engine.Get<GameObject>(sink, "plateSurface");
            var first = Take(k, k.DirtyPlate);
            Kit.At(k, -4);
            Kit.Press(KeyCode.A);
            var second = Take(k, k.DirtyPlate); // counted, and gone
            Kit.At(k, -4);
            Kit.Press(KeyCode.A);
            Assert.Same(first, sink.GetComponent<SnapToSurface>().objHeld);
            Assert.False(second);
            // The first dirty plate stays on the sink, and the second is destroyed and counted.
            // The count of 1 is the plates waiting to be washed.
            Assert.Equal(1, sink.amountOfPlates);

            Engine.Press(KeyCode.E);
            // The wash leaves one clean plate on the rack with the rack as its holder. The foam
            // turns on as the sink's child 1, the count drops to 0, and the first plate stays
            // shown.
            Engine.Step(110); // ten washes of 0.1, one per cooldown
            Assert.True(Engine.Get<Animator>(k.Player, "anim").GetBool("condWash"));
            Engine.Release(KeyCode.E);
            Engine.Step();
            Assert.Equal(1, rack.transform.childCount);
            var clean = rack.transform.GetChild(0).GetComponentInChildren<SnapToSurface>();
            Assert.True(clean.isPlate);
            Assert.Same(rack, clean.holder);
            Assert.True(sink.onFoam);
            Assert.Equal("Foam(Clone)", sink.transform.GetChild(1).name);
            Assert.Equal(0, sink.amountOfPlates);
            Assert.Same(first, sink.GetComponent<SnapToSurface>().objHeld);

            var glass = Kit.Carried(Engine.Prefab("MojiGlass"));
            glass.AddComponent<PhotonView>();
            // moji is the empty glass the player gets back after trashing a dirty glass.
            Engine.Set(k.Player, "moji", glass);
            // Trash takes a food from the board, walks to the trash at x 6 and presses A. It
            // returns the object that was held, so the caller can see whether it was destroyed.
            GameObject Trash(FoodProperties food)
            {
                var held = Take(k, food);
                Kit.At(k, 6);
                Kit.Press(KeyCode.A);
                return held;
            }
            // Lettuce is destroyed and the hand is left empty. DirtyMoji is destroyed and replaced
            // in hand by a clone of the moji glass.
            Assert.False(Trash(k.Lettuce));
            Assert.False(k.Player.objHeld);
            Assert.False(Trash(Props("DirtyMoji")));
            Assert.Equal("MojiGlass(Clone)", k.Player.objHeld.name);
            Kit.Press(KeyCode.R); // the empty glass thrown away
            // Ash, on layer 14, is refused, so the player still holds it afterwards.
            var ash = Trash(Props("Ash", 14));
            Assert.True(ash);
            Assert.Same(ash, k.Player.objHeld);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData("MojiGlassFull", true)]
        [InlineData("Ice", false)]
        public void Job14_TrashingFromAGlass_FullGlassComesBackEmptyElseOnlyTheContentGoes(string content, bool full)
        {
            var k = Kit.Kitchen(false, 0);
            Engine.Set(k.Player, "moji", Kit.Carried(Engine.Prefab("MojiGlass")));
            var glass = Container("Glass", false);
            // The content is put straight into the glass. Trashing destroys it either way, but
            // only a MojiGlassFull gives the player a clone of moji in place of the glass.
            var inside = glass.objHeld = new GameObject(content);
            inside.transform.SetParent(glass.transform);
            k.Player.PickObject(glass.transform.parent.gameObject);
            Kit.At(k, 6);
            Kit.Press(KeyCode.A);
            Assert.False(inside);
            Assert.Equal(full ? "MojiGlass(Clone)" : "Glass", k.Player.objHeld.name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void Job14_SinkFoam_GoesOffWhenTheLastPlateIsWashed()
        {
            var k = Kit.Kitchen(false, 0);
            var sink = Sink(k);
            for (var i = 0; i < 2; i++)
            {
                Take(k, k.DirtyPlate);
                Kit.At(k, -4);
                Kit.Press(KeyCode.A);
            }
            // Two plates need two washes' worth of E, 230 frames against the 110 used for one.
            // Once both sit on the rack, no Foam clone remains under the sink.
            Kit.Press(KeyCode.E, 230);
            Assert.Equal(2, Engine.Get<GameObject>(sink, "plateSurface").transform.childCount);
            Assert.DoesNotContain(sink.GetComponentsInChildren<Transform>(), t => t.name == "Foam(Clone)");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Job15_Cocktail_GlassOnMatchingIngredientBecomesTheCocktail(bool online)
        {
            // Layer 13 marks the ingredient, and cocktailToSpawn is what a matching glass becomes.
            // The food is listed with the game's foods so it can be found online.
            var mint = Props("Mojito", 13);
            mint.cocktailToSpawn = mint.cocktailToSpawnSingleplayer = Kit.Carried(Engine.Prefab("Mojito cocktail"));
            mint.cocktailToSpawn.AddComponent<PhotonView>();
            var k = Kit.Kitchen(online, 0, k => k.GameManager.inGameFoodProperties.Add(mint));
            var (glass, ingredient) = Bar(k, "MojiGlass", mint, online);
            // The moji glass meets the Mojito. Both are destroyed and the player holds the
            // cocktail clone.
            Kit.Press(KeyCode.A);
            Assert.Equal("Mojito cocktail(Clone)", k.Player.objHeld.name);
            Assert.False(ingredient);
            Assert.False(glass);
        }

        [Theory]
        [InlineData("CosmoGlass", true)]
        [InlineData("MojiGlass", false)]
        public void Job15_Cocktail_OtherGlassRefusesIngredientWithoutCocktailGoesIntoGlass(string glassName, bool cocktail)
        {
            var k = Kit.Kitchen(false, 0);
            var mint = Props("Mojito", 13);
            if (cocktail) mint.cocktailToSpawn = mint.cocktailToSpawnSingleplayer = Kit.Carried(Engine.Prefab("Mojito cocktail"));
            var (glass, ingredient) = Bar(k, glassName, mint);
            // In both cases the player keeps the glass. A cocktail ingredient under the wrong
            // glass stays on the board, while an ingredient without a cocktail goes into the
            // glass.
            Kit.Press(KeyCode.A);
            Assert.Same(glass.transform.parent.gameObject, k.Player.objHeld);
            Assert.Equal(cocktail ? null : ingredient, glass.objHeld);
            Assert.Equal(cocktail, k.Board.GetComponent<SnapToSurface>().objHeld == ingredient);
            Assert.Empty(Engine.Errors);
        }
    }

    /// <summary>Scene helpers shared by the level and kitchen tests.</summary>
    internal static class Kit
    {
        /// <summary>The example kitchen level, configured, played and one frame on.</summary>
        public static Kitchen Kitchen(System.Action<Kitchen> configure = null)
        {
            // configure is passed to the level build, and one Engine.Step then runs a first frame
            // before the test acts.
            var k = KitchenLevel.Build(configure);
            Engine.Step();
            return k;
        }

        /// <summary>
        /// The example kitchen with at most that many guest groups; online it is played as the
        /// room's master with its objects networked. configure runs after that.
        /// </summary>
        public static Kitchen Kitchen(bool online, int groups, System.Action<Kitchen> configure = null)
        {
            // Joining as master comes before the build, so the level is created inside the room.
            if (online) WorldTest.JoinAsMaster();
            return Kitchen(k =>
            {
                Engine.Set(k.OrderManager, "maxAmountGroup", groups);
                // Networking comes before configure, so a configure step sees the PhotonViews and
                // the shared food models.
                if (online) Networked(k);
                configure?.Invoke(k);
            });
        }

        /// <summary>Puts the player in front of the counter at x (row z = -2), facing it.</summary>
        public static void At(Kitchen k, float x) => At(k, new Vector3(x, 0, -0.8f), new Vector3(x, 0, -2));

        /// <summary>Puts the player at position, facing look, and lets its interaction sphere see around.</summary>
        public static void At(Kitchen k, Vector3 position, Vector3 look)
        {
            // LookAt turns the player toward look. The step lets its interaction sphere find what
            // is now in reach.
            k.Player.transform.position = position;
            k.Player.transform.LookAt(look);
            Engine.Step();
        }

        /// <summary>
        /// Waits for a group at a queue point, leads it with A to the table and seats it with A
        /// again beside the table; returns the group.
        /// </summary>
        public static List<ClientScript> SeatGroup(Kitchen k)
        {
            // Four seconds give a group time to reach a queue point. The lead is the guest with a
            // spawn point, and the player stands 0.6 in front of it.
            Engine.Run(4);
            var lead = Object.FindObjectsOfType<ClientScript>().First(c => c.spawnPoint);
            var spot = lead.transform.position;
            At(k, spot - new Vector3(0, 0, 0.6f), spot);
            Press(KeyCode.A);
            // After the first A, every relative is in state 1, following the player.
            Assert.All(lead.relatives, c => Assert.Equal(1, c.currentState));
            // Beside the table, two frames let the followers react, and 3 s let them arrive. The
            // second A then seats them.
            At(k, new Vector3(3, 0, 1.5f), k.Table.transform.position);
            Engine.Step(2);
            // A guest more than 3 from whom it follows walks.
            Assert.All(lead.relatives, c => Assert.True(Engine.Get<Animator>(c, "anim").GetBool("condWalk") ||
                Vector3.Distance(c.transform.position, Engine.Get<GameObject>(c, "_master").transform.position) <= 3));
            Engine.Run(3);
            Press(KeyCode.A);
            return lead.relatives;
        }

        /// <summary>Takes the plate of a plate counter (A), puts the food on it, and passes it at the pass surface (A).</summary>
        public static void Serve(Kitchen k, PassSurfaceScript pass, FoodProperties food, int counter = 0)
        {
            // Plate counters stand at x 2 + 2 * counter, which is 2 for counter 0 and 4 for
            // counter 1. The food goes onto the plate's child 0, its surface.
            At(k, 2 + 2 * counter);
            Press(KeyCode.A);
            Put(k, food, k.Player.objHeld.transform.GetChild(0).gameObject);
            // The player stands 1.2 in front of the pass and faces it before pressing A.
            At(k, pass.transform.position - new Vector3(0, 0, 1.2f), pass.transform.position);
            Press(KeyCode.A);
        }

        /// <summary>A new food on a surface, set up as a dispenser does; returns its wrapper.</summary>
        public static GameObject Put(Kitchen k, FoodProperties food, GameObject surface)
        {
            // The food's properties and holder are set before Initialize, and the returned wrapper
            // is the displayedObject it builds.
            var f = Object.Instantiate(k.Table.foodObjectPrefab).GetComponent<FoodObject>();
            f.foodProperties = food;
            f.holder = surface;
            f.transform.SetParent(surface.transform);
            f.Initialize();
            return f.displayedObject;
        }

        /// <summary>Makes it a thing the player can carry: tag Pickable, body, collider and ObjectHandler.</summary>
        public static GameObject Carried(GameObject go)
        {
            // The collider is a 0.5 cube, small enough to sit in reach of the interaction sphere.
            go.tag = "Pickable";
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            go.AddComponent<ObjectHandler>();
            return go;
        }

        /// <summary>
        /// Online: PhotonViews on the game manager, the player and its hand, the counters, plates,
        /// food and food models; a name setter, and a networked skin that gives the player its animator.
        /// </summary>
        public static void Networked(Kitchen k)
        {
            // The list gathers the dispenser's food prefab, the dispenser and the board.
            var objects = new List<GameObject> { Engine.Get<GameObject>(k.Dispenser, "foodPrefab"), k.Dispenser.gameObject, k.Board.gameObject };
            foreach (var food in new[] { k.Lettuce, k.Salad, k.DirtyPlate })
                objects.Add(food.objectToDisplay = food.objectToDisplaySingleplayer);
            foreach (var counter in k.PlateCounters)
                objects.AddRange(new[] { counter.gameObject, counter.objHeld, counter.objHeld.transform.GetChild(0).gameObject });
            objects.AddRange(k.QueuePoints.Concat(Engine.Get<List<GameObject>>(k.OrderManager, "clientPrefab")));
            objects.AddRange(k.PassSurfaces.Select(p => p.gameObject).Append(k.Table.gameObject));
            // The skin carries the player's animator online. The Names object holds the
            // NameSetter.
            var skin = Engine.Prefab("Skin");
            skin.AddComponent<PhotonView>();
            skin.AddComponent<SkinSetter>();
            skin.AddComponent<Animator>();
            k.Player.skin = skin;
            new GameObject("Names").AddComponent<NameSetter>();
            // The hand is the player's objectPlaceholder. It needs a PhotonView of its own because
            // held objects are parented to it.
            var hand = Engine.Get<Transform>(k.Player, "objectPlaceholder").gameObject;
            foreach (var go in objects.Concat(new[] { k.GameManager.gameObject, k.Player.gameObject, hand }))
                go.AddComponent<PhotonView>();
        }

        /// <summary>A fire prefab: tag Fire, a trigger, and FireScript with its hidden health bar; networked.</summary>
        public static GameObject Fire()
        {
            // The prefab is used as a surface's fireParticules. The Fire tag and the trigger let
            // other objects detect it, and the hidden Image is the health bar FireScript fills.
            var fire = Engine.Prefab("Fire");
            fire.AddComponent<PhotonView>();
            fire.AddComponent<ObjectHandler>();
            fire.tag = "Fire";
            fire.AddComponent<BoxCollider>().isTrigger = true;
            var bar = new GameObject("HealthBar");
            bar.transform.SetParent(fire.transform);
            bar.SetActive(false);
            Engine.Set(fire.AddComponent<FireScript>(), "healthBar", bar.AddComponent<UnityEngine.UI.Image>());
            return fire;
        }

        /// <summary>Holds a key for frames, then releases it.</summary>
        public static void Press(KeyCode key, int frames = 1)
        {
            // The key is down for the given number of frames. One extra step after the release
            // lets the release register, so Press(key) spans two frames.
            Engine.Press(key);
            Engine.Step(frames);
            Engine.Release(key);
            Engine.Step();
        }
    }
}
