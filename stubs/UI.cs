// Stand-in for the game engine's UI module (UnityEngine.UI, .EventSystems, .Events): buttons,
// images, texts and input fields hold their state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        // Each listener runs guarded, as the engine's event system does.
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                Engine.Guard(() => call());
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    // src/ opens this namespace and calls nothing in it; this keeps the namespace in being.
    internal static class Placeholder
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
        public float fillAmount = 1;

        // Nothing to size without a renderer.
        public void SetNativeSize()
        {
        }
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
        public Font font;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }
}
