// Stand-in for Unity's IMGUI and uGUI: what an OnGUI pass draws is recorded for the host to
// print, and the host clicks buttons and types into fields.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class GUI
    {
        internal static List<string> pass = new List<string>();
        internal static int field;
        internal static string clicked;
        private static readonly Dictionary<int, string> typed = new Dictionary<int, string>();

        /// <summary>What the last OnGUI pass drew: labels, [buttons] and &lt;N: fields&gt;.</summary>
        public static List<string> drawn = new List<string>();

        /// <summary>The host clicks a caption: that button returns true in the next pass.</summary>
        public static void Click(string caption) => clicked = caption;

        /// <summary>The host types into the Nth text field of the next pass.</summary>
        public static void Type(int index, string text) => typed[index] = text;

        internal static void Reset()
        {
            pass.Clear();
            drawn.Clear();
            typed.Clear();
            clicked = null;
        }

        public static void Label(Rect position, string text) => pass.Add(text);

        public static bool Button(Rect position, string text)
        {
            pass.Add("[" + text + "]");
            return text == clicked;
        }

        public static string TextField(Rect position, string text)
        {
            int index = field++;
            if (typed.Remove(index, out string t)) text = t;
            pass.Add($"<{index}: {text}>");
            return text;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() { foreach (Action call in listeners) call(); }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
