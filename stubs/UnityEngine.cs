// Stand-in for the Unity engine: the few types the plug-in and the game stand-in use, with a plain
// object model (objects, components, a transform hierarchy) and a sphere query over live objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Destroys a game object with all its components, or one component; each destroyed
        /// component gets its OnDestroy call, as in the engine.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                foreach (Component component in gameObject.Components.ToArray()) Destroy(component);
                GameObject.Live.Remove(gameObject);
                return;
            }
            Component destroyed = (Component)obj;
            destroyed.SendMessage("OnDestroy");
            destroyed.gameObject.Components.Remove(destroyed);
            destroyed.gameObject = null;
        }
    }

    public class GameObject : Object
    {
        /// <summary>The objects in the scene, which Physics queries.</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public Transform transform { get; private set; }

        /// <summary>Adds a component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            Components.Add(component);
            component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in Components)
            {
                T found = component as T;
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>Looks on this object first, then up the transform's parents.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal void SendMessage(string method)
        {
            MethodInfo message = GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (message != null) message.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        /// <summary>World position; a parent links the hierarchy only.</summary>
        public Vector3 position;
        public Transform parent;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Collider : Component
    {
    }

    public class Sprite : Object
    {
    }

    public static class Physics
    {
        /// <summary>The colliders of live objects whose position lies within the radius.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> hits = new List<Collider>();
            foreach (GameObject gameObject in GameObject.Live)
            {
                Collider collider = gameObject.GetComponent<Collider>();
                if (collider != null && Vector3.Distance(position, gameObject.transform.position) <= radius)
                    hits.Add(collider);
            }
            return hits.ToArray();
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    public static class Time
    {
        /// <summary>The current frame's time in seconds, advanced by the host.</summary>
        public static float time;
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }
    }
}
