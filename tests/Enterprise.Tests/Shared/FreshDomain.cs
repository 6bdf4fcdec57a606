using System;
using System.Reflection;

namespace Enterprise.Tests.Shared
{
    /// <summary>
    /// Runs a static method of the tests as a later run of the program: in an application domain
    /// made for the call and unloaded after it, which shares the files, registry and servers of this
    /// run and nothing in memory (static fields, settings and caches start afresh).
    /// </summary>
    internal sealed class FreshDomain : MarshalByRefObject
    {
        public static T Run<T>(Type type, string method, params object[] arguments)
        {
            var domain = AppDomain.CreateDomain(method, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var runner = (FreshDomain)domain.CreateInstanceAndUnwrap(typeof(FreshDomain).Assembly.FullName, typeof(FreshDomain).FullName);
                return (T)runner.Invoke(type.AssemblyQualifiedName, method, arguments);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public object Invoke(string type, string method, object[] arguments)
        {
            return Type.GetType(type, true).GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, arguments);
        }
    }
}
