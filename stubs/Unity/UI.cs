// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events, Canvas and RectTransform):
// Graphic, Image, Button, Slider. Not Unity's code; written from the scripts' calls. Nothing is
// drawn and there is no layout: the components keep the values the scripts and the host set.

using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>The root a UI is drawn in; disabled, its UI is hidden (here: only the flag).</summary>
    public sealed class Canvas : Behaviour
    {
    }

    /// <summary>The transform of a UI object; it takes the place of the object's Transform.</summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>Unity recomputes the rectangle layout here; without layout there is nothing to do.</summary>
        public void ForceUpdateRectTransforms()
        {
        }
    }
}

namespace UnityEngine.Events
{
    /// <summary>A callback without arguments.</summary>
    public delegate void UnityAction();

    /// <summary>A list of callbacks run in the order they were added; a copied object gets its own.</summary>
    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        /// <summary>Runs every listener (host side: what a click does).</summary>
        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A drawn UI element with a colour.</summary>
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    /// <summary>Shows a sprite, possibly partly filled.</summary>
    public class Image : Graphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        /// <summary>The filled part, clamped to [0, 1].</summary>
        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }
    }

    /// <summary>A clickable button; the host clicks it with onClick.Invoke().</summary>
    public class Button : MonoBehaviour
    {
        /// <summary>The event a click raises.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    /// <summary>A slider; its value is what the host or the scripts set (no range clamping).</summary>
    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }
}
