// Stand-in for the Unity engine: the few members that the plugin and the game's stand-in call, plus
// what the host (example, tests) needs to run frames. No rendering; GameObjects are plain objects.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Calls OnDestroy on each component of a GameObject, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            (obj as GameObject)?.SendMessage("OnDestroy");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Sprite : Object
    {
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public string name { get; set; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        /// <summary>Calls the named method, public or not, on each component that has it.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in _components.ToArray())
            {
                Call(component, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(
                methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                System.Type.EmptyTypes,
                null);
            method?.Invoke(component, null);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public static class Time
    {
        /// <summary>Seconds since start, unaffected by time scale; the host moves it on each frame.</summary>
        public static float unscaledTime { get; set; }
    }

    public static class Input
    {
        /// <summary>The keys that the host presses for the current frame; it clears them after the frame.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return KeysDown.Contains(key);
        }
    }
}
