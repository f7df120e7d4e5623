// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject m_gameObject;

        internal void Attach(GameObject go)
        {
            m_gameObject = go;
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        /// <summary>
        /// Only compares the strings, while Unity reports an error when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return m_gameObject.tag == tag;
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_gameObject.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_gameObject.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return m_gameObject.GetComponentInParent<T>(includeInactive);
        }

        internal override void DestroyNow()
        {
            if (this is Transform)
            {
                throw new InvalidOperationException("Destroying the transform component is not permitted.");
            }
            if (this is MonoBehaviour b)
            {
                b.Sleep();
                b.CallDestroy();
            }
            if (m_gameObject != null)
            {
                m_gameObject.ComponentList.Remove(this);
            }
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour b)
                {
                    b.EnabledChanged();
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal float WaitUntil;
        internal Coroutine WaitFor;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableCalled;
        internal int m_order;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            StandIn.StartRoutine(c);
            return c;
        }

        public void Invoke(string methodName, float time)
        {
            StandIn.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            StandIn.AddInvoke(this, methodName, time, repeatRate);
        }

        internal void Wake()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                StandIn.Call(this, "Awake");
                if (m_destroyed || !gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (enabled && !m_enableCalled)
            {
                m_enableCalled = true;
                StandIn.Call(this, "OnEnable");
            }
        }

        internal void Sleep()
        {
            if (m_enableCalled)
            {
                m_enableCalled = false;
                StandIn.Call(this, "OnDisable");
            }
        }

        internal void EnabledChanged()
        {
            if (!enabled)
            {
                Sleep();
            }
            else if (m_awoken && gameObject.activeInHierarchy)
            {
                Wake();
            }
        }

        internal void CallDestroy()
        {
            if (m_awoken && !m_destroyed)
            {
                StandIn.Call(this, "OnDestroy");
            }
        }
    }
}
