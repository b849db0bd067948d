// Stand-in for the Unity engine and its UI package: a plain tree of objects and components. Layout,
// masking and drawing are rendering, which it leaves out: it keeps the values set and draws nothing.
using UnityEngine.Events;

namespace UnityEngine
{
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    }

    public record struct Vector3(float x, float y, float z);

    /// <summary>
    /// As a record struct, Color prints as "Color { r = 1, ... }", whereas Unity prints
    /// "RGBA(1.000, ...)".
    /// </summary>
    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new(1, 1, 1, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f, 1);
        public static Color green => new(0, 1, 0, 1);
        public static Color cyan => new(0, 1, 1, 1);
    }

    public record RectOffset(int left, int right, int top, int bottom);

    public static class Application
    {
        /// <summary>A player quits at the end of the frame; the stand-in has no frames, so nothing ends here.</summary>
        public static void Quit() { }
    }

    public class Object
    {
        /// <summary>Copies a whole hierarchy with its components.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, whereas Unity's Instantiate appends "(Clone)".
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach (var component in original.components)
                copy.Add(component.Copy());
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.children = new();
            copy.transform.SetParent(null);
            foreach (var child in original.transform.children)
                Instantiate(child.gameObject).transform.SetParent(copy.transform, false);
            return copy;
        }

        public static void DestroyImmediate(GameObject obj)
        {
            // Here the object is only detached and forgotten by Find; unlike Unity, references to
            // it do not start comparing equal to null.
            obj.transform.SetParent(null);
            GameObject.all.Remove(obj);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();

        public string name;
        public Transform transform;
        public bool activeSelf { get; internal set; } = true;

        /// <summary>Creates an object with the components of the given types; a RectTransform takes the place of its Transform.</summary>
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Add(transform);
            foreach (var type in componentTypes.Where(t => t != typeof(RectTransform)))
                Add((Component)Activator.CreateInstance(type));
            all.Add(this);
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        /// <summary>Finds a root object by its name, or an object by its path from a root, such as "MainMenu/Home".</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/', 2);
            Transform root = all.FirstOrDefault(g => g.transform.parent == null && g.name == path[0])?.transform;
            return (path.Length == 1 ? root : root?.Find(path[1]))?.gameObject;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal List<Transform> children = new();

        public Transform parent { get; private set; }
        public Vector3 position, localPosition;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored, so no position is recalculated, unlike Unity.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        /// <summary>Finds a descendant by its name, or by a path such as "Home/Bank".</summary>
        public Transform Find(string name) =>
            name.Split('/').Aggregate(this, (t, part) => t?.children.FirstOrDefault(c => c.gameObject.name == part));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }
}

namespace UnityEngine.Events
{
    public class UnityAction
    {
        readonly Action action;

        public UnityAction(Action action) => this.action = action;

        public static implicit operator UnityAction(Action action) => new(action);

        public void Invoke() => action();
    }

    public class UnityAction<T0>
    {
        readonly Action<T0> action;

        public UnityAction(Action<T0> action) => this.action = action;

        public static implicit operator UnityAction<T0>(Action<T0> action) => new(action);

        public void Invoke(T0 arg0) => action(arg0);
    }

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke() => listeners.ForEach(call => call.Invoke());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0) => listeners.ForEach(call => call.Invoke(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
        /// <summary>
        /// Both flags start false here, while Unity starts raycastTarget and maskable as true.
        /// </summary>
        public bool maskable, raycastTarget;

        public void RecalculateMasking() { }
    }

    public class Image : Graphic
    {
        public enum Type { Sliced }

        public Type type;
        public bool preserveAspect;
    }

    public class Selectable : Component
    {
        /// <summary>
        /// Starts false here; Unity's Selectable starts interactable.
        /// </summary>
        public bool interactable;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public Graphic graphic;
        public ToggleEvent onValueChanged = new();

        /// <summary>Raises onValueChanged when the value changes.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : Component
    {
        public enum MovementType { Clamped }

        public bool horizontal, vertical;
        public MovementType movementType;
        public float scrollSensitivity;
        public RectTransform viewport, content;
    }

    public class VerticalLayoutGroup : Component
    {
        public bool childForceExpandHeight, childForceExpandWidth, childControlHeight;
        public float spacing;
        public RectOffset padding;
    }

    public class ContentSizeFitter : Component
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode verticalFit, horizontalFit;
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
