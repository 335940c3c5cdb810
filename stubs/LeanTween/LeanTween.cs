// Stand-in for LeanTween (the tweening library): moves and rotates GameObjects over the engine's frames.
// Not LeanTween's code; written from the scripts' calls (move and rotate, results unused).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens driven by UnityEngine.Engine.Frame: each frame a tween advances by Time.deltaTime and
/// sets the value linearly between where it started and its target, ending exactly on the target.
/// </summary>
public static class LeanTween
{
    #region Tweens

    private class Tween
    {
        public GameObject Target;
        public bool Rotates;
        public Vector3 From;
        public Vector3 To;
        public float Duration;
        public float Elapsed;
    }

    // Tolerance so that n frames of 0.02 s end an n * 0.02 s tween despite float rounding.
    private const float Tolerance = 1e-4f;

    private static readonly List<Tween> _tweens = new List<Tween>();

    static LeanTween()
    {
        Engine.Frame += Advance;
        Engine.Resetting += () => _tweens.Clear();
    }

    #endregion

    #region Calls

    /// <summary>Carries transform.position to <paramref name="to"/> over <paramref name="time"/> seconds; a missing object makes no tween.</summary>
    public static void move(GameObject gameObject, Vector3 to, float time)
    {
        if (gameObject == null) return;
        Add(gameObject, false, gameObject.transform.position, to, time);
    }

    /// <summary>Carries transform.eulerAngles to <paramref name="to"/> over <paramref name="time"/> seconds; a missing object makes no tween.</summary>
    public static void rotate(GameObject gameObject, Vector3 to, float time)
    {
        if (gameObject == null) return;
        Add(gameObject, true, gameObject.transform.eulerAngles, to, time);
    }

    #endregion

    #region Frames

    /// <summary>A new tween of the same kind on the same object replaces the running one.</summary>
    private static void Add(GameObject target, bool rotates, Vector3 from, Vector3 to, float time)
    {
        _tweens.RemoveAll(t => ReferenceEquals(t.Target, target) && t.Rotates == rotates);
        _tweens.Add(new Tween { Target = target, Rotates = rotates, From = from, To = to, Duration = time });
    }

    private static void Advance()
    {
        foreach (var tween in _tweens.ToArray())
        {
            if (tween.Target == null)
            {
                _tweens.Remove(tween);
                continue;
            }
            tween.Elapsed += Time.deltaTime;
            bool done = tween.Elapsed >= tween.Duration - Tolerance;
            float k = done ? 1f : tween.Elapsed / tween.Duration;
            Vector3 value = done ? tween.To : tween.From + (tween.To - tween.From) * k;
            if (tween.Rotates)
            {
                tween.Target.transform.eulerAngles = value;
            }
            else
            {
                tween.Target.transform.position = value;
            }
            if (done)
            {
                _tweens.Remove(tween);
            }
        }
    }

    #endregion
}
