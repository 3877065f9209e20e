// Stand-in for the Unity engine (UnityEngine), which no package registry serves.
// Written from this project's callers: the object model, component messages and destruction only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.m_Destroyed;
            bool bIsNull = b is null || b.m_Destroyed;
            if (aIsNull || bIsNull)
                return aIsNull && bIsNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && m_Destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys at once: OnDisable and OnDestroy are sent, then the object compares equal to null.</summary>
        public static void Destroy(Object obj)
        {
            // Unity delays the actual destruction until after the current Update loop. This stub
            // sends the messages and marks the objects destroyed during the call.
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                var tree = go.GetComponentsInChildren<Component>(true);
                foreach (var behaviour in tree.OfType<MonoBehaviour>())
                    behaviour.Refresh(false);
                foreach (var behaviour in tree.OfType<MonoBehaviour>().Where(x => x.m_Awoken))
                    EngineLoop.Send(behaviour, "OnDestroy");
                go.transform.Detach();
                foreach (var component in tree)
                {
                    GameObject.s_All.Remove(component.gameObject);
                    component.gameObject.m_Destroyed = true;
                    component.m_Destroyed = true;
                }
            }
            else if (obj is Component component && !(obj is Transform))
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviour.Refresh(false);
                    if (behaviour.m_Awoken)
                        EngineLoop.Send(behaviour, "OnDestroy");
                }
                component.gameObject.m_Components.Remove(component);
                component.m_Destroyed = true;
            }
        }

        /// <summary>Clones the hierarchy, copies the serialized fields (references into it point at the copies), then Awake/OnEnable.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(original, map);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map.Where(x => x.Key is Component).ToArray())
                CopySerializedFields((Component)pair.Key, (Component)pair.Value, map);
            clone.transform.Attach(parent);
            clone.Refresh();
            return clone;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name) { layer = original.layer };
            clone.m_ActiveSelf = original.m_ActiveSelf;
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (var component in original.m_Components.Where(x => !(x is Transform)))
                map[component] = clone.AddComponentSilently(component.GetType());
            foreach (Transform child in original.transform)
                CloneTree(child.gameObject, map).transform.Attach(clone.transform);
            return clone;
        }

        static void CopySerializedFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
                foreach (var field in fields)
                    field.SetValue(target, MapReference(field.GetValue(source), map));
            }
        }

        static object MapReference(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out var copy) ? copy : value;
            if (value is Object[] array)
            {
                var result = (Object[])Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    result[i] = (Object)MapReference(array[i], map);
                return result;
            }
            // Unity copies serialized values such as lists and serializable class instances. Here
            // the clone gets the same instance as the original, so a change through one shows in
            // both.
            return value;
        }

        public static T FindObjectOfType<T>() where T : Object
            => GameObject.s_All.Where(x => x.activeInHierarchy)
                         .SelectMany(x => x.GetComponents<T>())
                         .FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;

        /// <summary>Every object here is a UI object: its transform is a RectTransform.</summary>
        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform. This stub always adds a
            // RectTransform as the first component, which the transform property reads back.
            AddComponentSilently(typeof(RectTransform));
            s_All.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            m_ActiveSelf = value;
            Refresh();
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return GetComponents<T>().Concat(transform.Cast<Transform>().SelectMany(x => x.gameObject.GetComponentsInChildren<T>(includeInactive)))
                                     .ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)AddComponentSilently(typeof(T));
            if (component is MonoBehaviour behaviour)
                behaviour.Refresh(activeInHierarchy);
            return component;
        }

        internal Component AddComponentSilently(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            return component;
        }

        /// <summary>Sends Awake/OnEnable or OnDisable down the hierarchy where being active in it changed.</summary>
        internal void Refresh()
        {
            if (m_Destroyed)
                return;
            bool active = activeInHierarchy;
            foreach (var behaviour in m_Components.OfType<MonoBehaviour>().ToArray())
                behaviour.Refresh(active);
            foreach (var child in transform.Cast<Transform>().ToArray())
                child.gameObject.Refresh();
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public T GetComponentInParent<T>()
        {
            // Unity's GetComponentInParent skips inactive objects by default. This stub also
            // returns components found on inactive objects.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Enabled;
        internal bool m_Started;

        internal void Refresh(bool active)
        {
            if (active && !m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Send(this, "Awake");
            }
            if (active && !m_Enabled && !m_Destroyed)
            {
                m_Enabled = true;
                EngineLoop.Send(this, "OnEnable");
            }
            else if (!active && m_Enabled)
            {
                m_Enabled = false;
                EngineLoop.Send(this, "OnDisable");
            }
        }
    }

    /// <summary>
    /// The host's part of the player loop: one RunFrame call stands for a frame.
    /// Not Unity's API; the host program (a test or the example) calls it.
    /// </summary>
    public static class EngineLoop
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly MainThreadContext s_MainThread = new MainThreadContext();

        /// <summary>The main thread's context, as Unity sets one: what is posted to it runs in the next RunFrame. The host installs it on its thread. Not Unity's API.</summary>
        public static SynchronizationContext MainThread => s_MainThread;

        /// <summary>Start for components not yet started, the work posted to MainThread, LateUpdate, the layout pass, then the next frame count.</summary>
        public static void RunFrame()
        {
            // Unlike Unity's player loop, no Update or FixedUpdate is sent. A frame here sends
            // only Start and LateUpdate and runs the posted work.
            foreach (var behaviour in LiveBehaviours().Where(x => !x.m_Started).ToArray())
            {
                if (!behaviour.m_Enabled || behaviour.m_Destroyed)
                    continue;
                behaviour.m_Started = true;
                Send(behaviour, "Start");
            }
            s_MainThread.RunPosted();
            foreach (var behaviour in LiveBehaviours().ToArray())
            {
                if (behaviour.m_Enabled && !behaviour.m_Destroyed)
                    Send(behaviour, "LateUpdate");
            }
            UI.LayoutGroup.RunLayoutPass();
            Time.frameCount++;
        }

        /// <summary>Unloads the scene: destroys every object.</summary>
        public static void DestroyAll()
        {
            foreach (var root in GameObject.s_All.Where(x => x.transform.parent == null).ToArray())
                Object.Destroy(root);
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
            => GameObject.s_All.SelectMany(x => x.m_Components.OfType<MonoBehaviour>());

        /// <summary>Calls the message by name on the class or its bases, private or not; exceptions go to the caller.</summary>
        internal static void Send(MonoBehaviour target, string message)
        {
            var key = (target.GetType(), message);
            if (!s_Messages.TryGetValue(key, out var method))
            {
                for (var type = target.GetType(); type != null && method == null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Messages[key] = method;
            }
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                // In Unity, an exception thrown in a message is logged and the loop goes on. Here
                // it reaches the caller of RunFrame, SetActive, Destroy or Instantiate.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => m_Posted.Enqueue((d, state));

            /// <summary>Runs what was posted before this frame; what that posts waits for the next one.</summary>
            public void RunPosted()
            {
                for (var count = m_Posted.Count; count > 0 && m_Posted.TryDequeue(out var posted); count--)
                    posted.Item1(posted.Item2);
            }
        }
    }
}
