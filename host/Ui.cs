// UI building blocks for the scene builders: canvases, panels, texts and the controls, with their
// editor-wired calls.
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    internal static class Ui
    {
        /// <summary>
        /// Every canvas gets a RectTransform, a Canvas and a GraphicRaycaster; the optional tag is
        /// passed on to Make.Go.
        /// </summary>
        public static GameObject Canvas(string name, Transform parent = null, string tag = null)
        {
            GameObject go = Make.Go(name, parent, tag);
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>();
            go.AddComponent<GraphicRaycaster>();
            return go;
        }

        /// <summary>
        /// Text, Image, Button, Toggle and Slider are all built on a panel. A panel created
        /// inactive stays hidden until something activates it.
        /// </summary>
        public static GameObject Panel(string name, Transform parent, bool active = true, bool canvasGroup = false)
        {
            GameObject go = Make.Go(name, parent);
            go.AddComponent<RectTransform>();
            if (canvasGroup) go.AddComponent<CanvasGroup>();
            if (!active) go.SetActive(false);
            return go;
        }

        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            GameObject go = Panel(name, parent);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        /// <summary>A text whose content comes from a localization term.</summary>
        public static TextMeshProUGUI Term(string name, Transform parent, string term)
        {
            TextMeshProUGUI t = Text(name, parent);
            // The Localize component's mTerm field is set directly to the term.
            Make.Set(t.gameObject.AddComponent<Localize>(), "mTerm", term);
            return t;
        }

        public static Image Image(string name, Transform parent, Sprite sprite = null)
        {
            Image i = Panel(name, parent).AddComponent<Image>();
            i.sprite = sprite;
            return i;
        }

        /// <summary>A button with a label; when a target is given, its onClick calls target.method as the editor wires it.</summary>
        public static Button Button(string name, Transform parent, string label = null, Object target = null, string method = null, object argument = null)
        {
            GameObject go = Panel(name, parent);
            go.AddComponent<Image>();
            Button b = go.AddComponent<Button>();
            // The label is a child named "Label", and a click is wired only when a target is
            // given.
            if (label != null) Text("Label", go.transform, label);
            if (target != null) OnClick(b, target, method, argument);
            return b;
        }

        public static void OnClick(Button b, Object target, string method, object argument = null)
        {
            Make.Wire(b.onClick, target, method, argument);
        }

        public static Toggle Toggle(string name, Transform parent, string label = null, bool isOn = false)
        {
            GameObject go = Panel(name, parent);
            go.AddComponent<Image>();
            Toggle t = go.AddComponent<Toggle>();
            // SetIsOnWithoutNotify sets the starting state without firing onValueChanged.
            t.SetIsOnWithoutNotify(isOn);
            if (label != null) Text("Label", go.transform, label);
            return t;
        }

        public static Slider Slider(string name, Transform parent, float min, float max, float value, bool wholeNumbers = false)
        {
            GameObject go = Panel(name, parent);
            Slider s = go.AddComponent<Slider>();
            // The range fields are set before the value, so the starting value is clamped against
            // the new range without notifying listeners.
            Make.Set(s, "m_MinValue", min, "m_MaxValue", max, "m_WholeNumbers", wholeNumbers);
            s.SetValueWithoutNotify(value);
            return s;
        }

        /// <summary>An editor-wired value-changed call that passes the control's value to target.method.</summary>
        public static void OnChanged<T>(UnityEvent<T> e, Object target, string method)
        {
            // A dynamic wiring passes the control's current value to the target method on each
            // change.
            Make.Wire(e, target, method, dynamic: true);
        }
    }
}
