// Stand-in for the Unity engine's UI components and events: they keep their values and fire
// their events when a value changes or a button is pressed. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color { get; set; } = Color.white; }
    public class Image : Graphic { public Sprite sprite { get; set; } }
    public class Text : Graphic { public string text { get; set; } = ""; }

    public class Selectable : Behaviour
    {
        /// <summary>
        /// Does nothing in this stub. Unity's Select makes this the event system's current
        /// selection.
        /// </summary>
        public void Select() { }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        bool on = true;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();
        public bool isOn
        {
            get => on;
            set { if (on != value) { on = value; onValueChanged.Invoke(value); } }
        }
    }

    public class Slider : Selectable
    {
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
        public float value
        {
            get => current;
            set
            {
                float v = Math.Max(minValue, Math.Min(maxValue, value));
                if (wholeNumbers) v = (float)Math.Round(v);
                if (v != current) { current = v; onValueChanged.Invoke(v); }
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }
        string current = "";
        public ContentType contentType { get; set; }
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit { get; } = new UnityEvent<string>();
        public string text
        {
            get => current;
            set { value = value ?? ""; if (current != value) { current = value; onValueChanged.Invoke(value); } }
        }
    }
}
