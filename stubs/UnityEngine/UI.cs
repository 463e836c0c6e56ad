// Stand-in for UnityEngine.UI: Text, Image, Button, InputField and Outline as plain components; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Text derives straight from Behaviour here, while in Unity it derives from MonoBehaviour
    /// through Graphic.
    /// </summary>
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1);
    }

    public class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Outline : Behaviour { }

    public class InputField : Behaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> calls = new List<Action>();
            public void AddListener(Action call) => calls.Add(call);
            public void Invoke() { foreach (Action call in calls.ToArray()) call(); }
        }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }
}
