// Stand-in for the Discord Game SDK (namespace Discord) and the local Discord client it talks to.
// Not Discord's code; written from the scripts' calls (RichPresence/StatusManagement.cs).
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum CreateFlags
    {
        NoRequireDiscord = 1,
    }

    public enum LogLevel
    {
        Debug,
    }

    /// <summary>Outcome of an SDK call, handed to its callback.</summary>
    public enum Result
    {
        Ok,
        Conflict,
        NotRunning,
    }

    /// <summary>Start and end of the shown timer, in Unix seconds (0 = none).</summary>
    public struct ActivityTimestamps
    {
        public long Start;
        public long End;
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    /// <summary>A rich presence activity; plain fields so nested initializers compile.</summary>
    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public bool Instance;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        private readonly Discord _discord;

        internal ActivityManager(Discord discord)
        {
            _discord = discord;
        }

        /// <summary>Shows the activity; the callback gets its result on the next RunCallbacks.</summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            var result = DiscordClient.Running ? Result.Ok : Result.NotRunning;
            if (result == Result.Ok)
            {
                DiscordClient.Shown = activity;
            }
            _discord.Callbacks.Enqueue(() => callback?.Invoke(result));
        }
    }

    /// <summary>The SDK's entry object: a connection to the local Discord client.</summary>
    public class Discord : IDisposable
    {
        public delegate void SetLogHookHandler(LogLevel level, string message);

        internal readonly Queue<Action> Callbacks = new Queue<Action>();
        private readonly ActivityManager _activityManager;

        /// <summary>Throws, as the SDK does, when no client runs.</summary>
        public Discord(long clientId, ulong flags)
        {
            DiscordClient.Check();
            _activityManager = new ActivityManager(this);
        }

        /// <summary>Accepted; this client writes no log messages, so the hook is never called.</summary>
        public void SetLogHook(LogLevel minLevel, SetLogHookHandler hook)
        {
        }

        public ActivityManager GetActivityManager()
        {
            return _activityManager;
        }

        /// <summary>Delivers the queued callbacks; throws once the client has gone away.</summary>
        public void RunCallbacks()
        {
            DiscordClient.Check();
            for (int count = Callbacks.Count; count > 0; count--)
            {
                Callbacks.Dequeue()();
            }
        }

        /// <summary>Ends the connection; its activity is no longer shown.</summary>
        public void Dispose()
        {
            Callbacks.Clear();
            DiscordClient.Shown = null;
        }
    }

    /// <summary>Host side: the local Discord client. Tests make it absent and read what it shows.</summary>
    public static class DiscordClient
    {
        private static bool _running = true;

        static DiscordClient()
        {
            UnityEngine.Engine.Resetting += Reset;
        }

        /// <summary>When false, no SDK object can be made, RunCallbacks throws and nothing is shown.</summary>
        public static bool Running
        {
            get { return _running; }
            set
            {
                _running = value;
                if (!value)
                {
                    Shown = null;
                }
            }
        }

        /// <summary>The activity shown now, or null (none set, disposed, or client absent).</summary>
        public static Activity? Shown { get; internal set; }

        /// <summary>Client running again, nothing shown.</summary>
        public static void Reset()
        {
            Running = true;
            Shown = null;
        }

        internal static void Check()
        {
            if (!_running)
            {
                throw new Exception("Discord client is not running (Result.NotRunning)");
            }
        }
    }
}
