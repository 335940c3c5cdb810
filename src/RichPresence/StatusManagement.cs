/*
 * Publishes Discord rich presence through the Discord Game SDK from one instance that survives
 * scene loads. Start destroys duplicates, then creates the SDK client and ActivityManager and
 * posts the main-menu activity at once; Update pumps SDK callbacks every frame. MainMenu, Lobby,
 * InGame and PostGame are public entry points other scripts call to replace the shown activity,
 * and each returns at once if no client was created. An exception while creating the client or
 * running callbacks destroys this component or its GameObject, and OnDestroy then disposes the
 * client if one exists.
 */
using System;
using Discord;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RichPresence
{
    public class StatusManagement : MonoBehaviour
    {
        // Discord application id
        private const long DiscordApplicationId = 0;

        public Discord.Discord discord;
        public ActivityManager activityManager;
        /// <summary>
        /// Lobby start time in Unix seconds. It is kept between Lobby calls, so the elapsed timer
        /// keeps running unless resetTimer is true; being serialized, it shows in the Inspector.
        /// </summary>
        [SerializeField] private long timestamp;
        private bool _isReady;

        // Start is called before the first frame update
        public void Start()
        {
            // The count includes this instance, so a copy arriving with a later scene sees two and
            // removes its whole GameObject, keeping the first.
            if (FindObjectsOfType<StatusManagement>().Length > 1)
            {
                Destroy(gameObject);
                return;
            }

            InitDiscord();
        }

        private void LogProblemsFunction(LogLevel level, string message)
        {
            Debug.Log(string.Format("Discord:{0} - {1}", level, message));
        }

        // Update is called once per frame
        private void Update()
        {
            try
            {
                // RunCallbacks delivers SDK results, including the UpdateActivity callbacks and
                // log hook messages; without it those never fire.
                discord.RunCallbacks();
            }
            catch (System.Exception)
            {
                // Only the component is destroyed here, not its GameObject; OnDestroy then
                // disposes the client.
                Destroy(this);
                Debug.Log("Discord : An error has happened. It has been destroyed");
            }
        }

        private void OnDestroy()
        {
            if (discord != null)
            {
                discord.Dispose();
                Debug.Log("Discord: Destroyed");
            }
        }

        private void InitDiscord()
        {
            try
            {
                // With NoRequireDiscord the game keeps running when Discord is absent, and
                // construction failures land in the catch below.
                discord = new Discord.Discord(DiscordApplicationId, (System.UInt64) Discord.CreateFlags.NoRequireDiscord);
                // Debug is the most verbose level, so every SDK message reaches the Unity console
                // through LogProblemsFunction.
                discord.SetLogHook(LogLevel.Debug, LogProblemsFunction); 
                activityManager = discord.GetActivityManager();
                // This keeps the GameObject alive across scene loads, which the duplicate check in
                // Start relies on.
                DontDestroyOnLoad(this);
                MainMenu();
                Debug.Log("Init succeeded");
            }
            catch (System.Exception)
            {
                Debug.Log("Discord Init: Failed, cleaning initiated");
                // Destroying the GameObject also runs OnDestroy, which disposes the client if
                // construction got that far.
                Destroy(gameObject);
            }
        }

        public void MainMenu()
        {
            if (discord == null) return;
            // Get the current Unix timestamp (seconds since January 1, 1970) 
            var elapsedSeconds = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // This local shadows the field, so the main-menu timer never alters the stored lobby
            // start.
            long timestamp = (long) elapsedSeconds.TotalSeconds;

            // Start makes Discord show the time elapsed since now; Instance false, unlike every
            // other activity here, marks this as not an instanced game session.
            var activity = new Discord.Activity
            {
                State = "In the Main Menu",
                Details = "",
                Timestamps =
                {
                    Start = timestamp,
                },
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Getting in the lobby!",
                    
                },
                Instance = false
            };

            // The callback runs later from RunCallbacks in Update, and only a non-Ok result is
            // logged.
            activityManager.UpdateActivity(activity, (result) => {
                if (result != Result.Ok)
                {
                    Debug.Log("Main Menu update presence: there was an error!");
                }
            });
        }

        public void Lobby(string state, bool waitingForPlayers, bool resetTimer)
        {
            if (discord == null) return;
            // Get the current Unix timestamp (seconds since January 1, 1970) 
            if (resetTimer)
            {
                // Only a reset refreshes the stored start; after a reset at 1000, a later call
                // with resetTimer false keeps Start at 1000.
                var elapsedSeconds = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                timestamp = (long) elapsedSeconds.TotalSeconds;
            }
            
            // Both branches send the same activity apart from Details.
            if (waitingForPlayers)
            {
                var activity = new Discord.Activity
                {
                    Details = "In a lobby",
                    State = state,
                    Timestamps =
                    {
                        Start = timestamp,
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",

                    },
                    Instance = true
                };

                activityManager.UpdateActivity(activity,
                    (result) => {
                        if (result != Result.Ok)
                        {
                            Debug.Log("Lobby update presence: there was an error!");
                            
                        }

                    });
            }

            else
            {
                var activity = new Discord.Activity
                {
                    Details = "Creating a lobby",
                    State = state,
                    Timestamps =
                    {
                        Start = timestamp,
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",

                    },
                    Instance = true
                };

                activityManager.UpdateActivity(activity,
                    (result) => {
                        if (result != Result.Ok)
                        {
                            Debug.Log("Lobby update presence: there was an error!");

                        }

                    });
            }
        }

        public void InGame(bool multi, string level, long end)
        {
            if (discord == null) return;
            // Get the current Unix timestamp (seconds since January 1, 1970) 
            var elapsedSeconds = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long timestamp = (long) elapsedSeconds.TotalSeconds;
            // end is a duration in seconds added to now: end 300 at timestamp 1000 gives End 1300,
            // and Discord counts down to that time.
            long endtimestamp = timestamp + end;

            if (multi)
            {
                var activity = new Discord.Activity
                {   
                    State = level,
                    Details = "In a game (Multiplayer)",
                    Timestamps =
                    {
                        Start = timestamp,
                        End = endtimestamp,
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",
                    },
                    Instance = true
                };
                
                activityManager.UpdateActivity(activity,
                    res =>
                    {
                        // Only a Conflict result is logged; any other failure passes silently.
                        if (res == Result.Conflict)
                        {
                            Debug.Log("Failed : conflict");
                        }

                    });
            }
            
            else
            {
                var activity = new Discord.Activity
                {   
                    State = level,
                    Details = "In a game (Story Mode)",
                    Timestamps =
                    {
                        Start = timestamp,
                        End = endtimestamp,
                    },
                    Assets =
                    {
                        LargeImage = "bartendulogoingame",
                        LargeText = "Playing a new game!",
                    },
                    Instance = true
                };
                
                activityManager.UpdateActivity(activity,
                    res =>
                    {
                        if (res == Result.Conflict)
                        {
                            Debug.Log("Failed : conflict");
                        }

                    });
            }

                    
        }

        /// <summary>
        /// Sends no timestamps, so any lobby or in-game timer disappears.
        /// </summary>
        public void PostGame(string levelname, string details)
        {
            if (discord == null) return;
            var activity = new Discord.Activity
            {
                State = levelname,
                Details = details,
                Assets =
                {
                    LargeImage = "bartendulogoingame",
                    LargeText = "Playing a new game!",
                },
                Instance = true
            };
                
            activityManager.UpdateActivity(activity,
                res =>
                {
                    if (res == Result.Conflict)
                    {
                        Debug.Log("Failed : conflict");
                    }

                });
        }
        
    }
}    
