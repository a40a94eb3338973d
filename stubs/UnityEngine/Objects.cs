// Stand-in for the Unity engine's scene objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform, and for the part of the engine that runs scripts (EngineLoop).
// There is no renderer and no physics: a GameObject is a name, a Transform and its components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Destroys at once rather than at the end of the frame: a component leaves its
        /// GameObject, a GameObject takes its components and children with it, and each
        /// MonoBehaviour gets its OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList())
                    Destroy(child.gameObject);
                foreach (var component in go.components.ToList())
                    Destroy(component);
                go.transform.SetParent(null);
            }
            else if (obj is Component component && component.gameObject.components.Remove(component))
            {
                if (component is MonoBehaviour behaviour)
                    EngineLoop.Remove(behaviour);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                EngineLoop.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Position and rotation relative to the parent; the world values follow from them. There is
    /// no scale.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        /// <summary>
        /// Keeps the local position and rotation, so the world ones follow the new parent.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
        public Vector3 TransformVector(Vector3 vector) => rotation * vector;
        public Vector3 InverseTransformVector(Vector3 vector) => Quaternion.Inverse(rotation) * vector;
    }

    /// <summary>
    /// What Unity does for each MonoBehaviour: Start once before its first Update, Update every
    /// frame while enabled, OnDestroy when destroyed. The methods are found by name, public or
    /// not. A frame runs when RunFrame is called, on the caller's thread.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        internal static void Add(MonoBehaviour behaviour)
        {
            lock (behaviours) behaviours.Add(behaviour);
        }

        internal static void Remove(MonoBehaviour behaviour)
        {
            lock (behaviours)
            {
                behaviours.Remove(behaviour);
                started.Remove(behaviour);
            }
            Call(behaviour, "OnDestroy");
        }

        public static void RunFrame()
        {
            MonoBehaviour[] current;
            lock (behaviours) current = behaviours.ToArray();
            foreach (var behaviour in current.Where(b => b.enabled && started.Add(b)))
                Call(behaviour, "Start");
            foreach (var behaviour in current.Where(b => b.enabled && started.Contains(b)))
                Call(behaviour, "Update");
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try
                    {
                        m.Invoke(behaviour, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // As in Unity, an exception in one script is logged and the frame goes on.
                        Debug.LogError(e.InnerException?.ToString());
                    }
                    return;
                }
            }
        }
    }
}
