using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameManagement;
using Objects;
using Photon.Pun;
using RoomManagement;
using UnityEngine;
using UnityEngine.AI;

namespace AI
{
    /// <summary>
    /// Needs inspector setup: workSurfaceTransform with at least two positions, surfaces with at
    /// least six prefabs, baseIngredientList and propertiesToTransform with at least nine matched
    /// entries, and final with at least six, since those indices are read directly below.
    /// </summary>
    public class AiScript : MonoBehaviour
    {
        private OrderManager _orderManager;
        private NavMeshAgent _agent;
        /// <summary>
        /// True when this object has a PhotonView; Pick then reparents picked objects by RPC
        /// instead of locally.
        /// </summary>
        private bool _isInServer;
        /// <summary>
        /// Set while Pick or Drop walk to a surface and while Use or Cook work. Sequence only
        /// starts a step when it is false, so a step that starts one of these holds back the next
        /// step until the action ends.
        /// </summary>
        private bool _inAction = false;
        /// <summary>
        /// This counts the running sequences. A sequence waits until those its steps started end.
        /// </summary>
        private int _sequenceDepth;
        
        [Header("AI Attributes")]
        [SerializeField] private GameObject objectPlaceholder;
        /// <summary>
        /// The item in the agent's hands. Drop reads and clears it, but Pick never assigns it. When
        /// it is set, Pick only adds to it if it carries a child named MoveablePlaceHolder.
        /// </summary>
        public GameObject objectHeld;

        /// <summary>
        /// Units Use waits between two uses of a surface. The timer drains at half a unit per
        /// second, so 10 means about 20 seconds between uses.
        /// </summary>
        private readonly float _useSurfaceCoolDown = 10f;

        /// <summary>
        /// Per-recipe progress for ingredientsList[0] and [1]. They are set by the doneFunc passed
        /// to PrepareIngredient and both cleared when a recipe finishes or is skipped.
        /// </summary>
        private bool _readyI1 = false, _readyI2 = false;
        private FoodRecipe _currentRecipe;
        /// <summary>
        /// What is believed to sit on the storage surface at position 1, read when a recipe ends.
        /// PrepareIngredient treats an ingredient equal to it, or equal to the current result, as
        /// already done.
        /// </summary>
        private FoodProperties _foodInStorage = null;
        private float _useSurfaceCoolDownTimer;

        [Header("AI Base properties")]
        [SerializeField] private List<FoodProperties> baseIngredientList;
        [SerializeField] private FoodProperties[] propertiesToTransform;

        /// <summary>
        /// Position 0 is where tools are spawned and used, and position 1 holds the storage and
        /// serving surface. Each position is expected to have one child, the current surface, which
        /// is what GetChild(0) reads throughout.
        /// </summary>
        [SerializeField] private Transform[] workSurfaceTransform;

        /// <summary>
        /// Prefabs chosen by id in SpawnSurface. Start puts id 0 at both positions, and the steps
        /// below spawn ids 1 to 5 at position 0, plus id 4 at position 1.
        /// </summary>
        [SerializeField] private GameObject[] surfaces;

        /// <summary>
        /// PlateAndServe only plates when the current result equals one of the first six entries.
        /// </summary>
        [SerializeField] private FoodProperties[] final;

        [SerializeField] public FoodProperties order;
        /// <summary>
        /// Recipes still to make, filled by FindRecipes so that sub-recipes come before the recipes
        /// using them. StartOrder takes from the front.
        /// </summary>
        public List<FoodRecipe> toDoList = new List<FoodRecipe>();

        [Header("AI TESTS")] [SerializeField] private bool stop1 = true;


        private void Start()
        {
            _orderManager = OrderManager.Instance;
            _agent = GetComponent<NavMeshAgent>();
            _isInServer = TryGetComponent(out PhotonView _);
            // Gives both positions a child before any step reads GetChild(0) on them.
            SpawnSurface(0, 0);
            SpawnSurface(1, 0);
            _useSurfaceCoolDownTimer = _useSurfaceCoolDown;
        }

        public void Begin()
        {
            toDoList = new List<FoodRecipe>();
            FindRecipes(order, GameManager.Instance.inGameFoodRecipes, toDoList);
            StartOrder();
        }

        /// <summary>
        /// Replaces the surface at a work position. It destroys the position's first child if there
        /// is one, then instantiates surfaces[surfaceId] under that position and returns the new
        /// object. For example, SpawnSurface(0, 4) swaps whatever tool sits at position 0 for
        /// prefab 4.
        /// </summary>
        private GameObject SpawnSurface(int positionIndex, int surfaceId)
        {
            if (workSurfaceTransform[positionIndex].childCount > 0)
                Destroy(workSurfaceTransform[positionIndex].GetChild(0).gameObject);
            return Instantiate(surfaces[surfaceId], workSurfaceTransform[positionIndex]);
        }

        /// <summary>
        /// Walks to surface and takes what it holds. With empty hands the item is parented to
        /// objectPlaceholder; otherwise it goes into a held container. StartCoroutine runs this up
        /// to its first yield at once, so _inAction is already true when the calling step returns.
        /// That is what makes Sequence wait for the walk.
        /// </summary>
        private IEnumerator<WaitUntil> Pick(Component surface)
        {
            // Unity null check: a missing or destroyed surface ends the coroutine at once with
            // _inAction untouched, so Sequence moves on after a frame.
            if (!surface)
                yield break;
            //go pick up stuff here
            _agent.SetDestination(surface.transform.position);
            _inAction = true;
            // Arrival is any distance of 2 units or less, measured against the surface's current
            // position each frame.
            yield return new WaitUntil(() => Vector3.Distance(transform.position, surface.transform.position) <= 2);
            _agent.ResetPath();
            _inAction = false;
            
            //pick up from surface
            GameObject picked = surface.GetComponent<SnapToSurface>().PickFromSurface();
            // Nothing to take ends the coroutine here, with hands unchanged.
            if (!picked)
                yield break;
            // With full hands, the picked object can only go into the held item's own surface,
            // found through a first child named MoveablePlaceHolder and only if CanDropOnSurface
            // accepts it. Otherwise the coroutine ends.
            if (objectHeld)
            {
                if (objectHeld.transform.childCount <= 0 || objectHeld.transform.GetChild(0).name != "MoveablePlaceHolder")
                    yield break;
                SnapToSurface snapToSurface = objectHeld.GetComponentInChildren<SnapToSurface>();
                if (!snapToSurface.CanDropOnSurface(picked))
                    yield break;
                snapToSurface.DropOnSurface(picked);
                yield break;
                
            }
            // Adds AiTag only once, so repeated picks of the same object do not stack components.
            if (!picked.TryGetComponent(out AiTag _))
                picked.AddComponent<AiTag>();
            // In a networked session the reparent is an RPC sent via the server to all clients,
            // carrying the placeholder's PhotonView ID. Offline, the ObjectHandler method is
            // called directly.
            if (_isInServer)
                picked.GetComponent<PhotonView>().RPC(nameof(ObjectHandler.RPC_ChangeParentOverNetwork), RpcTarget.AllViaServer,
                    objectPlaceholder.GetComponent<PhotonView>().ViewID, false);
            else
                picked.GetComponent<ObjectHandler>().ChangeParentOverNetwork(objectPlaceholder.gameObject, false);
        }

        /// <summary>
        /// Walks to surface and sets down what is held in up to three stages. First, a held
        /// container's contents go into a container standing on the target, or else onto the target
        /// itself. Last, the held object goes onto the target. Any CanDropOnSurface refusal ends
        /// the coroutine and leaves the rest in hand.
        /// </summary>
        private IEnumerator<WaitUntil> Drop(Component surface)
        {
            if (!surface)
                yield break;
            SnapToSurface s = surface.GetComponent<SnapToSurface>();
            //go drop here
            _agent.SetDestination(surface.transform.position);
            _inAction = true;
            yield return new WaitUntil(() => Vector3.Distance(transform.position, surface.transform.position) <= 2);
            _agent.ResetPath();
            _inAction = false;

            // Arriving empty-handed ends the coroutine after the walk.
            if (!objectHeld)
                yield break;
            // Container onto container: when both the target's object and the held object carry a
            // MoveablePlaceHolder child, the held contents move into the target container's
            // surface. This leaves the held container empty, and yield return null waits one frame
            // before the next stage.
            if (s.objHeld && s.objHeld.transform.childCount > 0 && s.objHeld.transform.GetChild(0).name == "MoveablePlaceHolder" &&
                objectHeld.transform.childCount > 0 && objectHeld.transform.GetChild(0).name == "MoveablePlaceHolder")
            {
                SnapToSurface objectHeldSurface = objectHeld.GetComponentInChildren<SnapToSurface>();
                if (objectHeldSurface.objHeld)
                {
                    SnapToSurface subSurface = s.objHeld.GetComponentInChildren<SnapToSurface>();
                    if (!subSurface.CanDropOnSurface(objectHeldSurface.objHeld))
                        yield break;
                    subSurface.DropOnSurface(objectHeldSurface.objHeld);
                    objectHeldSurface.objHeld = null;
                    yield return null;
                }
            }
            // Second stage, only for a held container on layer 8. Its contents go into a container
            // on the target if there is one, else onto the target. If the first stage already
            // emptied the same container, surfaceHeld.objHeld is null and this stage does nothing.
            if (objectHeld.layer == 8 && objectHeld.transform.childCount > 0 && objectHeld.transform.GetChild(0).name == "MoveablePlaceHolder")
            {
                SnapToSurface surfaceHeld = objectHeld.GetComponentInChildren<SnapToSurface>();
                Debug.Log(surfaceHeld);
                if (surfaceHeld.objHeld)
                {
                    if (s.objHeld && s.objHeld.transform.childCount > 0 && s.objHeld.transform.GetChild(0).name == "MoveablePlaceHolder")
                    {
                        SnapToSurface subSurface = s.objHeld.GetComponentInChildren<SnapToSurface>();
                        if (!subSurface.CanDropOnSurface(surfaceHeld.objHeld))
                            yield break;
                        subSurface.DropOnSurface(surfaceHeld.objHeld);
                        surfaceHeld.objHeld = null;
                        yield return null;
                    }
                    Debug.Log(surfaceHeld.objHeld);
                    Debug.Log(s.CanDropOnSurface(surfaceHeld.objHeld));
                    // Contents the target refuses end the drop with the container still held and
                    // still filled.
                    if (!s.CanDropOnSurface(surfaceHeld.objHeld))
                        yield break;
                    s.DropOnSurface(surfaceHeld.objHeld);
                    surfaceHeld.objHeld = null;
                    yield return null;
                }
            }
            // Last stage, for the held object itself. objectHeld is cleared only after a
            // successful drop.
            if (!s.CanDropOnSurface(objectHeld))
                yield break;
            s.DropOnSurface(objectHeld);
            objectHeld = null;
        }

        /// <summary>
        /// Works the surface at position 0 without walking. It calls UseObject.Use, waits out the
        /// cooldown, and repeats while the same object stays on the surface. The first use is
        /// immediate. With 10 units draining at deltaTime * 0.5, each later use comes about 20
        /// seconds after the one before.
        /// </summary>
        private IEnumerator<WaitUntil> Use()
        {
            SnapToSurface s = workSurfaceTransform[0].GetChild(0).GetComponentInChildren<SnapToSurface>();
            _useSurfaceCoolDownTimer = _useSurfaceCoolDown;
            GameObject currentObject = s.objHeld;
            // An empty surface ends the coroutine at once, with _inAction left false.
            if (!currentObject)
                yield break;
            //go use here
            _inAction = true;

            // Reference comparison: the loop stops when the surface holds a different instance or
            // nothing.
            while (currentObject == s.objHeld)
            {
                s.GetComponent<UseObject>().Use(null);
                yield return new WaitUntil(() =>
                {
                    // The timer is drained inside the predicate, which Unity evaluates once per
                    // frame, and is refilled on reaching zero so the next wait starts full.
                    if (_useSurfaceCoolDownTimer > 0)
                    {
                        _useSurfaceCoolDownTimer -= Time.deltaTime * 0.5f;
                        return false;
                    }
                    _useSurfaceCoolDownTimer = _useSurfaceCoolDown;
                    return true;
                });

            }
            _inAction = false;
            yield return null;
        }

        /// <summary>
        /// Holds _inAction true until the pan's object changes, then starts Pick on the transform
        /// two levels above the pan. Cook never clears _inAction itself. The Pick sets it again and
        /// clears it after its walk, so the enclosing Sequence waits for that walk too.
        /// </summary>
        private IEnumerator<WaitUntil> Cook(Component pan)
        {
            SnapToSurface p = pan.GetComponent<SnapToSurface>();
            //cook the pan
            _inAction = true;
            GameObject currentObject = p.objHeld;
            // Any change of the held instance counts, including the pan becoming empty.
            yield return new WaitUntil(() => currentObject != p.objHeld);
            //pick up the pan
            StartCoroutine(Pick(pan.transform.parent.parent));
        }

        private void PlateAndServe()
        {
            List<Func<Component, WaitUntil>> endCommand = new List<Func<Component, WaitUntil>>();
            if (_currentRecipe.result == final[0] || _currentRecipe.result == final[1] || _currentRecipe.result == final[2] || _currentRecipe.result == final[3]||
                _currentRecipe.result == final[4] || _currentRecipe.result == final[5])
                endCommand.Add(_ =>
                {
                    List<Func<Component, WaitUntil>> serveSteps = new List<Func<Component, WaitUntil>>();
                    serveSteps.Add(_ =>
                    {
                        StartCoroutine(Pick(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>())); //go pick up food
                        return null;
                    });
                    // Spawned when the outer step runs, not when PlateAndServe is called, and
                    // captured by the later steps.
                    SnapToSurface plate = SpawnSurface(0, 3).GetComponentInChildren<SnapToSurface>(); //get the plate
                    serveSteps.Add(_ =>
                    {
                        StartCoroutine(Drop(plate.transform.GetChild(0).GetComponentInChildren<SnapToSurface>())); //go drop food on plate
                        return null;
                    });
                    serveSteps.Add(_ =>
                    {
                        StartCoroutine(Pick(plate)); //pick up plate
                        return null;
                    });
                    serveSteps.Add(_ =>
                    {
                        StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>())); //drop on serve table
                        return null;
                    });
                    StartCoroutine(Sequence(serveSteps));
                    return null;
                });
            StartCoroutine(Sequence(endCommand)); //do the end
        }


        /// <summary>
        /// Last step of each ingredient list. It marks the ingredient ready through doneFunc,
        /// ignoring its bool, and re-enters PrepareRecipe, which starts the next ingredient or
        /// recipe from inside this step. That new sequence raises _sequenceDepth, so the sequence
        /// that ran End waits for it, and each later sequence runs one level deeper.
        /// </summary>
        private IEnumerator<WaitUntil> End(Func<bool> doneFunc)
        {
            doneFunc();
            PrepareRecipe();
            yield return null;
        }

        /// <summary>
        /// This runs the steps one after another. Each step is started only when no action is
        /// running, and the next one only once the sequences it started have ended too. A step
        /// that set no action is followed by the next one after one frame.
        /// </summary>
        private IEnumerator<WaitUntil> Sequence(List<Func<Component, WaitUntil>> functions)
        {
            // Each sequence records its own level, and steps that start nested sequences raise the
            // counter. Example: a list at level 1 starts one at level 2, then resumes only after
            // the inner list has decremented the counter back to 1.
            int depth = ++_sequenceDepth;
            while (functions.Count > 0)
            {
                // On the first pass an action from the caller may still be running; the step is
                // then held until the wait below clears.
                if (!_inAction)
                {
                    // Steps are called with null and their return is ignored; they act only by
                    // starting coroutines.
                    functions[0](null);
                    // Removing entries consumes the caller's list, so the same list cannot be run
                    // twice.
                    functions.RemoveAt(0);
                }

                yield return new WaitUntil(() => !_inAction && _sequenceDepth == depth);
            }
            _sequenceDepth--;
        }

        /// <summary>
        /// Depth-first expansion using only the first recipe whose result is targetProperty. Each
        /// ingredient is expanded first and the recipe appended after, so the list comes out in
        /// making order. Example: X made from A and B, with A made from C and D and no recipes for
        /// B, C or D, gives [A's recipe, X's recipe]. A property without a recipe adds nothing, and
        /// an ingredient used twice adds its recipe twice.
        /// </summary>
        private void FindRecipes(FoodProperties targetProperty, List<FoodRecipe> listFromMaster, List<FoodRecipe> listToFill)
        {
            foreach (FoodRecipe recipe in listFromMaster.Where(recipe => recipe.result == targetProperty))
            {
                foreach (FoodProperties propertyIngredient in recipe.ingredientsList)
                {
                    FindRecipes(propertyIngredient, listFromMaster, listToFill);
                }
                listToFill.Add(recipe);
                // Returns after the first match, so other recipes for the same result are ignored
                // here.
                return;
            }
        }
        
        private void StartOrder()
        {
            _currentRecipe = toDoList[0];
            toDoList.RemoveAt(0);
            PrepareRecipe();
        }

        /// <summary>
        /// Re-entrant driver, called when a recipe starts and after each ingredient. It starts the
        /// first ingredient not yet ready and returns; only when both flags are set does it clear
        /// them and move on. Only ingredientsList[0] and [1] are read, so a recipe needs at least
        /// two entries, and any further ones are not prepared.
        /// </summary>
        private void PrepareRecipe()
        {
            FoodProperties ingredient1 = _currentRecipe.ingredientsList[0];
            FoodProperties ingredient2 = _currentRecipe.ingredientsList[1];
            if (!_readyI1)
            {
                StartCoroutine(PrepareIngredient(ingredient1, () => _readyI1 = true));
                return;
            }

            if (!_readyI2)
            {
                StartCoroutine(PrepareIngredient(ingredient2, () => _readyI2 = true));
                return;
            }
            // Cleared before moving on, so the next recipe starts from its first ingredient.
            _readyI1 = false;
            _readyI2 = false;
            if (toDoList.Count > 0)
            {
                // Before the next recipe, records what sits in storage: food directly under the
                // stored object, or else food inside that object's own surface. If storage is
                // empty, the previous _foodInStorage value stays.
                GameObject surfaceHeld = workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>().objHeld;
                if (surfaceHeld && surfaceHeld.transform.childCount > 0)
                {
                    if (surfaceHeld.transform.GetChild(0).TryGetComponent(out FoodObject fo))
                        _foodInStorage = fo.foodProperties;
                    else
                    {
                        SnapToSurface ss = surfaceHeld.GetComponentInChildren<SnapToSurface>();
                        if (ss.objHeld)
                            _foodInStorage = ss.objHeld.GetComponentInChildren<FoodObject>().foodProperties;
                    }
                }
                StartOrder();
            }
            else
            {
                // No recipes left, so plating starts.
                PlateAndServe();
            }
        }

        /// <summary>
        /// Builds and runs the step list that brings one ingredient to storage, ending with
        /// End(doneFunc). It has no yield return, so StartCoroutine runs it to completion at once,
        /// and its Sequence starts the first step within the same call.
        /// </summary>
        private IEnumerator<WaitUntil> PrepareIngredient(FoodProperties food, Func<bool> doneFunc)
        {
            // Already in storage, as the ingredient itself or as the recipe's result. It is marked
            // ready with no action, and PrepareRecipe continues in the same frame.
            if (_foodInStorage == food || _foodInStorage == _currentRecipe.result)
            {
                doneFunc();
                PrepareRecipe();
                yield break;
            }
            List<Func<Component, WaitUntil>> todo = new List<Func<Component, WaitUntil>>();
            if (!baseIngredientList.Contains(food))
            {
                GameObject stored = workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>().objHeld;
                _foodInStorage = stored ? stored.GetComponentInChildren<FoodObject>().foodProperties : null;
                _readyI1 = false;
                _readyI2 = false;
                StartOrder();
                yield break;
            }

            FoodDispenser[] dispensers = FindObjectsOfType<FoodDispenser>();
            FoodProperties transformResult = propertiesToTransform[baseIngredientList.IndexOf(food)];

            
            foreach (FoodDispenser dispenser in dispensers)
            {
                if (dispenser.foodToDispense != transformResult)
                    continue;
                // Indices 4 and 5: prefab 4 is spawned at position 0 and picked from. Then the
                // dispenser is picked from, which with full hands only fills a held container.
                // Last come a drop at position 1 and one at position 0. The final drop acts only
                // if the one before left something in hand, since Drop ends after walking when
                // nothing is held.
                if (food == baseIngredientList[4] || food == baseIngredientList[5])
                {
                    todo.Add(_ =>
                    {
                        List<Func<Component, WaitUntil>> pourSteps = new List<Func<Component, WaitUntil>>();
                        // Spawned when this step runs, so it replaces whatever sits at position 0
                        // at that moment.
                        Objects.SnapToSurface glass = SpawnSurface(0, 4).GetComponentInChildren<Objects.SnapToSurface>(); //get the glass
                        pourSteps.Add(_ =>
                        {
                            StartCoroutine(Pick(glass)); //go pick the glass
                            return null;
                        });
                        pourSteps.Add(_ =>
                        {
                            StartCoroutine(Pick(dispenser.GetComponent<Objects.SnapToSurface>())); //Fill the glass
                            return null;
                        });
                        pourSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                            return null;
                        });
                        pourSteps.Add(_ =>  
                        {
                            StartCoroutine(Drop(workSurfaceTransform[0].GetChild(0).GetComponentInChildren<SnapToSurface>())); //place the glass
                            return null;
                        });
                        StartCoroutine(Sequence(pourSteps));
                        return null;
                    });
                    todo.Add(_ =>
                    {
                        StartCoroutine(End(doneFunc));
                        return null;
                    });
                    break;
                }
                // Index 6: one outer sequence runs two nested lists. The first drops the dispenser
                // item on prefab 1, uses it, and takes the result off it, since Pick(board) takes
                // what the board holds. It then drops that at storage and picks it back. The
                // second spawns prefab 5 in the board's place, drops the held item on it and uses
                // it.
                if (food == baseIngredientList[6])
                {
                    todo.Add(_ =>
                    {
                        StartCoroutine(Sequence(new List<Func<Component, WaitUntil>>(){
                            _ =>
                            {
                                List<Func<Component, WaitUntil>> chopSteps = new List<Func<Component, WaitUntil>>();
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Pick(dispenser.GetComponent<Objects.SnapToSurface>()));
                                    return null;
                                });
                                Objects.SnapToSurface board = SpawnSurface(0, 1).GetComponentInChildren<Objects.SnapToSurface>(); //get the plank
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Drop(board));
                                    return null;
                                });
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Use());
                                    return null;
                                });
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Pick(board));
                                    return null;
                                });
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                    return null;
                                });
                                chopSteps.Add(_ =>
                                {
                                    StartCoroutine(Pick(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                    return null;
                                });
                                StartCoroutine(Sequence(chopSteps));
                                return null;
                            },
                            _ =>
                            {
                                List<Func<Component, WaitUntil>> grindSteps = new List<Func<Component, WaitUntil>>();
                                Objects.SnapToSurface pilon = SpawnSurface(0, 5).GetComponentInChildren<Objects.SnapToSurface>(); //Drop pilon
                                grindSteps.Add(_ =>
                                {
                                    StartCoroutine(Drop(pilon));
                                    return null;
                                });
                                grindSteps.Add(_ =>
                                {
                                    StartCoroutine(Use());
                                    return null;
                                });
                                StartCoroutine(Sequence(grindSteps));
                                return null;
                            }
                        }));
                        return null;
                    });
                    todo.Add(_ =>
                    {
                        StartCoroutine(End(doneFunc));
                        return null;
                    });
                    break;
                }
                // Indices 7 and 8: the dispenser item is dropped on a new prefab 5 at position 0
                // and used, then the result is collected into a container.
                if (food == baseIngredientList[7] || food == baseIngredientList[8])
                {
                    todo.Add(_ =>
                    {
                        List<Func<Component, WaitUntil>> grindSteps = new List<Func<Component, WaitUntil>>();
                        grindSteps.Add(_ =>
                        {
                            StartCoroutine(Pick(dispenser.GetComponent<Objects.SnapToSurface>()));
                            return null;
                        });
                        Objects.SnapToSurface pilon = SpawnSurface(0, 5).GetComponentInChildren<Objects.SnapToSurface>(); //Drop pilon
                        grindSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(pilon));
                            return null;
                        });
                        grindSteps.Add(_ =>
                        {
                            StartCoroutine(Use());
                            return null;
                        });
                        // Evaluated when this outer step runs, before any grind step has acted.
                        if (!workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>().objHeld)
                        {
                            // Replaces the storage surface at position 1 itself. The agent picks
                            // from the new surface, then fills the held item from position 0 and
                            // drops it back.
                            Objects.SnapToSurface glass = SpawnSurface(1, 4).GetComponentInChildren<Objects.SnapToSurface>(); //get the glass
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Pick(glass));
                                return null;
                            });
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Pick(workSurfaceTransform[0].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                return null;
                            });
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Drop(glass));
                                return null;
                            });
                        }
                        else
                        {
                            // Storage is occupied: the agent picks from storage, fills the held
                            // item from position 0, and returns it to storage.
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Pick(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                return null;
                            });
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Pick(workSurfaceTransform[0].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                return null;
                            });
                            grindSteps.Add(_ =>
                            {
                                StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                                return null;
                            });
                        }
                        StartCoroutine(Sequence(grindSteps));
                        return null;
                    });
                    todo.Add(_ =>
                    {
                        StartCoroutine(End(doneFunc));
                        return null;
                    });
                    break;
                }

                // Default path: take from the dispenser first; what follows depends on the
                // dispensed property.
                todo.Add(_ =>
                {
                    StartCoroutine(Pick(dispenser.GetComponent<Objects.SnapToSurface>()));
                    return null;
                });
                // A dispensed property without transformedObject needs no work and goes straight
                // to storage.
                if (!transformResult.transformedObject)
                {
                    todo.Add(_ =>
                    {
                        StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                        return null;
                    });
                    todo.Add(_ =>
                    {
                        StartCoroutine(End(doneFunc));
                        return null;
                    });
                    break;
                }

                // Indices 0 and 1: prefab 1 is spawned at position 0. The item is dropped on it
                // and used, and the result is taken off it and dropped at storage.
                if (food == baseIngredientList[0] || food == baseIngredientList[1])
                {
                    todo.Add(_ =>
                    {
                        List<Func<Component, WaitUntil>> chopSteps = new List<Func<Component, WaitUntil>>();
                        Objects.SnapToSurface board = SpawnSurface(0, 1).GetComponentInChildren<Objects.SnapToSurface>(); //get the plank and place it
                        chopSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(board));
                            return null;
                        });
                        chopSteps.Add(_ =>
                        {
                            StartCoroutine(Use());    
                            return null;
                        });
                        chopSteps.Add(_ =>
                        {
                            StartCoroutine(Pick(board));
                            return null;
                        });
                        chopSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                            return null;
                        });
                        StartCoroutine(Sequence(chopSteps));
                        return null;
                    });
                }

                // Index 3: the surface nested under the first child of prefab 2 serves as the pan.
                // The item is dropped there, and Cook waits for it to change and then picks from
                // two levels above the pan. A drop at storage follows; the drop at position 0 acts
                // only if something is still held.
                if (food == baseIngredientList[3])
                {
                    todo.Add(_ =>
                    {
                        List<Func<Component, WaitUntil>> cookSteps = new List<Func<Component, WaitUntil>>();
                        Objects.SnapToSurface pan = SpawnSurface(0, 2).GetComponentInChildren<Objects.SnapToSurface>().transform.GetChild(0).GetComponentInChildren<Objects.SnapToSurface>(); //get the pan and place it
                        cookSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(pan));
                            return null;
                        });
                        cookSteps.Add(_ =>
                        {
                            StartCoroutine(Cook(pan));
                            return null;
                        });
                        cookSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(workSurfaceTransform[1].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                            return null;
                        });
                        cookSteps.Add(_ =>
                        {
                            StartCoroutine(Drop(workSurfaceTransform[0].GetChild(0).GetComponentInChildren<SnapToSurface>()));
                            return null;
                        });
                        StartCoroutine(Sequence(cookSteps));
                        return null;
                    });
                }
                // Shared ending for indices 0, 1 and 3, and for any other index with a
                // transformedObject. For those other indices, the item is only picked from the
                // dispenser.
                todo.Add(_ =>
                {
                    StartCoroutine(End(doneFunc));
                    return null;
                });
                break;
            }
            StartCoroutine(Sequence(todo));
        }
    }
}
