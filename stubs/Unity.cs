// Stand-in for the UnityEngine engine: components with Unity's message order (Awake, OnEnable, Update, OnDisable),
// a clock and held keys that the host's part drives, Vector2 and the console log. Only what the mod, the example
// and the tests call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        internal static readonly List<MonoBehaviour> live = new();
        bool isEnabled;

        public GameObject gameObject { get; internal set; }

        /// <summary>Turning a component on runs its OnEnable, turning it off its OnDisable.</summary>
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Send(value ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>Runs the component's own message method, public or not, as Unity does.</summary>
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class GameObject
    {
        /// <summary>Creates the component, then runs its Awake and then its OnEnable.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { gameObject = this };
            MonoBehaviour.live.Add(component);
            component.Send("Awake");
            component.enabled = true;
            return component;
        }
    }

    public static class Time
    {
        public static float time { get; private set; }

        /// <summary>The host's frame: advances the clock, then runs Update on every enabled component.</summary>
        public static void Step(float deltaTime)
        {
            time += deltaTime;
            foreach (var component in MonoBehaviour.live.ToArray())
                if (component.enabled) component.Send("Update");
        }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>The host's part holds a key down or lets it go.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }
    }

    public enum KeyCode { Y = 121 }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }
}
