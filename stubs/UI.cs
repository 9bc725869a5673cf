// Stand-in for the engine's UI and event types: Text, Image, Button, GridLayoutGroup, UnityEvent, EventSystem.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToArray()) {
                call(arg0);
            }
        }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        readonly List<UnityAction<T0, T1>> listeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var call in listeners.ToArray()) {
                call(arg0, arg1);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    // The scenes have no event system, so nothing is ever over a UI object.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public bool IsPointerOverGameObject(int pointerId = -1)
        {
            return false;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasRenderer
    {
        public float alpha = 1f;

        public void SetAlpha(float value)
        {
            alpha = value;
        }
    }

    public class Graphic : Behaviour
    {
        static readonly Material defaultMaterial = new Material("Default UI Material");
        Material assigned;

        public Color color = Color.white;
        public CanvasRenderer canvasRenderer = new CanvasRenderer();

        public Material material { get { return assigned ?? defaultMaterial; } set { assigned = value; } }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            // Sets the alpha at once and ignores duration and ignoreTimeScale, while Unity fades
            // the alpha over the duration.
            canvasRenderer.alpha = alpha;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class GridLayoutGroup : Behaviour
    {
    }
}
