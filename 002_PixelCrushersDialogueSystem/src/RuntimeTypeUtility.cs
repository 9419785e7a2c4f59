// Stand-in for the library's RuntimeTypeUtility: finds the wrapper subclass of a dialogue type in the loaded assemblies.
using System;
using System.Reflection;

namespace PixelCrushers
{
    public static class RuntimeTypeUtility
    {
        private const string WrapperNamespace = "PixelCrushers.DialogueSystem.Wrappers";

        /// <summary>
        /// Returns the type with the same name in PixelCrushers.DialogueSystem.Wrappers, or null
        /// if the type is null or no loaded assembly declares such a wrapper.
        /// </summary>
        public static Type GetWrapperType(Type type)
        {
            if (type == null)
            {
                return null;
            }
            var wrapperName = WrapperNamespace + "." + type.Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var wrapperType = assembly.GetType(wrapperName, false);
                if (wrapperType != null)
                {
                    return wrapperType;
                }
            }
            return null;
        }
    }
}
