// Stand-in for the Unity engine: GameObject, its active state and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        private readonly Transform m_transform;
        private bool m_active = true;
        internal bool m_isAsset;

        /// <summary>
        /// These are plain fields with no checks, while Unity's layer setter rejects values outside
        /// 0 to 31 with an error and its tag setter throws when the tag is not defined.
        /// </summary>
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool active, bool raw)
        {
            this.name = name;
            m_active = active;
            m_transform = new Transform();
            m_transform.Attach(this);
            ComponentList.Add(m_transform);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.parent)
                {
                    GameObject go = t.gameObject;
                    if (!go.m_active || go.m_isAsset)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_active == value)
            {
                return;
            }
            if (!value)
            {
                bool was = activeInHierarchy;
                if (was)
                {
                    DisableTree();
                }
                m_active = false;
                return;
            }
            m_active = true;
            WakeTree();
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        // Awake (and OnEnable) for every behaviour in the subtree that is now active in the hierarchy.
        internal void WakeTree()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            WakeActive();
        }

        private void WakeActive()
        {
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_destroyed && b.gameObject == this)
                {
                    b.Wake();
                }
            }
            foreach (Transform child in m_transform.ChildArray())
            {
                if (child.gameObject.m_active && !child.m_destroyed)
                {
                    child.gameObject.WakeActive();
                }
            }
        }

        private void DisableTree()
        {
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    b.Sleep();
                }
            }
            foreach (Transform child in m_transform.ChildArray())
            {
                if (child.gameObject.m_active)
                {
                    child.gameObject.DisableTree();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentRaw(componentType);
            if (c is MonoBehaviour b && activeInHierarchy)
            {
                b.Wake();
            }
            return c;
        }

        /// <summary>
        /// Adds only the requested type, while Unity also adds the components that a
        /// RequireComponent attribute on that type names.
        /// </summary>
        internal Component AddComponentRaw(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            ComponentList.Add(c);
            if (c is MonoBehaviour b)
            {
                StandIn.Register(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in ComponentList)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            Collect(list, false, false);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                Collect(list, true, includeInactive);
            }
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        private void Collect<T>(List<T> list, bool children, bool includeInactive)
        {
            foreach (Component c in ComponentList)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            if (!children)
            {
                return;
            }
            foreach (Transform child in m_transform.ChildArray())
            {
                if (includeInactive || child.gameObject.m_active)
                {
                    child.gameObject.Collect(list, true, includeInactive);
                }
            }
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            m_transform.SetParentRaw(null);
            DestroyTree();
        }

        private void DestroyTree()
        {
            bool active = activeInHierarchy;
            foreach (Component c in ComponentList.ToArray())
            {
                if (c is MonoBehaviour b)
                {
                    if (active)
                    {
                        b.Sleep();
                    }
                    b.CallDestroy();
                }
            }
            foreach (Transform child in m_transform.ChildArray())
            {
                child.gameObject.DestroyTree();
            }
            foreach (Component c in ComponentList)
            {
                c.m_destroyed = true;
            }
            m_destroyed = true;
        }
    }
}
