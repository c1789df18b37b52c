// Stand-in for the Unity engine's scene objects, messages, log and settings, with no rendering:
// only what the game scripts and the example host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, WindowsPlayer, WindowsEditor, IPhonePlayer, Android }

    public enum LogType { Error, Log, Exception }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public class HideInInspectorAttribute : Attribute { }

    public class Object
    {
        public string name;

        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroy does nothing here, unlike Unity, which removes the object and sends it
        /// OnDestroy.
        /// </summary>
        public static void Destroy(Object obj) { }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> live = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            live.Add(this);
        }

        public static GameObject Find(string name)
        {
            // Inactive objects are found too, and the first of any duplicate names wins; Unity's
            // Find returns active objects only.
            return live.Find(o => o.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { name = name, gameObject = this };
            components.Add(component);
            if (active)
            {
                // Only Awake is sent here; Unity also sends OnEnable and, before the first frame,
                // Start.
                component.Call("Awake", null);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.Find(c => c is T) as T;
        }

        /// <summary>An object made inactive before its components are added wakes them when it is activated.</summary>
        public void SetActive(bool value)
        {
            // Awake goes to every component on each activation, even ones already woken; Unity
            // sends Awake only once per component.
            if (value && !active)
            {
                active = true;
                SendMessage("Awake");
            }
            active = value;
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToArray())
            {
                component.Call(methodName, value);
            }
        }

        internal static void DestroyAll()
        {
            GameObject[] objects = live.ToArray();
            foreach (GameObject o in objects) o.SendMessage("OnApplicationQuit");
            foreach (GameObject o in objects) o.SendMessage("OnDestroy");
            live.Clear();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        /// <summary>Calls a method by name, private ones too; what it throws is logged as the engine does.</summary>
        internal void Call(string methodName, object value)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                // A missing method is skipped without a word, where Unity's SendMessage logs an
                // error when no component has it.
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            try
            {
                method.Invoke(this, parameters.Length == 0 ? null : new[] { Convert.ChangeType(value, parameters[0].ParameterType) });
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
            }
        }
    }

    public class Coroutine { }

    public class WaitForEndOfFrame { }

    public class AsyncOperation { }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the coroutine to its end at once, nested ones too.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            try
            {
                while (routine.MoveNext())
                {
                    // Other yielded values, such as WaitForEndOfFrame, are not waited on, where
                    // Unity holds the routine until they complete.
                    if (routine.Current is IEnumerator nested)
                    {
                        StartCoroutine(nested);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return new Coroutine();
        }

        public void Invoke(string methodName, float time)
        {
            // The delay is ignored and the method runs at once, where Unity calls it after the
            // given number of seconds.
            Call(methodName, null);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(Convert.ToString(message), "", LogType.Log);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(Convert.ToString(message), "", LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        private static void Write(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? condition : type + ": " + condition);
            Application.RaiseLog(condition, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static string dataPath = Path.GetFullPath("Assets");
        public static string persistentDataPath = Path.GetFullPath("Persistent");
        public static int targetFrameRate = -1;

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        /// <summary>Sends OnApplicationQuit, then OnDestroy, to the live objects, which then are gone.</summary>
        public static void Quit()
        {
            GameObject.DestroyAll();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Time
    {
        /// <summary>Set by the host to the real time between two of its frames.</summary>
        public static float unscaledDeltaTime;
        public static float timeScale = 1;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This gives the machine name, not Unity's identifier of the device.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive)
        {
            return System.Random.Shared.Next(minInclusive, maxExclusive);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public static Vector2 zero => new Vector2();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };
    }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        /// <summary>One style shared by all its users, as in the engine.</summary>
        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Console.WriteLine(text);
            }
        }
    }
}
