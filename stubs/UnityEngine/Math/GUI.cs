// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIUtility, GUIStyle, GUIStyleState, GUISkin, GUIContent, TextAnchor, FontStyle): keeps state, draws nothing (see README).
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIContent
    {
        public string text = "";
        public Texture image;

        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;

        public GUIStyle() { }

        // No font is rasterised: a glyph is taken as 0.55 em wide and a line as 1.2 em high.
        public Vector2 CalcSize(GUIContent content)
        {
            float em = fontSize > 0 ? fontSize : 13f;
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            float w = longest * em * 0.55f, h = lines.Length * em * 1.2f;
            if (content?.image != null) { w += content.image.width; h = Math.Max(h, content.image.height); }
            return new Vector2(Mathf.Ceil(w), Mathf.Ceil(h));
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        static GUISkin s_Skin;

        static GUI() { EngineLoop.onReset += Clear; Clear(); }

        static void Clear()
        {
            color = contentColor = backgroundColor = Color.white;
            matrix = Matrix4x4.identity;
            depth = 0;
            enabled = true;
            s_Skin = null;
            lastLabel = null;
            lastLabelRect = default(Rect);
            drawCount = 0;
        }

        public static Color color { get; set; }
        public static Color contentColor { get; set; }
        public static Color backgroundColor { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static int depth { get; set; }
        public static bool enabled { get; set; }
        public static GUISkin skin
        {
            // Unity returns its built-in default skin. Here the first read makes a bare GUISkin
            // whose label has white text and a font size of 0.
            get { return s_Skin ?? (s_Skin = new GUISkin()); }
            set { s_Skin = value; }
        }

        // What was drawn, for the start and tests to read.
        public static string lastLabel { get; private set; }
        public static Rect lastLabelRect { get; private set; }
        public static int drawCount { get; private set; }

        public static void Label(Rect position, string text) => Label(position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content) => Label(position, content, skin.label);
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            lastLabel = content?.text;
            lastLabelRect = position;
            drawCount++;
        }
        /// <summary>
        /// Nothing is drawn. These calls only add one to drawCount, and the content and rectangle
        /// are dropped.
        /// </summary>
        public static void Box(Rect position, GUIContent content) => drawCount++;
        public static void DrawTexture(Rect position, Texture image) => drawCount++;
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = pivotPoint;
            GUI.matrix = Matrix4x4.Translate(p) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, angle)) * Matrix4x4.Translate(-p) * GUI.matrix;
        }
    }
}
