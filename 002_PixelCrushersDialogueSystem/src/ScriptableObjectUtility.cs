// Stand-in for the library's ScriptableObjectUtility: creates ScriptableObject instances from a runtime type.
using System;
using UnityEngine;

namespace PixelCrushers
{
    public static class ScriptableObjectUtility
    {
        public static ScriptableObject CreateScriptableObject(Type type)
        {
            return ScriptableObject.CreateInstance(type);
        }
    }
}
