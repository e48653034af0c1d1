// Stand-in for the Unity engine as the game's IL2CPP interop exposes it: objects, components on
// game objects with children, and the log.
namespace UnityEngine
{
    public class Object
    {
        // The IL2CPP interop cast: this object as T, else null.
        public T TryCast<T>() where T : Object => this as T;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public class GameObject : Object
    {
        readonly List<Component> components = new();
        internal readonly List<GameObject> children = new();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();
    }

    public struct Vector3 { }

    public struct Quaternion { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
