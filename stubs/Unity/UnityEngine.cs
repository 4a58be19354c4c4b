// Stand-in for the Unity engine, which can't be had here. It holds only the members that the SDK
// and the host stand-in call, so that the SDK runs as a plain .NET library; it is not Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using LitJson;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// There are no scenes here, so every object already lives for the whole run.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> all = new List<GameObject>();
        private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name)
        {
            return all.Find(go => go.name == name);
        }

        /// <summary>
        /// Calls the method of that name, private ones included, on each component that has it,
        /// as Unity does.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (MonoBehaviour component in components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    received = true;
                    method.Invoke(component, new[] { value });
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public static class Application
    {
        /// <summary>
        /// A program that hosts the SDK is always playing.
        /// </summary>
        public static bool isPlaying => true;

        public static string unityVersion => "stand-in";
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Hands on to LitJson, which maps public fields by name as JsonUtility does.
    /// </summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonMapper.ToObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return JsonMapper.ToJson(obj);
        }
    }

    public static class Random
    {
        public static float value => (float)System.Random.Shared.NextDouble();
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }
}
