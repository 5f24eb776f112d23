using System;
using System.Reflection;

namespace GaldaLor.RecoveryManager.Util
{
    public static class AssemblyUtil
    {
        /// <summary>
        /// Reads an attribute of the product's assemblies (they share product name and versions),
        /// or null when the attribute is absent.
        /// </summary>
        public static string GetAssemblyAttribute<T>(Func<T, string> value) where T : Attribute
        {
            var attribute = (T) Attribute.GetCustomAttribute(typeof(AssemblyUtil).Assembly, typeof(T));
            return attribute == null ? null : value(attribute);
        }
    }
}
