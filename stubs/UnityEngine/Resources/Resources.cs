// Stand-in for UnityEngine.Resources (see README): views (*.prefab JSON) become GameObject assets, .json/.txt TextAssets, art blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static readonly string[] s_AssemblyOrder = { "Game", "NGUI", "Plugins", "UnityEngine" };

        static Resources() { EngineLoop.onReset += () => s_Cache.Clear(); }

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            bool wantsView = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (wantsView)
            {
                GameObject go = LoadView(path);
                if (go != null) return type == typeof(Object) || type == typeof(GameObject) ? go : go.GetComponent(type);
                if (type != typeof(Object)) return null;
            }
            if (type == typeof(Object) || type == typeof(TextAsset)) return LoadText(path);
            // For these types, a path with no file still yields a cached blank object whenever the
            // type can be constructed (a 64 by 64 texture for textures and sprites). Unity's
            // Resources.Load returns null when nothing is at the path.
            return Placeholder(path, type);
        }

        static GameObject LoadView(string path)
        {
            string key = "view:" + path;
            if (s_Cache.TryGetValue(key, out Object o) && o) return (GameObject)o;
            string file = Path.Combine(Root, path + ".prefab");
            if (!File.Exists(file)) return null;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), JsonOptions))
            {
                var builder = new ViewBuilder(path);
                GameObject go = builder.BuildTree(doc.RootElement, null);
                s_Cache[key] = go;
                builder.SetFields();
                return go;
            }
        }

        static TextAsset LoadText(string path)
        {
            string key = "text:" + path;
            if (s_Cache.TryGetValue(key, out Object o)) return (TextAsset)o;
            // Only .json, .txt and .bytes files are tried, in that order. Unity also imports other
            // text extensions, such as .xml and .csv, as TextAssets.
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                string file = Path.Combine(Root, path + ext);
                if (!File.Exists(file)) continue;
                var t = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                s_Cache[key] = t;
                return t;
            }
            return null;
        }

        static Object Placeholder(string path, Type type)
        {
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            string key = type.FullName + ":" + path;
            if (s_Cache.TryGetValue(key, out Object o)) return o;
            Object a;
            if (type == typeof(Texture2D) || type == typeof(Texture)) a = new Texture2D(64, 64);
            else if (type == typeof(Sprite)) a = new Sprite { texture = new Texture2D(64, 64), rect = new Rect(0f, 0f, 64f, 64f) };
            else if (type == typeof(Material)) a = new Material((Shader)null);
            else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                a = (Object)Activator.CreateInstance(type, true);
            else return null;
            a.name = Path.GetFileName(path);
            s_Cache[key] = a;
            return a;
        }

        internal static readonly JsonDocumentOptions JsonOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        // A component type by its name (or full name), looked for in the game's assemblies first.
        internal static Type FindComponentType(string name)
        {
            if (s_Types.TryGetValue(name, out Type t)) return t;
            var assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            assemblies.Sort((a, b) => Rank(a).CompareTo(Rank(b)));
            foreach (Assembly asm in assemblies)
            {
                if (Rank(asm) == s_AssemblyOrder.Length + 1) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type c in types)
                    if (c != null && (c.Name == name || c.FullName == name) && typeof(Component).IsAssignableFrom(c))
                        return s_Types[name] = c;
            }
            return null;
        }

        static int Rank(Assembly a)
        {
            string n = a.GetName().Name;
            int i = Array.IndexOf(s_AssemblyOrder, n);
            if (i >= 0) return i;
            return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard" || n.StartsWith("xunit")
                ? s_AssemblyOrder.Length + 1 : s_AssemblyOrder.Length;
        }

        // Builds one view: first the objects and their components, then the fields (so paths inside the file resolve).
        class ViewBuilder
        {
            readonly string m_Path;
            GameObject m_Root;
            readonly List<KeyValuePair<Component, JsonElement>> m_Pending = new List<KeyValuePair<Component, JsonElement>>();
            readonly List<KeyValuePair<GameObject, bool>> m_Active = new List<KeyValuePair<GameObject, bool>>();

            public ViewBuilder(string path) { m_Path = path; }

            public GameObject BuildTree(JsonElement e, Transform parent)
            {
                string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : Path.GetFileName(m_Path);
                GameObject go = GameObject.CreateAsset(name);
                if (m_Root == null) m_Root = go;
                Transform t = go.transform;
                if (parent != null) t.SetParent(parent, false);
                if (e.TryGetProperty("layer", out JsonElement l))
                    go.layer = l.ValueKind == JsonValueKind.Number ? l.GetInt32() : LayerMask.NameToLayer(l.GetString());
                if (e.TryGetProperty("tag", out JsonElement tag)) go.tag = tag.GetString();
                if (e.TryGetProperty("position", out JsonElement p)) t.localPosition = (Vector3)Convert(p, typeof(Vector3));
                if (e.TryGetProperty("rotation", out JsonElement r)) t.localRotation = (Quaternion)Convert(r, typeof(Quaternion));
                if (e.TryGetProperty("scale", out JsonElement s)) t.localScale = (Vector3)Convert(s, typeof(Vector3));
                if (e.TryGetProperty("components", out JsonElement cs))
                {
                    foreach (JsonProperty c in cs.EnumerateObject())
                    {
                        Type type = FindComponentType(c.Name);
                        if (type == null) { Debug.LogWarning("View " + m_Path + ": no component type " + c.Name); continue; }
                        Component comp = go.GetComponent(type);
                        if (comp == null || comp.GetType() != type) comp = go.AddComponent(type);
                        m_Pending.Add(new KeyValuePair<Component, JsonElement>(comp, c.Value));
                    }
                }
                if (e.TryGetProperty("children", out JsonElement ch))
                    foreach (JsonElement c in ch.EnumerateArray()) BuildTree(c, t);
                if (e.TryGetProperty("active", out JsonElement a)) m_Active.Add(new KeyValuePair<GameObject, bool>(go, a.GetBoolean()));
                return go;
            }

            public void SetFields()
            {
                foreach (var p in m_Pending) SetMembers(p.Key, p.Value);
                foreach (var a in m_Active) a.Key.SetActive(a.Value);
            }

            void SetMembers(object target, JsonElement obj)
            {
                if (obj.ValueKind != JsonValueKind.Object) return;
                foreach (JsonProperty m in obj.EnumerateObject())
                {
                    if (!FindMember(target.GetType(), m.Name, out FieldInfo f, out PropertyInfo pi))
                    {
                        Debug.LogWarning("View " + m_Path + ": " + target.GetType().Name + " has no member " + m.Name);
                        continue;
                    }
                    Type mt = f != null ? f.FieldType : pi.PropertyType;
                    object current = f != null ? f.GetValue(target) : (pi.CanRead ? pi.GetValue(target) : null);
                    object v = Convert(m.Value, mt, current);
                    if (f != null) f.SetValue(target, v); else pi.SetValue(target, v);
                }
            }

            static bool FindMember(Type t, string name, out FieldInfo field, out PropertyInfo prop)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                field = null; prop = null;
                for (; t != null; t = t.BaseType)
                {
                    field = t.GetField(name, flags);
                    if (field != null) return true;
                    prop = t.GetProperty(name, flags);
                    if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0) return true;
                    prop = null;
                }
                return false;
            }

            object Convert(JsonElement v, Type t, object current = null)
            {
                if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
                if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
                if (t.IsEnum)
                    return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString(), true);
                if (t.IsPrimitive || t == typeof(decimal))
                {
                    if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
                        return System.Convert.ChangeType(v.GetBoolean(), t);
                    double d = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble();
                    return System.Convert.ChangeType(d, t, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (typeof(Object).IsAssignableFrom(t)) return v.ValueKind == JsonValueKind.String ? Reference(v.GetString(), t) : null;
                if (v.ValueKind == JsonValueKind.Array)
                {
                    float[] n = null;
                    if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Quaternion) || t == typeof(Rect))
                    {
                        n = new float[v.GetArrayLength()];
                        int k = 0;
                        foreach (JsonElement x in v.EnumerateArray()) n[k++] = (float)x.GetDouble();
                    }
                    float At(int i, float def) => i < n.Length ? n[i] : def;
                    if (t == typeof(Vector2)) return new Vector2(At(0, 0f), At(1, 0f));
                    if (t == typeof(Vector3)) return new Vector3(At(0, 0f), At(1, 0f), At(2, 0f));
                    if (t == typeof(Vector4)) return new Vector4(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
                    if (t == typeof(Color)) return new Color(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 1f));
                    if (t == typeof(Rect)) return new Rect(At(0, 0f), At(1, 0f), At(2, 0f), At(3, 0f));
                    if (t == typeof(Quaternion))
                        return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(At(0, 0f), At(1, 0f), At(2, 0f));
                    Type elem = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
                    if (elem == null) return current;
                    var items = new List<object>();
                    foreach (JsonElement x in v.EnumerateArray()) items.Add(Convert(x, elem));
                    if (t.IsArray)
                    {
                        Array arr = Array.CreateInstance(elem, items.Count);
                        for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                        return arr;
                    }
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (object o in items) list.Add(o);
                    return list;
                }
                if (v.ValueKind == JsonValueKind.Object)
                {
                    object o = current ?? Activator.CreateInstance(t, true);
                    SetMembers(o, v);
                    return o;
                }
                Debug.LogWarning("View " + m_Path + ": can't make a " + t.Name + " of " + v.GetRawText());
                return current;
            }

            // "@path": another view or asset under Resources; otherwise a path inside this view ("" or "." is the root).
            Object Reference(string s, Type t)
            {
                bool sceneType = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t == typeof(Object);
                if (s.StartsWith("@") || !sceneType)
                {
                    string path = s.StartsWith("@") ? s.Substring(1) : s;
                    Object o = Load(path, t == typeof(GameObject) || t == typeof(Object) ? typeof(Object) : t);
                    if (o == null) Debug.LogWarning("View " + m_Path + ": nothing under Resources at " + path);
                    return o;
                }
                Transform found = s == "." ? m_Root.transform : m_Root.transform.Find(s);
                if (found == null) { Debug.LogWarning("View " + m_Path + ": no object at " + s); return null; }
                if (t == typeof(GameObject) || t == typeof(Object)) return found.gameObject;
                Component c = found.GetComponent(t);
                if (c == null) Debug.LogWarning("View " + m_Path + ": " + s + " has no " + t.Name);
                return c;
            }
        }
    }
}
