// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// coroutines): a plain host for the scripts, driven by UnityEngine.SceneManagement.SceneLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        string m_name = "";
        internal bool m_destroyed;
        public HideFlags hideFlags;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object && this == (Object)o || o == null && IsNull(this); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>Copies this object; a GameObject is copied with its children and components.</summary>
        protected virtual Object Copy() { var o = (Object)MemberwiseClone(); o.m_destroyed = false; return o; }

        public static T Instantiate<T>(T original) where T : Object
        {
            T copy = (T)original.Copy();
            if (!(copy is GameObject)) copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) SceneLoop.pendingDestroy.Add(obj);
        }
        internal virtual void DestroyNow() { m_destroyed = true; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool m_active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.m_gameObject = this;
            components.Add(t);
            SceneLoop.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public bool active { get { return activeSelf; } set { SetActive(value); } }
        public string tag = "Untagged";

        public void SetActive(bool value)
        {
            m_active = value;
            if (activeInHierarchy) SceneLoop.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            components.Add(c);
            SceneLoop.behaviours.Add(c);
            if (activeInHierarchy) SceneLoop.Awake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_destroyed);
        }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            var c = GetComponent<T>();
            if (c != null && (object)c as Component) return c;
            foreach (Transform child in transform)
            {
                c = child.gameObject.GetComponentInChildren<T>();
                if (c != null && (object)c as Component) return c;
            }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>(GetComponents<T>());
            foreach (Transform child in transform) list.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return list.ToArray();
        }

        /// <summary>An active object by name, or by a path of names from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            foreach (var go in SceneLoop.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go.name == name) return go;
                if (name.Contains("/") && go.transform.parent == null && name.StartsWith(go.name + "/"))
                {
                    var t = go.transform.Find(name.Substring(go.name.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            }
            return null;
        }

        protected override Object Copy()
        {
            var copy = new GameObject(name + "(Clone)");
            copy.m_active = m_active;
            CopyInto(copy);
            return copy;
        }

        void CopyInto(GameObject copy)
        {
            var t = copy.transform;
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
            foreach (var c in components.Skip(1))
            {
                var cc = c.CloneFor(copy);
                copy.components.Add(cc);
                SceneLoop.behaviours.Add(cc);
            }
            foreach (Transform child in transform)
            {
                var cg = new GameObject(child.gameObject.name);
                cg.m_active = child.gameObject.m_active;
                cg.transform.SetParent(t, false);
                child.gameObject.CopyInto(cg);
            }
            if (copy.activeInHierarchy) SceneLoop.AwakeTree(copy);
        }

        internal override void DestroyNow()
        {
            foreach (Transform child in transform) child.gameObject.DestroyNow();
            foreach (var c in components) c.m_destroyed = true;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            SceneLoop.objects.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }

        internal virtual Component CloneFor(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.m_gameObject = owner;
            c.m_destroyed = false;
            return c;
        }
        protected override Object Copy() { return Instantiate(gameObject).GetComponent(GetType()); }
        internal override void DestroyNow()
        {
            base.DestroyNow();
            m_gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal int resumeFrame;
        internal bool atEndOfFrame;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public static void print(object message) { Debug.Log(message); }

        /// <summary>Runs the routine to its first yield at once; SceneLoop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            SceneLoop.Step(co);
            if (!co.done) SceneLoop.coroutines.Add(co);
            return co;
        }

        internal override Component CloneFor(GameObject owner)
        {
            var c = (MonoBehaviour)base.CloneFor(owner);
            c.awoken = c.started = false;
            return c;
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Finds a message method by name, private ones and those of base classes too.</summary>
        internal static MethodInfo FindMessage(Type type, string message)
        {
            var key = new KeyValuePair<Type, string>(type, message);
            MethodInfo m;
            if (messages.TryGetValue(key, out m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == 0);
            }
            messages[key] = m;
            return m;
        }
    }
}
