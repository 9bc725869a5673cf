// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects add themselves to the Engine lists when they are made. Destroy only queues them in
    /// Engine.toDestroy. DestroyNow later sends OnDisable and OnDestroy, marks them destroyed so
    /// that == null and the bool conversion treat them as gone, and unlinks them. Ready tells
    /// whether a coroutine may step again. Cloner builds the copied tree first, then fills in its
    /// fields with references remapped to the copy, and activates it last.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class HideInInspector : Attribute { }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        internal bool kept;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public static Object Instantiate(Object original)
        {
            if (original is TextAsset text) {
                return new TextAsset(text.text) { name = text.name + "(Clone)" };
            }
            var go = original is Component c ? c.gameObject : (GameObject)original;
            var copy = Cloner.Clone(go, go.transform.position, go.transform.rotation);
            return original is Component oc ? copy.GetComponent(oc.GetType()) : copy;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var go = original is Component c ? c.gameObject : (GameObject)original;
            var copy = Cloner.Clone(go, position, rotation);
            return original is Component oc ? copy.GetComponent(oc.GetType()) : copy;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) {
                Engine.toDestroy.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            // Any object in a hierarchy marks its root as kept, whereas Unity accepts only root
            // objects or their components and warns about the rest.
            var go = obj is Component c ? c.gameObject : obj as GameObject;
            if (go != null) {
                go.transform.root.gameObject.kept = true;
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public int layer;

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)AddRaw(typeof(Transform));
            foreach (var t in types) {
                AddComponent(t);
            }
        }

        // Made by the copier: no Transform beyond the one given, no messages yet.
        internal GameObject(string name, bool active, Type transformType)
        {
            this.name = name;
            this.active = active;
            Engine.objects.Add(this);
            transform = (Transform)AddRaw(transformType);
        }

        internal Component AddRaw(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // As the serializer does, a serialized event field is never null.
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null) {
                    f.SetValue(component, Activator.CreateInstance(f.FieldType));
                }
            }
            components.Add(component);
            if (component is MonoBehaviour mb) {
                Engine.behaviours.Add(mb);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) {
                    var old = transform;
                    var rect = (RectTransform)Activator.CreateInstance(type, true);
                    rect.gameObject = this;
                    rect.CopyPose(old);
                    // The new transform takes the old one's place in the hierarchy.
                    rect.parentTransform = old.parentTransform;
                    if (old.parentTransform != null) {
                        old.parentTransform.children[old.GetSiblingIndex()] = rect;
                    }
                    rect.children.AddRange(old.children);
                    rect.children.ForEach(child => child.parentTransform = rect);
                    components[components.IndexOf(old)] = rect;
                    transform = rect;
                }
                return transform;
            }
            if (type.Namespace == "UnityEngine.UI") {
                AddComponent(typeof(RectTransform));
            }
            var component = AddRaw(type);
            if (activeInHierarchy) {
                Engine.Activate(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) {
                if (c is T t && !c.destroyed) {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            if (value == active) {
                return;
            }
            bool was = activeInHierarchy;
            if (!value) {
                if (was) {
                    Engine.Deactivate(this);
                }
                active = false;
            }
            else {
                active = true;
                if (activeInHierarchy) {
                    Engine.ActivateTree(this);
                }
            }
        }

        public static GameObject Find(string name)
        {
            // Only the exact names of active objects match; a path with slashes, which Unity's
            // Find walks, finds nothing here unless some object carries that literal name.
            return Engine.objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        internal override void DestroyNow()
        {
            if (destroyed) {
                return;
            }
            if (activeInHierarchy) {
                Engine.Deactivate(this);
            }
            foreach (Transform child in transform.children.ToArray()) {
                child.gameObject.DestroyNow();
            }
            foreach (var c in components) {
                if (c is MonoBehaviour mb && mb.awoken) {
                    Engine.Send(mb, "OnDestroy");
                }
                c.destroyed = true;
            }
            // Marked first, so leaving an inactive parent does not wake it (or its children) up.
            destroyed = true;
            transform.SetParent(null, false);
            Engine.objects.Remove(this);
            Engine.behaviours.RemoveAll(b => b.gameObject == null);
        }
    }

    public class Component : Object
    {
        GameObject owner;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        // Called when the component's object becomes active in the hierarchy.
        internal virtual void Activated() { }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        internal override void DestroyNow()
        {
            if (this is MonoBehaviour mb && mb.awoken) {
                if (mb.isActiveAndEnabled) {
                    Engine.Send(mb, "OnDisable");
                }
                Engine.Send(mb, "OnDestroy");
            }
            destroyed = true;
            owner.components.Remove(this);
            Engine.behaviours.Remove(this as MonoBehaviour);
            Engine.coroutines.RemoveAll(co => co.owner == this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set {
                if (value == enabledFlag) {
                    return;
                }
                enabledFlag = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) {
                    if (value) {
                        Engine.Send(mb, "OnEnable");
                    }
                    else {
                        Engine.Send(mb, "OnDisable");
                    }
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal object waitingFor;

        // Runs the iterator up to its next yield and records what it waits for.
        internal void Step()
        {
            if (!routine.MoveNext()) {
                done = true;
                Engine.coroutines.Remove(this);
                return;
            }
            var current = routine.Current;
            waitingFor = null;
            resumeTime = 0;
            resumeFrame = Engine.frame + 1;
            if (current is WaitForSeconds wait) {
                resumeTime = Time.time + wait.seconds;
            }
            else if (current is IEnumerator nested) {
                waitingFor = owner.StartCoroutine(nested);
            }
            else if (current is Coroutine || current is AsyncOperation) {
                waitingFor = current;
            }
        }

        internal bool Ready()
        {
            if (Engine.frame < resumeFrame || Time.time < resumeTime) {
                return false;
            }
            if (waitingFor is Coroutine c) {
                return c.done;
            }
            if (waitingFor is AsyncOperation op) {
                return op.isDone;
            }
            return true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Engine.FindMessage(GetType(), methodName);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.coroutines.RemoveAll(co => co.routine == routine);
        }

        public void StopAllCoroutines()
        {
            Engine.coroutines.RemoveAll(co => co.owner == this);
        }
    }

    // Copies a hierarchy as the engine's serializer does (see engine.md, "Instantiate").
    static class Cloner
    {
        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            copy.transform.localScale = original.transform.lossyScale;
            foreach (var pair in map) {
                if (pair.Key is Component from) {
                    CopyFields(from, pair.Value, from.GetType(), map);
                }
            }
            if (copy.activeInHierarchy) {
                Engine.ActivateTree(copy);
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.activeSelf, original.transform.GetType());
            copy.layer = original.layer;
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.CopyPose(original.transform);
            foreach (var c in original.components) {
                if (!(c is Transform)) {
                    map[c] = copy.AddRaw(c.GetType());
                }
            }
            foreach (Transform child in original.transform.children) {
                var childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            // The game's fields are copied as the serializer does; a stand-in type keeps all of its state.
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                if (typeof(Transform).IsAssignableFrom(t)) {
                    continue;
                }
                bool engine = t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t != typeof(MonoBehaviour);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (engine || serialized && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)) {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        static bool Serializable(Type type)
        {
            if (type.IsArray) {
                return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && Serializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                return Serializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.Namespace == "UnityEngine" || type.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) {
                return value;
            }
            if (value is Object o) {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            if (value is Delegate) {
                return value;
            }
            if (value is Events.UnityEventBase) {
                // A copied event starts with no listeners, whereas Unity's Instantiate keeps the
                // persistent listeners set in the editor.
                return Activator.CreateInstance(value.GetType());
            }
            if (value is Array array) {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            if (value is IList list) {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) {
                    result.Add(CopyValue(item, map));
                }
                return result;
            }
            var type = value.GetType();
            var copy = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
            CopyFields(value, copy, type, map);
            return copy;
        }
    }
}
