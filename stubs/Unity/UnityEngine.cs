// Stand-in for the Unity engine's core (UnityEngine): objects and their destruction, the GameObject /
// Component / RectTransform tree, time, the cursor, and the engine's frame step that a host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new List<Object>();
        private static readonly List<Object> Doomed = new List<Object>();
        private bool _destroyed;

        public Object() : this(IntPtr.Zero) { }

        public Object(IntPtr pointer) : base(pointer)
        {
            Live.Add(this);
        }

        public virtual string name { get; set; }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !Doomed.Contains(obj))
            {
                Doomed.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        internal static void DestroyDoomed()
        {
            Object[] doomed = Doomed.ToArray();
            Doomed.Clear();
            foreach (Object obj in doomed)
            {
                DestroyImmediate(obj);
            }
        }

        /// <summary>Active objects only: components on active objects, and behaviours that are enabled.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().Where(o => o is GameObject go ? go.activeInHierarchy
                : !(o is Component c) || (c is Behaviour b ? b.isActiveAndEnabled : c.gameObject.activeInHierarchy)).ToArray();
        }

        /// <summary>A destroyed object equals null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, active or not, assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Each new object gets a RectTransform here, while in Unity a new GameObject starts
            // with a plain Transform and gets a RectTransform only when one is added, for example
            // by a UI component.
            Attach(new RectTransform());
        }

        public Transform transform => (Transform)Components[0];

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _active = value;
        }

        /// <summary>
        /// Every transform here is a RectTransform, so asking for one returns it. A type with no
        /// parameterless constructor is built through its IntPtr constructor, as interop types are.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            if (transform is T existing)
            {
                return existing;
            }

            Type type = typeof(T);
            object component = type.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(type)
                : Activator.CreateInstance(type, IntPtr.Zero);
            return (T)Attach((Component)component);
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in Components)
            {
                if (component is T match)
                {
                    return match;
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            transform.SetParent(null, false);
            foreach (Component component in Components.ToArray())
            {
                component.DestroyNow();
            }
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public Component() { }

        public Component(IntPtr pointer) : base(pointer) { }

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        /// <summary>A component's name is its object's.</summary>
        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>This object and its descendants, depth first; inactive ones only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform transform, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !transform.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(transform.gameObject.Components.OfType<T>());
            foreach (Transform child in transform.Children)
            {
                Collect(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform transform = this.transform; transform != null; transform = transform.parent)
            {
                T found = transform.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal override void DestroyNow()
        {
            // A transform goes only with its object.
            if (!(this is Transform))
            {
                gameObject.Components.Remove(this);
            }
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public Behaviour() { }

        public Behaviour(IntPtr pointer) : base(pointer) { }

        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }

        public MonoBehaviour(IntPtr pointer) : base(pointer) { }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        /// <summary>
        /// worldPositionStays is ignored and the local position and scale never change, while
        /// Unity, when it is true, adjusts the local values so that the world position, rotation
        /// and scale stay the same.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.Children.Remove(this);
            this.parent = parent;
            parent?.Children.Add(this);
        }

        /// <summary>The direct child of that name.</summary>
        public Transform Find(string name) => Children.FirstOrDefault(child => child.name == name);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        /// <summary>The lower-left corner's distance from the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        /// <summary>The upper-right corner's distance from the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        /// <summary>The rectangle in its own space: the anchors' share of the parent's size plus sizeDelta, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : Vector2.zero;
                Vector2 size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor { get; set; } = 1f;

        /// <summary>The outermost canvas above this one, or this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform transform = this.transform.parent; transform != null; transform = transform.parent)
                {
                    root = transform.GetComponent<Canvas>() ?? root;
                }
                return root;
            }
        }
    }

    public sealed class Camera : Behaviour { }

    public class Sprite : Object { }

    public class Material : Object { }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Places the rect on screen through its anchors, pivot, position, size and scale up to its root
        /// canvas, whose lower-left corner is the screen's and whose units are scaled by its scale factor.
        /// The camera is not needed for that.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // The camera is ignored and rotation is not applied. Unity uses the camera for
            // canvases rendered through one or placed in world space, and takes null only for
            // screen space overlay.
            Rect own = rect.rect;
            Vector2 min = new Vector2(own.x, own.y);
            Vector2 max = new Vector2(own.x + own.width, own.y + own.height);
            RectTransform transform = rect;
            while (!(transform.GetComponent<Canvas>() is Canvas canvas && canvas.rootCanvas == canvas) && transform.parent is RectTransform parent)
            {
                Rect area = parent.rect;
                Vector2 anchor = transform.anchorMin + Vector2.Scale(transform.anchorMax - transform.anchorMin, transform.pivot);
                Vector2 position = new Vector2(area.x, area.y) + Vector2.Scale(new Vector2(area.width, area.height), anchor) + transform.anchoredPosition;
                Vector2 scale = new Vector2(transform.localScale.x, transform.localScale.y);
                min = position + Vector2.Scale(min, scale);
                max = position + Vector2.Scale(max, scale);
                transform = parent;
            }

            Rect top = transform.rect;
            float factor = transform.GetComponent<Canvas>()?.scaleFactor ?? 1f;
            Vector2 origin = new Vector2(top.x, top.y);
            Vector2 low = (min - origin) * factor;
            Vector2 high = (max - origin) * factor;
            return screenPoint.x >= Math.Min(low.x, high.x) && screenPoint.x <= Math.Max(low.x, high.x)
                && screenPoint.y >= Math.Min(low.y, high.y) && screenPoint.y <= Math.Max(low.y, high.y);
        }
    }

    /// <summary>The engine's part, for a host: one frame at a time.</summary>
    public static class Engine
    {
        private static readonly Dictionary<Type, MethodInfo> Updates = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Advances the time, calls Update on each active and enabled MonoBehaviour that has one, lays out
        /// the content-sized grids as a canvas update does, then destroys what was marked for this frame.
        /// An exception in an Update is written out and the frame goes on, as Unity logs it.
        /// </summary>
        public static void Frame(float seconds = 1f / 60f)
        {
            Time.unscaledTime += seconds;
            foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
            {
                // Only Update is looked up, so Awake, Start, OnEnable and Unity's other messages
                // are never called here, while Unity calls Awake and OnEnable when a behaviour is
                // created or enabled, and Start before its first Update.
                MethodInfo update = UpdateOf(behaviour.GetType());
                if (update != null && behaviour != null && behaviour.isActiveAndEnabled)
                {
                    try { update.Invoke(behaviour, null); }
                    catch (TargetInvocationException ex) { Console.WriteLine(ex.InnerException); }
                }
            }

            // Every active rect is laid out on every frame, while Unity rebuilds only the layouts
            // that have been marked dirty, during the canvas update before rendering.
            foreach (RectTransform rect in Object.Live.OfType<RectTransform>().ToArray())
            {
                if (rect != null && rect.gameObject.activeInHierarchy)
                {
                    UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
                }
            }

            Object.DestroyDoomed();
            InputSystem.Mouse.current?.EndFrame();
        }

        private static MethodInfo UpdateOf(Type type)
        {
            if (!Updates.TryGetValue(type, out MethodInfo update))
            {
                for (Type t = type; update == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    update = t.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                Updates[type] = update;
            }
            return update;
        }
    }
}
