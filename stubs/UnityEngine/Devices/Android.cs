// Stand-in for UnityEngine's Android bridge (AndroidJavaObject/Class, AndroidJNI, Android.Permission): no native calls, plain answers; the app's recorder class is answered by its stand-in (AndroidMicrophone).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public partial class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public partial class AndroidJavaObject : IDisposable
    {
        public string javaClassName { get; private set; }

        public AndroidJavaObject(string className, params object[] args) { javaClassName = className; }

        static T Answer<T>(string what)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(what);
            return default(T);
        }

        /// <summary>
        /// Only runOnUiThread acts here, running the runnable at once on the calling thread, where
        /// Android queues it for the UI thread.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            if (methodName == "runOnUiThread" && args != null && args.Length > 0 && args[0] is AndroidJavaRunnable)
                ((AndroidJavaRunnable)args[0])();
        }

        public T Call<T>(string methodName, params object[] args) { return Answer<T>(methodName); }
        public void CallStatic(string methodName, params object[] args) { if (javaClassName == AndroidMicrophone.ClassName) AndroidMicrophone.CallStatic(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (javaClassName == AndroidMicrophone.ClassName) return (T)AndroidMicrophone.CallStatic(methodName, args);
            return Answer<T>(methodName);
        }
        public T Get<T>(string fieldName) { return Answer<T>(fieldName); }
        public void Set<T>(string fieldName, T val) { }
        public T GetStatic<T>(string fieldName) { return Answer<T>(fieldName); }
        public IntPtr GetRawObject() { return m_Raw; }

        // A Java array the stand-ins hand out: its raw handle reads back (once) through AndroidJNI.
        IntPtr m_Raw;
        static readonly Dictionary<IntPtr, Array> s_Arrays = new Dictionary<IntPtr, Array>();
        static int s_LastArray;

        internal static AndroidJavaObject JavaArray(Array array)
        {
            lock (s_Arrays)
            {
                var handle = new IntPtr(++s_LastArray);
                s_Arrays[handle] = array;
                return new AndroidJavaObject("[" + array.GetType().GetElementType().Name) { m_Raw = handle };
            }
        }

        internal static Array ArrayOf(IntPtr handle)
        {
            lock (s_Arrays)
            {
                if (!s_Arrays.TryGetValue(handle, out var array)) return null;
                s_Arrays.Remove(handle);
                return array;
            }
        }
        public void Dispose() { }
    }

    public partial class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public partial class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
        public static int DetachCurrentThread() { return 0; }
        /// <summary>
        /// Always empty in this stub, whatever the handle; Unity copies the Java array.
        /// </summary>
        public static float[] FromFloatArray(IntPtr array) { return new float[0]; }
        public static short[] FromShortArray(IntPtr array) { return AndroidJavaObject.ArrayOf(array) as short[] ?? new short[0]; }
    }
}

namespace UnityEngine.Android
{
    public partial struct Permission
    {
        public const string Camera = "android.permission.CAMERA";
        public const string Microphone = "android.permission.RECORD_AUDIO";

        static readonly HashSet<string> s_Granted = new HashSet<string>();

        /// <summary>What the (stand-in) user answers to a permission request; the host or a test may change it.</summary>
        public static bool GrantOnRequest = true;

        public static bool HasUserAuthorizedPermission(string permission) { return permission != null && s_Granted.Contains(permission); }

        public static void RequestUserPermission(string permission)
        {
            // Granted at once, per GrantOnRequest, whereas Android answers only after the user
            // responds.
            if (GrantOnRequest && permission != null) s_Granted.Add(permission);
            EngineHost.ShowSystemDialog();
        }

        internal static void ResetGrants()
        {
            s_Granted.Clear();
            GrantOnRequest = true;
        }

        public static void SetGranted(string permission, bool granted)
        {
            if (granted) s_Granted.Add(permission); else s_Granted.Remove(permission);
        }
    }
}
