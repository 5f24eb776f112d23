using System;
using System.Reflection;

namespace GaldaLor.RecoveryManager.Util
{
    public static class AssemblyUtil
    {
        /// <summary>
        /// Reads an attribute of the program's entry assembly (of this library when there is
        /// none), or null when the attribute is absent.
        /// </summary>
        public static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(AssemblyUtil).Assembly;
            var attribute = (T) Attribute.GetCustomAttribute(assembly, typeof(T));
            return attribute == null ? null : value(attribute);
        }
    }
}
