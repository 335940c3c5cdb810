/*
 * Drives one player character: it reads the keyboard to walk, boost, pick up, put down and throw
 * items, work at surfaces and spray fires, and it tracks the carried item in objHeld. Start looks
 * for a PhotonView to choose between a local game and a Photon game. From then on each action has
 * a local branch that calls the item's own methods and an RPC branch that sends the matching call
 * to all clients. Update and FixedUpdate do nothing until SetAnimator has supplied an animator.
 * Trigger callbacks keep the nearby fire and surface lists, and CalculClosestObjectAndSurface
 * combines those with an overlap box to pick the single object and surface that PickOrDrop and
 * UseSurface act on.
 */
using System;
using System.Collections.Generic;
using GameManagement;
using Objects;
using Photon.Pun;
using Photon.Realtime;
using Server;
using TMPro;
using UnityEngine;

namespace PlayerManagement
{
    // ReSharper disable once CheckNamespace
    public class PlayerController : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Set in Start when a PhotonView is found; in every action below it selects between
        /// sending RPCs to all clients and changing objects locally.
        /// </summary>
        [Header("PlayerController Attributes")]
        private bool _isInServer;
        /// <summary>
        /// The player's own view; its ViewID travels in the RPCs so the receiving side can find
        /// this player again with PhotonView.Find.
        /// </summary>
        private PhotonView _photonView;
        /// <summary>
        /// Fetched in Start before the ownership check, so copies owned by other clients also have
        /// it; RPC_SpawnBoost parents the particles to its transform on every client.
        /// </summary>
        private Rigidbody _rigidbody;
        /// <summary>
        /// Replaced by a new list on each CalculClosestObjectAndSurface call, so it only reflects
        /// the last overlap-box scan.
        /// </summary>
        private List<GameObject> possibleInteractionObjects = new List<GameObject>();
        /// <summary>
        /// Filled and emptied by InteractionCubeEnter and InteractionCubeExit rather than rebuilt;
        /// the nearest entry within range becomes _closestSurface.
        /// </summary>
        private List<GameObject> possibleInteractionSurfaces = new List<GameObject>();

        /// <summary>
        /// Prefab instantiated once in Start, only for the locally controlled player; the instance
        /// is kept in cam.
        /// </summary>
        [SerializeField] private GameObject cameraToSpawn;

        public GameObject cam;
        /// <summary>
        /// Multiplied by 100 and by the fixed time step in FixedUpdate to give the velocity set on
        /// each physics step.
        /// </summary>
        [SerializeField] private float movementSpeed;
        [SerializeField] private float boostForce;
        /// <summary>
        /// Boost fuel: each boosted physics step takes 0.1 away, and while not boosting it refills
        /// at 1.3 per second until it reaches at least 1.
        /// </summary>
        [SerializeField] private float boostTank;
        /// <summary>
        /// Becomes true only once the tank is at 1 or more on a step without boosting, and false as
        /// soon as a boost empties the tank, so an emptied tank must fully refill before the next
        /// boost.
        /// </summary>
        private bool _canBoost;
        /// <summary>
        /// Parent transform that picked items are attached to; in the networked game its ViewID is
        /// what RPC_ChangeParentOverNetwork receives.
        /// </summary>
        [SerializeField] private Transform objectPlaceholder;
        /// <summary>
        /// Centre of the overlap box that CalculClosestObjectAndSurface uses to collect pickable
        /// objects and clients.
        /// </summary>
        [SerializeField] private Transform boxCollider;
        /// <summary>
        /// Fires currently in reach, kept by the trigger callbacks; entries that throw when
        /// accessed are dropped in Update.
        /// </summary>
        private readonly List<GameObject> _fireObjects = new List<GameObject>();
        private GameObject _closestObj;
        /// <summary>
        /// The carried item, or null with empty hands; PickObject does not assign it, and
        /// RemoveLinks clears it directly only in the local game.
        /// </summary>
        public GameObject objHeld;
        private GameObject _closestSurface;

        /// <summary>
        /// Seconds of holding E between two surface uses; the timer below is reloaded to this after
        /// each use and on each release of E.
        /// </summary>
        [SerializeField] private float useSurfaceCoolDown;
        [SerializeField] private float useSurfaceCoolDownTimer;

        /// <summary>
        /// Empty-glass prefabs; in RPC_TrashGlass index 0 stands for moji, 1 for cosmo and 2 for
        /// coca, and the glass-name checks in PickOrDrop map the same way.
        /// </summary>
        [SerializeField] private GameObject cosmo;
        [SerializeField] private GameObject moji;
        [SerializeField] public GameObject coca;
        /// <summary>
        /// Particle prefab parented to the player while boosting; DeactivateBoost removes it by
        /// child index.
        /// </summary>
        [SerializeField] private GameObject boostParticules;
        /// <summary>
        /// onBoost is set by ActivateBoost and DeactivateBoost; makeBoost is only reset in Start
        /// here.
        /// </summary>
        [SerializeField] public bool onBoost;
        [SerializeField] public bool makeBoost;


        /// <summary>
        /// Null until SetAnimator is called; Update, FixedUpdate and the hold animation in
        /// PickObject and RemoveLinks all depend on it.
        /// </summary>
        private Animator anim;

        #region Customization Variables

        [Header("Customization Variables")]
        public TextMeshProUGUI Name ;
        /// <summary>
        /// Prefab spawned through MasterManager just below the player in Start, and again by the
        /// master client on frames where the animator is still missing.
        /// </summary>
        public GameObject skin;


        #endregion
        /// <summary>
        /// Sets up one copy of the player: it detects the networked mode, lets copies owned by
        /// other clients switch themselves off, and gives the local player its camera.
        /// </summary>
        private void Start()
        {
            _rigidbody = GetComponent<Rigidbody>();

            if (TryGetComponent(out PhotonView pw))//si on est multi
            {
               
                _isInServer = true;
                _photonView = pw;

                // Runs on every copy, owned or not, because it comes before the ownership check.
                FindObjectOfType<NameSetter>().GetProperties(_photonView); //on recupere ses propiete custom

                if (skin)
                {
                    // Spawned one unit below the player's position, and only when a skin prefab is
                    // assigned.
                    MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, skin,transform.position-new Vector3(0,1,0),Quaternion.identity);
                }
            }

            if (_isInServer)
            {
                // A copy owned by another client disables this component, so its Update and
                // FixedUpdate stop and it spawns no camera of its own.
                if (!_photonView.IsMine)
                {
                    enabled = false;
                    return;
                }
            }
            else {
                // Only the local game finds the animator here; in the networked game anim stays
                // null, and input stays off, until SetAnimator is called.
                SetAnimator(GetComponentInChildren<Animator>());
            }
  
            // Camera placed one unit above the player.
            cam = Instantiate(cameraToSpawn, transform.position + new Vector3(0,1,0), Quaternion.identity);
            onBoost = false;
            makeBoost = false;
        }

        /// <summary>
        /// Stores the animator and resets every parameter this class drives; condMovement is 0 when
        /// idle, 1 when walking and 2 when boosting, as set in FixedUpdate.
        /// </summary>
        public void SetAnimator(Animator animator)
        { 
            anim = animator;

            anim.SetInteger("condMovement", 0);
            anim.SetBool("condCut", false);
            anim.SetBool("condWash", false);
            anim.SetBool("condHold", false);
            anim.SetBool("condShake", false);
        }

        /// <summary>
        /// Handles key input once per frame, checking A, R and E in that order; in the local game a
        /// drop on A can null objHeld, so a throw on R in the same frame is then skipped.
        /// </summary>
        private void Update()
        {
            // Until an animator is assigned through SetAnimator, no input is handled. In a
            // networked game only the master, the one client that can spawn the skin, requests the
            // custom properties and spawns it again on such a frame; the others wait for its skin.
            if (!anim)
            {
                if (_isInServer && PhotonNetwork.IsMasterClient)
                {
                    FindObjectOfType<NameSetter>().GetProperties(_photonView); //on recupere ses propiete custom

                    if (skin)
                    {
                        MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, skin, transform.position - new Vector3(0, 1, 0), Quaternion.identity);
                    }
                }
                return;
            }

            if (Input.GetKeyDown(KeyCode.A))//pick
                PickOrDrop();
            if (Input.GetKeyDown(KeyCode.R) && objHeld)//throw
                Throw();
            // GetKey is true on every frame E is held, so the extinguisher branch and UseSurface
            // repeat each frame rather than once per press.
            if (Input.GetKey(KeyCode.E))//use
            {
                if (objHeld && objHeld.TryGetComponent(out Extinguisher ext))//si on tient l'extincteur
                {
                    if (_isInServer)
                    {
                        // The particles are started on all clients through an RPC online, and
                        // directly offline.
                        ext.GetComponent<PhotonView>().RPC("RPC_SpawnParticles", RpcTarget.All);
                    }
                    else
                    {
                        ext.Activate();
                    }


                    // On each frame with E held and the extinguisher in hand, every fire in reach
                    // loses health once.
                    for (int i = 0; i < _fireObjects.Count; i++)
                    {
                        try
                        {
                            if (_isInServer)
                            {
                                _fireObjects[i].GetComponent<PhotonView>().RPC("RPC_ReduceHealth", RpcTarget.All);
                            }
                            else
                            {
                                _fireObjects[i].GetComponent<FireScript>().ReduceHealth();
                            }
                        }
                        catch (Exception)
                        {
                            // An entry whose access throws, such as a fire destroyed while still
                            // listed, is removed and i is stepped back so the element that shifts
                            // into slot i is not skipped. Example: with fires f0, f1, f2 and f1
                            // gone, i=1 throws, f1 is removed, i goes to 0 and then back to 1,
                            // which now holds f2.
                            _fireObjects.Remove(_fireObjects[i]);
                            i--;
                        }
                    }
                    // While the extinguisher is held, E never works a surface.
                    return;
                }
                else
                    UseSurface();

            }

            if (Input.GetKeyUp(KeyCode.E))
            {
                anim.SetBool("condWash", false);
                anim.SetBool("condCut", false);
                anim.SetBool("condShake", false);

                if (objHeld && objHeld.TryGetComponent(out Extinguisher ext))//si on tient l'extincteur
                {
                    if (_isInServer)
                    {
                        ext.GetComponent<PhotonView>().RPC("RPC_DespawnParticles", RpcTarget.All);
                    }
                    else
                    {
                        ext.Deactivate();
                    }
                }

                // UseSurface only counts the timer down while E is held, so reloading it here
                // makes every new press wait the full cooldown before its first use.
                useSurfaceCoolDownTimer = useSurfaceCoolDown;//on relance le timer quand on a fini d'utiliser
            }
        }

        /// <summary>
        /// - Lorsqu'on appuie sur A = saisie ou dépose d'objet
        /// </summary>
        private void PickOrDrop()
        {
            // Both targets are recomputed first, since _closestObj and _closestSurface are only
            // refreshed by this call and by UseSurface.
            CalculClosestObjectAndSurface();

            // With empty hands, take from the nearest surface if it holds something, otherwise
            // take or serve the nearest object.
            if (!objHeld)//si on a les mains vides
            {
                //On a une surface (potentiellement occupé par qqch)
                if (_closestSurface)
                {
                    SnapToSurface surface = _closestSurface.GetComponent<SnapToSurface>();

                    // A burning surface or the sink gives nothing back.
                    if (surface.onFire || surface.sink) return;//Si l'objet sur lequel on tente une intéraction est bloqué

                    if (surface.objHeld)//si la surface contient qqch
                    {
                        // An object on layer 13 stays where it is and cannot be taken by hand.
                        if (surface.objHeld.layer == 13)//si l'objet posé sur la surface est un shaker
                        {
                            return;
                        }
                        // PickFromSurface can return nothing; the method still returns, so an
                        // occupied surface always wins over a loose object nearby. An empty
                        // surface falls through to the object search.
                        GameObject objOnSurface = surface.PickFromSurface();
                        if (objOnSurface)
                        {
                            PickObject(objOnSurface);
                        }
                        return;
                    }
                }

                //d'ici on a pas de surface
                if (!_closestObj) return;


                // Objects tagged Client are never picked up; their state changes instead, with
                // this player's ViewID and -1 online, and with this GameObject and null offline.
                if (_closestObj.CompareTag("Client"))
                {
                    if (_isInServer)
                    {
                        _closestObj.GetComponent<PhotonView>().RPC("RPC_ChangeState", RpcTarget.All, _photonView.ViewID, -1);
                    }
                    else
                    {
                        _closestObj.GetComponent<RoomManagement.ClientScript>().ChangeState(gameObject, null);
                    }
                    return;
                }
                PickObject(_closestObj);
                return;
            }
            else
            {
                /*
                 * Je tiens un placeholder
                 */
                if (objHeld.transform.childCount > 0 && objHeld.transform.GetChild(0).name == "MoveablePlaceHolder")
                {
                    // The held item is a carrier whose first child is a slot. objHeldAsSnap is
                    // that slot, and the branches below move single items between it and what is
                    // nearby before the whole carrier is dropped.
                    SnapToSurface objHeldAsSnap = objHeld.GetComponentInChildren<SnapToSurface>();

                    #region Je prends l'object sur le placeholder pour l'anvcer

                    if (_closestSurface)//je dois avoir une surface
                    {
                        SnapToSurface closestSurfaceAsSnap = _closestSurface.GetComponent<SnapToSurface>();

                        // At the trash can only the slot's content is thrown away, never the
                        // carrier; an empty slot or content on layer 14 does nothing.
                        if (closestSurfaceAsSnap.trashCan)//Si la surface est une poubelle
                        {
                            GameObject objOnPlaceholder = objHeld.GetComponentInChildren<SnapToSurface>().objHeld;

                            if (!objOnPlaceholder || objOnPlaceholder.layer == 14) return;

                            // A full glass is not thrown away: the carrier is destroyed and the
                            // player is handed an empty glass of the same kind instead.
                            if (objOnPlaceholder.name == "MojiGlassFull" || objOnPlaceholder.name == "CosmoGlassFull" ||
                                objOnPlaceholder.name == "CocaGlassFull")
                            {

                                GameObject objHeldTemp = objHeld;
                                // RemoveLinks runs before the destroy because online it sends an
                                // RPC through objHeld's PhotonView; the temp copy is needed
                                // because offline RemoveLinks sets objHeld to null.
                                RemoveLinks();

                                if (_isInServer)
                                {
                                    MasterManager.NetworkDestroy(objHeldTemp);
                                }
                                else
                                {
                                    Destroy(objHeldTemp);
                                }


                                if (_isInServer)
                                {
                                    // Online the master spawns the glass and hands it to this
                                    // player, found again by ViewID.
                                    if (objOnPlaceholder.name == "MojiGlassFull")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 0, _photonView.ViewID); }
                                    else if (objOnPlaceholder.name == "CosmoGlassFull")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 1, _photonView.ViewID); }
                                    else if (objOnPlaceholder.name == "CocaGlassFull")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 2, _photonView.ViewID); }
                                }
                                else
                                {
                                    // Spawned 50 units below the origin, so it is out of view
                                    // until PickObject attaches it to the hand placeholder.
                                    Vector3 posUnderGround = new Vector3(0f, -50f, 0f);
                                    GameObject emptyGlass = null;

                                    if (objOnPlaceholder.name == "MojiGlassFull")
                                    { emptyGlass = Instantiate(moji, posUnderGround, Quaternion.identity); }
                                    else if (objOnPlaceholder.name == "CosmoGlassFull")
                                    { emptyGlass = Instantiate(cosmo, posUnderGround, Quaternion.identity); }
                                    else if (objOnPlaceholder.name == "CocaGlassFull")
                                    { emptyGlass = Instantiate(coca, posUnderGround, Quaternion.identity); }

                                    PickObject(emptyGlass);
                                }

                            }
                            else
                            {
                                // Any other content leaves the slot and goes to the trash can,
                                // while the carrier stays in hand.
                                objHeld.GetComponentInChildren<SnapToSurface>().objHeld = null;
                                closestSurfaceAsSnap.trashCan.TrashObject(objOnPlaceholder);
                            }
                            return;
                        }
                        #region si surface occupee

                        // objOnClosestSurface is read before the sink check, but both a burning
                        // surface and the sink end the interaction without any change.
                        if (closestSurfaceAsSnap.onFire) return;//Si l'objet sur lequel on tente une intéraction est bloqué

                        GameObject objOnClosestSurface = closestSurfaceAsSnap.objHeld;

                        if (closestSurfaceAsSnap.sink) return;//Si c'est l'evier

                        //d'ici on est pas sur un evier
                        if (objOnClosestSurface)//si on tente d'intéragir avec un objet
                        {
                            #region met ingredietn dans slot shaker

                            // The surface holds an object that has a slot of its own as its first
                            // child, and items move between that slot and the carried one.
                            if (objOnClosestSurface.transform.childCount > 0 && objOnClosestSurface.transform.GetChild(0).TryGetComponent(out SnapToSurface shakerSnap))//Si l'objet qui se trouve sur la surface est munit d'un snaphandler (shaker)
                            {
                                // If that slot is full and its content fits the carrier, the
                                // content moves to the carrier and the surface's objHeld is set to
                                // the surface's first child.
                                if (shakerSnap.objHeld)//si on essaye de rajoute un ingredient dans le shaker ou y'a deja un objet dedans
                                {
                                    GameObject objOnShaker = shakerSnap.objHeld;
                                    if (objHeldAsSnap.CanDropOnSurface(objOnShaker))//si on peut drop le verre
                                    {
                                        shakerSnap.objHeld = null;
                                        if (closestSurfaceAsSnap.transform.childCount > 0)
                                        {
                                            closestSurfaceAsSnap.objHeld = closestSurfaceAsSnap.transform.GetChild(0).gameObject;
                                        }

                                        objHeldAsSnap.DropOnSurface(objOnShaker);
                                        return;
                                    }
                                }

                                // Otherwise the carried content moves into the surface object's
                                // slot, if the carrier has any content and the slot accepts it.
                                if (!objHeldAsSnap.objHeld) return;

                                GameObject objOnPlaceholder = objHeldAsSnap.objHeld;
                                if (!shakerSnap.CanDropOnSurface(objOnPlaceholder)) return;

                                objHeldAsSnap.objHeld = null;
                                shakerSnap.DropOnSurface(objOnPlaceholder);

                                return;
                            }

                            #endregion

                            // The surface object itself must be accepted by the carrier's slot.
                            if (!objHeldAsSnap.CanDropOnSurface(objOnClosestSurface))//Vérifier de Droppable
                                return;

                            // With a glass carrier and an ingredient that names a cocktail, the
                            // glass is swapped for the cocktail instead of being filled.
                            if (objHeldAsSnap.isGlass)
                            {
                                FoodProperties foodProperty = objOnClosestSurface.GetComponentInChildren<FoodObject>().foodProperties;
                                if (foodProperty.cocktailToSpawn)
                                {
                                    // The first four characters of the held object's name and of
                                    // the property name must match, so both names need at least
                                    // four characters. Example: a held "AbcdGlass" and a property
                                    // "AbcdMix" compare "Abcd" with "Abcd" and go on, while
                                    // "WxyzMix" stops here.
                                    if (objHeld.name.Substring(0, 4) != foodProperty.name.Substring(0, 4))
                                    {
                                        return;
                                    }

                                    if (_isInServer)
                                    {
                                        // The property's position in GameManager's list is sent
                                        // instead of the object, so every client can look it up;
                                        // FindIndex gives -1 when the property is not in the list.
                                        int indexOfProperty = GameManager.Instance.inGameFoodProperties.FindIndex(x => x == foodProperty);
                                        _photonView.RPC("RPC_SwapObjectInHands", RpcTarget.All, indexOfProperty, _photonView.ViewID);
                                        MasterManager.NetworkDestroy(objOnClosestSurface);
                                    }
                                    else
                                    {
                                        // Offline the single-player cocktail prefab is used, and
                                        // the ingredient is destroyed right away.
                                        SwapObjectInHands(foodProperty.cocktailToSpawnSingleplayer);
                                        Destroy(objOnClosestSurface);
                                    }

                                    return;
                                }
                            }
                            objHeldAsSnap.DropOnSurface(objOnClosestSurface);
                            // Only the local game clears the surface's reference here.
                            if (!_isInServer) closestSurfaceAsSnap.objHeld = null;
                            return;
                        }
                        #endregion

                        // An empty placeholder named ShakerObjectPlaceholder takes the carried
                        // content if it accepts it; any other empty surface, or a refusal, falls
                        // through.
                        if (_closestSurface.name == "ShakerObjectPlaceholder")//shaker only
                        {
                            GameObject objOnPlaceholder = objHeldAsSnap.objHeld;
                            if (closestSurfaceAsSnap.CanDropOnSurface(objOnPlaceholder))
                            {
                                objHeldAsSnap.objHeld = null;
                                closestSurfaceAsSnap.DropOnSurface(objOnPlaceholder);
                                return;
                            }
                        }

                    }

                    // Reached when there is no surface, or when no surface case returned; if
                    // nothing here returns either, the drop code below puts the whole carrier
                    // down.
                    if (_closestObj)//si pas de surface, on cherche simplement un objet sous la main
                    {
                        // A nearby object with a full slot gives its content to the carrier when
                        // the carrier accepts it.
                        if (_closestObj.transform.childCount > 0 &&
                            _closestObj.transform.GetChild(0).TryGetComponent(out SnapToSurface surfaceSnap))//l'objet le plus proche est composé d'un placeholder
                        {
                            if (surfaceSnap.objHeld)
                            {
                                GameObject objOnClosestObj = surfaceSnap.objHeld;
                                if (!objHeldAsSnap.CanDropOnSurface(objOnClosestObj))
                                {
                                    return;
                                }
                                // RemoveLinks runs before the transfer; offline, objHeld is null
                                // from here on.
                                RemoveLinks();
                                surfaceSnap.objHeld = null;
                                objHeldAsSnap.DropOnSurface(objOnClosestObj);
                                return;
                            }
                        }
                        // A loose food that no player holds is put into the carrier and taken off
                        // the candidate list.
                        if (_closestObj.transform.childCount > 0 && _closestObj.transform.GetChild(0).TryGetComponent(out FoodObject fo))//l'objet le plus proche est composé d'un fooObject
                        {
                            if (!fo.holder && objHeldAsSnap.CanDropOnSurface(_closestObj))//verif si le fo est ià un joueur
                            {
                                RemoveLinks();
                                objHeldAsSnap.DropOnSurface(_closestObj);
                                possibleInteractionObjects.Remove(_closestObj);
                                return;
                            }
                        }
                    }

                    #endregion
                }

                #region je drop mon objet

                // The whole held item, carrier or not, is dropped here: onto the nearest surface
                // when there is one, otherwise to the floor.
                if (_closestSurface)//si j'ai une surface
                {
                    SnapToSurface surface = _closestSurface.GetComponent<SnapToSurface>();

                    if (surface.onFire) return;

                    if (surface.trashCan)//Si la surface est une poubelle
                    {
                        // Items on layer 10 or 14 never go into the trash; layer 10 is also the
                        // only layer the sink accepts below.
                        if (objHeld.layer == 10 || objHeld.layer == 14) return;

                        GameObject objToTrash = objHeld;
                        if (objToTrash.transform.childCount > 0 &&
                            objToTrash.transform.GetChild(0).TryGetComponent(out FoodObject fo))
                        {
                            FoodProperties fp = fo.foodProperties;
                            // Dirty glasses are replaced by an empty glass of the same kind, as
                            // full glasses are on a carrier. Any other item falls through to the
                            // generic checks and can be dropped on the trash surface like on any
                            // other surface.
                            if (fp.name == "DirtyMoji" || fp.name == "DirtyCosmo" || fp.name == "DirtyCoca")
                            {
                                GameObject objHeldTemp = objHeld;
                                RemoveLinks();

                                if (_isInServer)
                                {
                                    MasterManager.NetworkDestroy(objHeldTemp);
                                }
                                else
                                {
                                    Destroy(objHeldTemp);
                                }

                                Vector3 posUnderGround = new Vector3(0f, -50f, 0f);

                                if (_isInServer)
                                {
                                    if (fp.name == "DirtyMoji")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 0, _photonView.ViewID); }
                                    else if (fp.name == "DirtyCosmo")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 1, _photonView.ViewID); }
                                    else if (fp.name == "DirtyCoca")
                                    { _photonView.RPC("RPC_TrashGlass", RpcTarget.All, 2, _photonView.ViewID); }
                                }
                                else
                                {
                                    GameObject emptyGlass = null;

                                    if (fp.name == "DirtyMoji")
                                    { emptyGlass = Instantiate(moji, posUnderGround, Quaternion.identity); }
                                    else if (fp.name == "DirtyCosmo")
                                    { emptyGlass = Instantiate(cosmo, posUnderGround, Quaternion.identity); }
                                    else if (fp.name == "DirtyCoca")
                                    { emptyGlass = Instantiate(coca, posUnderGround, Quaternion.identity); }

                                    PickObject(emptyGlass);
                                }


                                return;
                            }
                        }
                    }

                    if (surface.sink)//je suis sur l'evier
                    {
                        // The sink takes only items on layer 10; anything else stays in hand.
                        if (objHeld.layer != 10) return;
                        GameObject objHeldTemp = objHeld;
                        RemoveLinks();
                        surface.DropOnSurface(objHeldTemp);
                        return;
                    }

                    // On an occupied surface whose object has a slot, the held item is first
                    // offered to that slot.
                    if (surface.objHeld)//si l'objet le plus proche est une surface occupee
                    {
                        GameObject objOnSurface = surface.objHeld;
                        if (objOnSurface.transform.childCount > 0 && //si l'objet sur la surface est compose d'un snaphandler
                            objOnSurface.transform.GetChild(0).TryGetComponent(out SnapToSurface closestSnap))
                        {
                            if (closestSnap.objHeld)//si je drop un objet sur un objet de surface occupe
                            {
                                if (!closestSnap.CanDropOnSurface(objHeld)) return;
                                GameObject objHeldTemp = objHeld;
                                RemoveLinks();
                                closestSnap.DropOnSurface(objHeldTemp);
                                return;
                            }
                            else//sinon
                            {
                                // This empty-slot case does not return, so the surface check below
                                // runs next with objHeld as RemoveLinks left it.
                                if (!closestSnap.CanDropOnSurface(objHeld)) return;

                                GameObject objHeldTemp = objHeld;
                                RemoveLinks();
                                closestSnap.DropOnSurface(objHeldTemp);
                            }
                        }

                        // Otherwise the occupied surface itself decides whether it takes the item.
                        if (!surface.CanDropOnSurface(objHeld)) return;
                        GameObject objForOccupiedSurface = objHeld;
                        RemoveLinks();
                        surface.DropOnSurface(objForOccupiedSurface);
                        return;
                    }
                    // A free surface takes the item if it accepts it; a refused item stays in
                    // hand.
                    if (!surface.CanDropOnSurface(objHeld)) return;
                    GameObject objForFreeSurface = objHeld;
                    RemoveLinks();
                    surface.DropOnSurface(objForFreeSurface);
                    // Without this return, a drop onto a surface would also run the floor drop
                    // below.
                    return;//laisser le return
                }
                // With no surface in range, the item is unparented and its holders are cleared,
                // through RPCs online or the local equivalents offline.
                if (_isInServer)
                {
                    objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveParentOverNetwork", RpcTarget.All);

                    objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveObjHolder", RpcTarget.All);
                }
                else
                {
                    RemoveParentNotOnNetwork();
                    // As RPC_RemoveObjHolder does online, the holders on objHeld's first child and
                    // on objHeld itself are cleared.
                    if (objHeld.transform.childCount > 0)
                    {
                        if (objHeld.transform.GetChild(0).TryGetComponent(out FoodObject fo))
                        {
                            fo.holder = null;
                        }
                        if (objHeld.transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
                        {
                            surface.holder = null;
                        }
                    }
                    if (objHeld.TryGetComponent(out Extinguisher ext))
                    {
                        ext.holder = null;
                    }

                }
                #endregion
            }

            // Only the floor drop reaches this line, since every other path returns earlier; it
            // clears the hold animation and the player's link to the item.
            RemoveLinks();
        }

        /// <summary>
        /// Sets the hold animation and attaches the object to the hand placeholder, by RPC to all
        /// clients online or directly offline; this method does not set objHeld. The RPC methods
        /// below call it on the player they find by ViewID.
        /// </summary>
        public void PickObject(GameObject objToPick)
        {
            anim.SetBool("condHold", true);

            if (_isInServer)
            {
                objToPick.GetComponent<PhotonView>().RPC("RPC_ChangeParentOverNetwork",RpcTarget.All,objectPlaceholder.GetComponent<PhotonView>().ViewID,false);
            }
            else
            {
                objToPick.GetComponent<ObjectHandler>().ChangeParentOverNetwork(objectPlaceholder.gameObject,false);
            }
        }


        /// <summary>
        /// Carriers cannot be thrown. Online, four RPCs go out in this order: clear the holders,
        /// unparent, throw, and unlink from this player. Offline the item is unparented first,
        /// because that resets its velocity to zero, and only then given the throw velocity.
        /// </summary>
        private void Throw()
        {
            if (objHeld.transform.childCount > 0 && objHeld.transform.GetChild(0).name=="MoveablePlaceHolder")//impossible to throw from placeholder
            {
                return;
            }

            anim.SetBool("condHold", false);
            if (_isInServer)
            {
                objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveObjHolder", RpcTarget.All);
                objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveParentOverNetwork", RpcTarget.All);
                objHeld.GetComponent<PhotonView>().RPC("RPC_ThrowObject", RpcTarget.All,_photonView.ViewID);
                objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveOnNetwork", RpcTarget.All, _photonView.ViewID, -1);
            }
            else
            {
                RemoveParentNotOnNetwork();
                Transform player = transform;
                // Throw velocity is 5 along the player's forward and 6 along up; facing world +z
                // this is (0, 6, 5), about 7.8 units per second. The item needs a Rigidbody here.
                objHeld.GetComponent<Rigidbody>().velocity = (player.forward) * 5 + (player.up) * 6;
                if (objHeld.transform.childCount > 0)
                {
                    if (objHeld.transform.GetChild(0).TryGetComponent(out FoodObject fo))
                    {
                        fo.holder = null;
                    }

                    if (objHeld.transform.GetChild(0).TryGetComponent(out SnapToSurface surface))
                    {
                        surface.holder = null;
                    }
                }

                // Offline the player lets go directly instead of through RemoveLinks; the hold
                // animation was already cleared at the top.
                objHeld = null;
            }
        }



        /// <summary>
        /// Called on every frame E is held without the extinguisher. When the timer has run out, it
        /// finds the nearest surface, picks a work animation and calls its UseObject; otherwise it
        /// counts the timer down by the frame time. Example: with a cooldown of 0.5 s at 60 frames
        /// per second, about 30 frames of holding pass between two uses.
        /// </summary>
        private void UseSurface()
        {
            if (useSurfaceCoolDownTimer <= 0)
            {
                CalculClosestObjectAndSurface();

                // With nothing to use, the timer stays at zero or below, so the next frame tries
                // again.
                if (!_closestSurface) return;//si pas de surface en face = aucun intéret à utiliser

                if (!_closestSurface.TryGetComponent(out UseObject use)) return;//si l'objet ciblé ne peut pas être utilisé

                // The animations follow the target: a SinkScript gives washing, layer 0 or 12
                // gives cutting and layer 13 gives shaking, and more than one can be set at once.
                if (_closestSurface.TryGetComponent(out SinkScript _))
                {
                    anim.SetBool("condWash", true);
                }

                if (_closestSurface.layer == 0 || _closestSurface.layer == 12)
                {
                    anim.SetBool("condCut", true);
                }

                if (_closestSurface.layer == 13)
                {
                    anim.SetBool("condShake", true);
                }

                // The UseObject receives this controller.
                use.Use(this);

                useSurfaceCoolDownTimer = useSurfaceCoolDown;//on relance le timer quand on a fini d'utiliser
            }
            else
            {
                useSurfaceCoolDownTimer -= Time.deltaTime;//On physick le cooldown quand on est entrain d'utiliser 
            }
        }
        /// <summary>
        /// Moves the player on each physics step by setting its velocity, then applies the boost;
        /// it does nothing until an animator is set.
        /// </summary>
        private void FixedUpdate()
        {
            if (!anim) return;

            float vertical = Input.GetAxisRaw("Vertical");
            float horizontal = Input.GetAxisRaw("Horizontal");

            // For keys the raw axes give -1, 0 or 1. Example: a fixedDeltaTime of 0.02 and a
            // movementSpeed of 5 give a factor of 10, so holding right sets the velocity to (10,
            // 0, 0).
            Vector3 motion = Time.fixedDeltaTime * movementSpeed * 100f * new Vector3(horizontal, 0, vertical);

            // Turning only on non-zero motion keeps the last facing when idle, since a zero vector
            // has no direction to look along; walking also cancels the work animations.
            if (motion != Vector3.zero)
            {
                transform.rotation = Quaternion.LookRotation(motion);
                anim.SetInteger("condMovement",1);
                anim.SetBool("condWash", false);
                anim.SetBool("condCut", false);
                anim.SetBool("condShake", false);
            }
            else
            {
                anim.SetInteger("condMovement", 0);
            }

            // The whole velocity is replaced on each step, vertical part included, so any impulse
            // from the previous step's boost is overwritten.
            _rigidbody.velocity = motion;


            if (_canBoost && boostTank >= 0 && Input.GetKey(KeyCode.Space))//boost
            {
                anim.SetInteger("condMovement", 2);
                // The impulse adds on top of the velocity just set, so each boost only lasts for
                // the step that applies it.
                _rigidbody.AddForce(transform.forward * boostForce, ForceMode.Impulse);
                // From a full tank of 1, about ten boosted steps empty it and turn boosting off;
                // the tank then refills for roughly 0.77 s (1 / 1.3) before _canBoost turns on
                // again. Inside FixedUpdate, Time.deltaTime equals the fixed time step.
                if ((boostTank -= 0.1f) <= 0) _canBoost = false;
            }
            else
            {
                if (boostTank < 1)
                {
                    boostTank += 1.3f * Time.deltaTime;
                }
                else
                {
                    _canBoost = true;
                }
            }
        }

        /// <summary>
        /// Gere les listes des objets proche du player
        /// </summary>
        /// <param name="obj">objet proche</param>
        public void InteractionCubeEnter(GameObject obj)
        {
            // Lists the fires and surfaces near the player; a movable placeholder is never a
            // surface candidate, and an object passed twice is listed twice.
            if (obj.CompareTag("Fire"))
                _fireObjects.Add(obj);

            if (!obj.CompareTag("Surface")) return;

            if (obj.name == "MoveablePlaceHolder") return;

            possibleInteractionSurfaces.Add(obj);
        }

        /// <summary>
        /// Gere les listes des objets qui se sont eloigne du player
        /// </summary>
        /// <param name="obj">objet qui s'est eloigne</param>
        public void InteractionCubeExit(GameObject obj)
        {
            // Removes one listed entry per call; List.Remove ignores objects that were never
            // listed.
            if (obj.CompareTag("Fire"))
                _fireObjects.Remove(obj);

            if (obj.CompareTag("Surface"))
                possibleInteractionSurfaces.Remove(obj);
        }


        /// <summary>
        /// Récupère l'objet Pickable le plus proche sous le player ainsi que la surface la plus proche
        /// </summary>
        private void CalculClosestObjectAndSurface()
        {
            // The box is axis-aligned, centred on boxCollider, with half-extents (0.5, 1, 0.5), so
            // it measures 1 × 2 × 1 units. Objects tagged Pickable or Client inside it, other than
            // the held item, become candidates.
            Collider[] colliders =
                Physics.OverlapBox(boxCollider.position, new Vector3(0.5f, 1, 0.5f));
            possibleInteractionObjects = new List<GameObject>();

            foreach (Collider col in colliders)
            {
                if (col.CompareTag("Pickable") || col.CompareTag("Client"))
                {
                    if (col.transform.childCount>0 && col.transform.GetChild(0).TryGetComponent(out FoodObject fo))
                    {
                        // A food that sits in a movable object is skipped, and the scan goes on.
                        if (fo.inMovableObject) continue;
                    }
                    
                    if(col.gameObject!=objHeld) possibleInteractionObjects.Add(col.gameObject);
                }
            }

            _closestObj = null;
            if (possibleInteractionObjects.Count == 0)
            {
                _closestObj = null;
            }
            else
            {
                // Distances are measured from the player, not from the box centre; starting at
                // infinity lets any candidate win.
                float nearestDist = Mathf.Infinity;
                for(int i=0; i<possibleInteractionObjects.Count;i++)
                {
                    GameObject obj = possibleInteractionObjects[i];
                    // Entries that compare equal to null are removed, and i is stepped back so the
                    // next entry is not skipped.
                    if (obj == null)
                    {
                        possibleInteractionObjects.Remove(obj);
                        i--;
                    }
                    else if (obj != objHeld && obj!=gameObject)
                    {
                        float dist = Vector3.Distance(transform.position, obj.transform.position);
                        if (dist < nearestDist)
                        {
                            nearestDist = dist;
                            _closestObj = obj;
                        }
                    }
                }
            }


            _closestSurface = null;
            if (possibleInteractionSurfaces.Count == 0) return;


            // Surfaces only count within 1.6 units of the player, and the nearest one wins.
            // Example: surfaces at 1.2 and 1.8 give the one at 1.2, while a single surface at 1.8
            // leaves _closestSurface null.
            float nearestSurfaceDist = 1.6f;//1.6f = distance appropriate avec les surfaces

            foreach (GameObject obj in possibleInteractionSurfaces)
            {
                float dist = Vector3.Distance(transform.position, obj.transform.position);
                if (dist < nearestSurfaceDist)
                {
                    nearestSurfaceDist = dist;
                    _closestSurface = obj;
                }
            }
        }

        /// <summary>
        /// Retire le parent d'un objet (single player)
        /// </summary>
        private void RemoveParentNotOnNetwork()
        {
            // Detaches the held item and, when it has a Rigidbody, lets it fall freely from rest;
            // without one it is only unparented.
            objHeld.transform.parent = null;
            Rigidbody rb = objHeld.GetComponent<Rigidbody>();
            if (!rb) return; //Si l'objet n'a pas de rigidbody, on sort
            rb.isKinematic = false;
            rb.constraints = RigidbodyConstraints.None;
            rb.velocity = Vector3.zero;//on remet la velocite a 0
            rb.angularVelocity = Vector3.zero;//on remet la velocite angulaire a 0
        }

        /// <summary>
        /// Ends the hold by clearing the hold animation and unlinking the item from this player.
        /// objHeld must still be set, since the online path sends its RPC through it, and callers
        /// keep a temp copy because the offline path sets objHeld to null.
        /// </summary>
        public void RemoveLinks()
        {
            //on met la condition des anims a false
            anim.SetBool("condHold", false);

            if (_isInServer)
            {
                objHeld.GetComponent<PhotonView>().RPC("RPC_RemoveOnNetwork", RpcTarget.All, _photonView.ViewID, -1);
            }
            else
            {
                objHeld = null;
            }
        }

        #region GAMEPLAY
        /// <summary>
        /// Offline swap: the held item is destroyed at the end of the frame, the player lets go,
        /// and a new instance of the prefab is spawned at the origin and picked up.
        /// </summary>
        private void SwapObjectInHands(GameObject obj)
        {
            Destroy(objHeld);
            RemoveLinks();

            GameObject go = Instantiate(obj, Vector3.zero, Quaternion.identity);
            PickObject(go);
        }

        /// <summary>
        /// Runs on every client, but only the master acts: it destroys the held item over the
        /// network, spawns the cocktail at index in GameManager's list, takes the last child of
        /// this player's transform as the new object, and makes the player with playerViewId pick
        /// it up.
        /// </summary>
        [PunRPC]
        private void RPC_SwapObjectInHands(int index, int playerViewId)
        {
            if (!PhotonNetwork.IsMasterClient) return;
            MasterManager.NetworkDestroy(objHeld);

            RemoveLinks();

            // index must be a valid position in inGameFoodProperties, which rules out -1.
            GameObject objToSpawn = GameManager.Instance.inGameFoodProperties[index].cocktailToSpawn;
            MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, objToSpawn, Vector3.zero, Quaternion.identity);

            // The spawned object is taken to be the last child of this transform once
            // NetworkInstantiateSceneObjects returns.
            GameObject spawnedGo = transform.GetChild(transform.childCount - 1).gameObject;

            PhotonView.Find(playerViewId).GetComponent<PlayerController>().PickObject(spawnedGo);
        }

        /// <summary>
        /// Master-only, like the swap: it spawns the empty glass for index 0, 1 or 2 below ground
        /// and hands the last child of this transform to the player with playerViewId. Any other
        /// index spawns nothing, and the last existing child is picked up instead.
        /// </summary>
        [PunRPC]
        private void RPC_TrashGlass(int index, int playerViewId)
        {
            if (!PhotonNetwork.IsMasterClient) return;
            Vector3 posUnderGround = new Vector3(0f, -50f, 0f);

            if (index == 0)
            {
                MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, moji, posUnderGround, Quaternion.identity);
            }
            else if (index == 1)
            {
                MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, cosmo, posUnderGround, Quaternion.identity);
            }
            else if (index == 2)
            {
                MasterManager.NetworkInstantiateSceneObjects(_photonView.ViewID, coca, posUnderGround, Quaternion.identity);
            }

            GameObject spawnedGo = transform.GetChild(transform.childCount - 1).gameObject;

            PhotonView.Find(playerViewId).GetComponent<PlayerController>().PickObject(spawnedGo);
        }

        #endregion

        #region BOOST PARTICLES

        /// <summary>
        /// Logs the reason when the Photon connection drops.
        /// </summary>
        public override void OnDisconnected(DisconnectCause cause)
        {
            Debug.Log("Disconnected because "+cause);
        }

        /// <summary>
        /// Marks the boost as on and shows its particles, parented to the player so they follow it:
        /// on all clients through RPC_SpawnBoost when a PhotonView is present, otherwise locally.
        /// </summary>
        public void ActivateBoost()
        {
            onBoost = true;
            if (TryGetComponent(out PhotonView playerPhotonView))
                playerPhotonView.RPC("RPC_SpawnBoost", RpcTarget.All);
            else
            {
                GameObject go = Instantiate(boostParticules, _rigidbody.transform.position, Quaternion.identity);
                go.transform.SetParent(_rigidbody.transform);
            }
        }

        /// <summary>
        /// Marks the boost as off and removes the particles, which must be the child at index 4 of
        /// the player's transform on each client.
        /// </summary>
        public void DeactivateBoost()
        {
            onBoost = false;

            if (TryGetComponent(out PhotonView playerPhotonView))
                playerPhotonView.RPC("RPC_DespawnBoost", RpcTarget.All);
            else
            {
                Destroy(transform.GetChild(4).gameObject);
            }
        }

        /// <summary>
        /// The same spawn as the local branch of ActivateBoost, run on every client.
        /// </summary>
        [PunRPC]
        private void RPC_SpawnBoost()
        {
            GameObject go = Instantiate(boostParticules, _rigidbody.transform.position, Quaternion.identity);
            go.transform.SetParent(_rigidbody.transform);
        }


        /// <summary>
        /// Removes whatever child sits at index 4.
        /// </summary>
        [PunRPC]
        private void RPC_DespawnBoost()
        {
            Destroy(transform.GetChild(4).gameObject);
        }
        #endregion
    }
}
