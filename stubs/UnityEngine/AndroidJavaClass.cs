// Stand-in for UnityEngine.AndroidJavaClass: a static call to a Java class goes to the class of the same simple name in stubs/Android (namespace AndroidStandIns).
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        readonly string className;
        readonly Type standIn;

        public AndroidJavaClass(string className)
        {
            this.className = className;
            // Only the text after the last dot picks the class, so the package part of the Java
            // name is never checked; on a device the full Java name has to match.
            string simple = className.Substring(className.LastIndexOf('.') + 1);
            standIn = typeof(AndroidJavaClass).Assembly.GetType("AndroidStandIns." + simple);
            // As on a device, a Java class that does not exist is an error.
            if (standIn == null) throw new InvalidOperationException("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            object ret = Invoke(methodName, args);
            if (ret == null) return default(T);
            if (ret is T) return (T)ret;
            return (T)Convert.ChangeType(ret, typeof(T));
        }

        object Invoke(string methodName, object[] args)
        {
            if (args == null) args = new object[0];
            foreach (MethodInfo m in standIn.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != methodName || m.GetParameters().Length != args.Length) continue;
                ParameterInfo[] ps = m.GetParameters();
                object[] converted = new object[args.Length];
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    Type p = ps[i].ParameterType;
                    if (args[i] == null || p.IsInstanceOfType(args[i])) converted[i] = args[i];
                    else if (args[i] is IConvertible && p.IsPrimitive) converted[i] = Convert.ChangeType(args[i], p);
                    else fits = false;
                }
                if (fits) return m.Invoke(null, converted);
            }
            // Both errors in this class throw InvalidOperationException, where Unity throws
            // AndroidJavaException.
            throw new InvalidOperationException("java.lang.NoSuchMethodError: " + className + "." + methodName + " with " + args.Length + " argument(s)");
        }
    }
}
