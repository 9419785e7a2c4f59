// Stand-in for NaughtyAttributes: inspector attributes (buttons, read-only fields, dropdowns, scene pickers); state only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NaughtyAttributes
{
    public enum EButtonEnableMode
    {
        Always,
        Editor,
        Playmode
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
            Text = text;
            SelectedEnableMode = enabledMode;
        }

        public string Text { get; }
        public EButtonEnableMode SelectedEnableMode { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>
    /// EnumFlags, Scene and Dropdown derive from Attribute alone, while NaughtyAttributes derives
    /// them from Unity's PropertyAttribute so that its inspector drawers handle them; nothing draws
    /// them here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EnumFlagsAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SceneAttribute : Attribute
    {
    }

    /// <summary>Names the field, property or method that supplies the values (a DropdownList or an array).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DropdownAttribute : Attribute
    {
        public DropdownAttribute(string valuesName)
        {
            ValuesName = valuesName;
        }

        public string ValuesName { get; }
    }

    public class DropdownList<T> : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _values = new List<KeyValuePair<string, object>>();

        public void Add(string displayName, T value) => _values.Add(new KeyValuePair<string, object>(displayName, value));

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
