// Stand-in for the Unity engine (UnityEngine, UnityEngine.AI): Animator, AudioSource, NavMeshAgent and the
// placeholder assets Sprite and Texture. Not Unity's code; written from the scripts' calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the animation parameters the scripts set; plays nothing.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;
        public void SetInteger(string name, int value) => _ints[name] = value;
        public int GetInteger(string name) => _ints.TryGetValue(name, out var value) ? value : 0;
    }

    /// <summary>A sound player: keeps whether it plays and its settings; makes no sound.</summary>
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    /// <summary>A picture asset (placeholder).</summary>
    public class Sprite : Object
    {
    }

    /// <summary>An image asset (placeholder).</summary>
    public class Texture : Object
    {
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks its object straight to the destination at speed, once a frame.</summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3? _destination;

        public float speed { get; set; } = 3.5f;

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            return true;
        }

        public void ResetPath() => _destination = null;

        /// <summary>One frame of walking (the engine calls it for enabled agents of running objects).</summary>
        internal void Move()
        {
            if (_destination == null) return;
            var target = _destination.Value;
            var from = transform.position;
            var flat = new Vector3(target.x - from.x, 0f, target.z - from.z);
            if (flat.sqrMagnitude > 1e-8f) transform.rotation = Quaternion.LookRotation(flat);
            transform.position = Vector3.MoveTowards(from, target, speed * Time.deltaTime);
            if (transform.position == target) _destination = null;
        }
    }
}
