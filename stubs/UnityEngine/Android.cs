// Stand-in for the Java side of a phone (AndroidJavaClass, AndroidJavaObject and
// UnityEngine.Android.Permission): each call is logged with its arguments and answered empty,
// unless a test sets the answer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Answers by method or field name, set by a test.</summary>
        public static readonly Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();

        private readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Answer<object>(className, "<init>", args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>(className, methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer<object>(className, methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>(className, fieldName, new object[0]);
        }

        public void Dispose() { }

        internal static T Answer<T>(string className, string member, object[] args)
        {
            Debug.Log("Java " + className + "." + member + "(" + string.Join(", ", args ?? new object[0]) + ")");
            if (answers.TryGetValue(member, out Func<object[], object> answer))
            {
                return (T)answer(args);
            }
            // An unanswered call gives an empty string or the type's default, where Unity would
            // call into Java.
            return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    public struct Permission
    {
        public static bool HasUserAuthorizedPermission(string permission)
        {
            // With no answer set, this gives false, so every permission reads as not granted.
            return AndroidJavaObject.Answer<bool>("Permission", "HasUserAuthorizedPermission", new object[] { permission });
        }

        public static void RequestUserPermission(string permission)
        {
            AndroidJavaObject.Answer<object>("Permission", "RequestUserPermission", new object[] { permission });
        }
    }
}
