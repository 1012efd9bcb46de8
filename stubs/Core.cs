// Stand-in for Unity's object model: objects with Unity's null, game objects, components,
// MonoBehaviours with coroutines, transforms, and Instantiate's clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object is false and equal to null, as in Unity.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(source, parent, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            Engine.Wake(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var st = source.transform;
            var go = new GameObject(source.name, st is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.activeSelf = source.activeSelf;
            var t = go.transform;
            t.Reparent(parent);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (t is RectTransform rt)
            {
                rt.sizeDelta = ((RectTransform)st).sizeDelta;
            }
            map[source] = go;
            map[st] = t;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (var child in st.children)
            {
                CopyTree(child.gameObject, t, map);
            }
            return go;
        }

        // Copies what Unity serializes: public fields and [SerializeField] ones, links into the
        // clone pointing at the clone's parts.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) || f.IsDefined(typeof(SerializeField)))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++)
                    {
                        copy.SetValue(Remap(a.GetValue(i), map), i);
                    }
                    return copy;
                // A UnityEvent comes back as a new, empty event, so no listener carries over;
                // Unity copies the listeners set in the inspector.
                case UnityEventBase e:
                    return Activator.CreateInstance(e.GetType());
                // A [Serializable] object is copied one level deep, so references inside it stay
                // shared by the original and the clone. Unity copies the serialized data all the
                // way down.
                case object o when o.GetType().IsDefined(typeof(SerializableAttribute)):
                    return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
            }
            return value;
        }

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.kept = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.roots.Add(this);
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            activeSelf = value;
            if (value)
            {
                Engine.Wake(this);
            }
            else
            {
                // Coroutines stop when their object is deactivated.
                foreach (var mb in GetComponentsInChildren<MonoBehaviour>())
                {
                    mb.coroutines.Clear();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy)
            {
                Engine.Wake(this);
            }
            return c;
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
            }
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        internal IEnumerable<T> GetComponentsInChildren<T>(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (var c in components.OfType<T>())
            {
                yield return c;
            }
            foreach (var child in transform.children.ToList())
            {
                foreach (var c in child.gameObject.GetComponentsInChildren<T>(includeInactive))
                {
                    yield return c;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        // Runs to its first yield at once, as in Unity.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object, where Unity refuses with an error.
            var c = new Coroutine { routine = routine };
            coroutines.Add(c);
            Engine.StepCoroutine(this, c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal double wakeTime;
        internal int frame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentField;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentField;
            set
            {
                // World position and rotation are kept, but localScale is not adjusted, so the
                // world scale changes under a scaled parent. Unity's setter also corrects the
                // local scale.
                var p = position;
                var r = rotation;
                Reparent(value);
                position = p;
                rotation = r;
                Engine.Wake(gameObject);
            }
        }

        internal void Reparent(Transform value)
        {
            if (parentField == null)
            {
                Engine.roots.Remove(gameObject);
            }
            else
            {
                parentField.children.Remove(this);
            }
            parentField = value;
            if (value == null)
            {
                Engine.roots.Add(gameObject);
            }
            else
            {
                value.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;

        public void SetSiblingIndex(int index)
        {
            // An index past the last sibling throws here, and a root object, whose parent is null,
            // fails. Unity clamps the index and also orders root objects.
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                var v = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                var s = parent.lossyScale;
                localPosition = new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        // Anchors sit at the parent's centre, so the anchored position is the local one.
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}

namespace UnityEngine.Serialization
{
    // ItemNew imports this namespace; Unity keeps the renamed-field attribute here.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
    }
}
