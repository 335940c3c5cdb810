using System.Collections.Generic;
using System.Linq;
using AI;
using Objects;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Tests
{
    /// <summary>Job 28: the AI cook turns its order into recipes and works them between dispensers and its two work spots.</summary>
    public class AiTests : ScriptedScene
    {
        private readonly List<FoodProperties> _base;
        private readonly FoodProperties[] _dispensed = new FoodProperties[11];
        private Level _level;
        private float _served;

        public AiTests()
        {
            _base = Enumerable.Repeat(Food("Nothing"), 11).ToList();
        }

        [Fact]
        public void Job28_AiCook_ChopsCooksCombinesPlatesAndServes()
        {
            var leaf = Base("Chopped lettuce", 0, Food("Lettuce", 0, 0.2f));
            var cooked = Base("Cooked steak", 3, Food("Steak", 8, 0.3f));
            var sandwich = Food("Sandwich");
            var recipe = Recipe(leaf, cooked, sandwich);
            var trace = Run(sandwich, recipe);
            Assert.Equal(new[]
            {
                "Counter: | Counter: | ", "Board: | Counter: | Lettuce", "Board:Lettuce | Counter: | ", "Board:Chopped lettuce | Counter: | ",
                "Board: | Counter: | Chopped lettuce", "Board: | Counter:Chopped lettuce | ",
                "Stove: | Counter:Chopped lettuce | Steak", "Stove:Steak | Counter:Chopped lettuce | ",
                "Stove:Cooked steak | Counter:Chopped lettuce | ", "Stove: | Counter:Chopped lettuce | Pan",
                "Stove: | Counter:Sandwich | Pan", "PlateCounter: | Counter:Sandwich | ", "PlateCounter: | Counter: | Sandwich",
                "PlateCounter:Sandwich | Counter: | ", "PlateCounter: | Counter: | Plate", "PlateCounter: | Counter:Sandwich | "
            }, trace);
            // Each use of the board waits out its cooldown, 20 s: two uses chop the lettuce, a third wait sees it.
            Assert.InRange(_served, 45, 50);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>A recipe whose ingredient is another recipe's result comes second, and that ingredient is taken from storage.</summary>
        [Fact]
        public void AiCook_MakesNestedRecipesFirstAndUsesWhatStorageHolds()
        {
            var bread = Base("Bread", 2);
            var dressed = Food("Dressed bread");
            var sandwich = Food("Sandwich");
            var trace = Run(sandwich, Recipe(dressed, Base("Ham", 10), sandwich), Recipe(bread, Base("Butter", 9), dressed));
            Assert.Equal(new[]
            {
                "Counter: | Counter: | ", "Counter: | Counter: | Bread", "Counter: | Counter:Bread | ", "Counter: | Counter:Bread | Butter",
                "Counter: | Counter:Dressed bread | ", "Counter: | Counter:Dressed bread | Ham",
                "PlateCounter: | Counter:Sandwich | ", "PlateCounter: | Counter: | Sandwich", "PlateCounter:Sandwich | Counter: | ",
                "PlateCounter: | Counter: | Plate", "PlateCounter: | Counter:Sandwich | "
            }, trace);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>Base ingredient 6 is chopped on the board, then ground on the pilon.</summary>
        [Fact]
        public void AiCook_ChopsThenGrindsBaseIngredientSix()
        {
            var mint = Food("Mint", 0, 0.1f);
            var paste = Base("Mint paste", 6, mint);
            (mint.transformedObject = Food("Chopped mint", 0, 0.1f)).transformedObject = paste;
            var mojito = Food("Mojito");
            var trace = Run(mojito, Recipe(Base("Bread", 2), paste, mojito));
            Assert.Contains("Pilon:Mint paste | Counter:Bread | ", trace);
        }

        /// <summary>A recipe needed twice is made once: its second copy finds its result in storage.</summary>
        [Fact]
        public void AiCook_RecipeNeededTwiceTakesItsResultFromStorage()
        {
            var (dressed, twice) = (Food("Dressed bread"), Food("Double"));
            var trace = Run(twice, Recipe(dressed, dressed, twice), Recipe(Base("Bread", 2), Base("Butter", 9), dressed));
            Assert.Equal("PlateCounter: | Counter:Dressed bread | ", trace.Last());
            Assert.Empty(Engine.Errors);
        }

        #region Scene

        /// <summary>A base ingredient at that index of the cook's list, dispensed as itself or as a raw food that turns into it.</summary>
        private FoodProperties Base(string name, int index, FoodProperties raw = null)
        {
            _level ??= new Level(minutes: 10);
            var food = Food(name);
            _base[index] = food;
            _dispensed[index] = raw ?? food;
            if (raw != null) raw.transformedObject = food;
            var dispenser = Counter(name + " crate", new Vector3(index - 5, 0, 6)).gameObject.AddComponent<FoodDispenser>();
            dispenser.foodToDispense = raw ?? food;
            Engine.Set(dispenser, "foodPrefab", FoodPrefab());
            return food;
        }

        /// <summary>a + b gives result; a's recipes list it, as dropping b on a combines them.</summary>
        private static FoodRecipe Recipe(FoodProperties a, FoodProperties b, FoodProperties result)
        {
            var recipe = new FoodRecipe { result = result };
            Engine.Set(recipe, "ingredients", new[] { a, b });
            recipe.Awake();
            a.recipes = a.recipes.Append(recipe).ToArray();
            return recipe;
        }

        /// <summary>
        /// Plays the cook on its order until nothing changed for 25 s (longer than a use's cooldown) and
        /// returns what was seen each time it changed: the work spot's surface and foods, the
        /// storage's foods, and the held object.
        /// </summary>
        private List<string> Run(FoodProperties order, params FoodRecipe[] recipes)
        {
            _level.Gm.inGameFoodRecipes = recipes.ToList();
            var cook = Node("Cook");
            cook.AddComponent<NavMeshAgent>().speed = 4;
            var ai = cook.AddComponent<AiScript>();
            var spots = new[] { Node("Work", null, new Vector3(-2, 0, 2)).transform, Node("Storage", null, new Vector3(2, 0, 2)).transform };
            Engine.Set(ai, "objectPlaceholder", Node("Hands", cook.transform, new Vector3(0, 1, 0.5f)));
            Engine.Set(ai, "workSurfaceTransform", spots);
            Engine.Set(ai, "surfaces", new[] { Spot("Counter"), Spot("Board"), Stove(), Spot("PlateCounter", Plate()), Spot("Glass"), Spot("Pilon") });
            Engine.Set(ai, "baseIngredientList", _base);
            Engine.Set(ai, "propertiesToTransform", _dispensed);
            Engine.Set(ai, "final", Enumerable.Repeat(order, 6).ToArray());
            ai.order = order;
            Engine.Play();
            Engine.Step();
            ai.Begin();

            var trace = new List<string>();
            for (var i = 0; i * Engine.FrameTime < _served + 25; i++)
            {
                var surfaces = spots.Select(t => t.GetChild(0).GetComponentInChildren<SnapToSurface>()).ToArray();
                var now = $"{surfaces[0].name}:{Foods(surfaces[0])} | Counter:{Foods(surfaces[1])} | {ai.objectHeld?.name.Replace("(Clone)", "")}";
                if (trace.LastOrDefault() != now) { trace.Add(now); _served = i * Engine.FrameTime; }
                Engine.Step();
            }
            return trace;
        }

        private static string Foods(Component c) => string.Join(",", c.GetComponentsInChildren<FoodObject>().Select(f => f.foodProperties.name));

        /// <summary>A work-spot surface prefab: a base with that surface, which may hold an object.</summary>
        private static GameObject Spot(string name, GameObject held = null)
        {
            var root = Engine.Prefab(name + "Base");
            var surface = Node(name, root.transform).AddComponent<SnapToSurface>();
            if (name is "Board" or "Pilon") surface.gameObject.AddComponent<UseObject>();
            if (held == null) return root;
            held.transform.SetParent(surface.transform, false);
            surface.objHeld = held;
            return root;
        }

        /// <summary>A stove: its top holds a pan (a layer-8 container), and the plate under it cooks what the pan holds.</summary>
        private static GameObject Stove()
        {
            var pan = Wrapper(Node("Pan"), 8);
            Node("MoveablePlaceHolder", pan.transform).AddComponent<SnapToSurface>();
            var stove = Spot("Stove", pan);
            Node("Plate", stove.transform).AddComponent<CookingPlatesScript>();
            return stove;
        }

        private static GameObject Plate()
        {
            var plate = Wrapper(Node("Plate"));
            Node("PlateSurface", plate.transform).AddComponent<SnapToSurface>().isPlate = true;
            return plate;
        }

        #endregion
    }
}
