// Stand-in for Unity's platform services: Social with its local user (no sign-in service: Authenticate
// calls back false) and AndroidJavaClass/AndroidJavaObject (the native side is absent: every call is
// logged with Debug.Log and returns default(T), or a stand-in object where a Java object is asked for).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null) callback(false);
            }

            public bool authenticated { get { return false; } }
            public string userName { get { return string.Empty; } }
            public string id { get { return string.Empty; } }
        }

        private static readonly ILocalUser user = new LocalUser();

        public static ILocalUser localUser { get { return user; } }
    }

    public class AndroidJavaObject : IDisposable
    {
        private readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        private static ReturnType Answer<ReturnType>(string who, string methodName, object[] args)
        {
            Debug.Log("Android native call (no native side): " + who + "." + methodName + "(" + string.Join(", ", args ?? new object[0]) + ")");
            if (typeof(ReturnType) == typeof(AndroidJavaObject)) return (ReturnType)(object)new AndroidJavaObject(who + "." + methodName);
            return default(ReturnType);
        }

        public void Call(string methodName, params object[] args) { Answer<object>(m_ClassName, methodName, args); }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(m_ClassName, methodName, args); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
