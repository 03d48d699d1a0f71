// Builds the scene and the prefabs from scene.json, as Unity's loader would: objects with their
// components, the inspector values applied to fields by name, references by scene path, and
// blank child objects for the engine- and plug-in-typed fields the scene would set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the parsed file; Build can run more than once (on each level load), and prefabs already in
/// Resources.Prefabs are then not built again.
/// </summary>
public class Scene
{
    readonly JsonElement root;
    readonly bool debug;
    /// <summary>
    /// Setters queued by Apply, run only after every prefab and scene object exists, so a path may
    /// name an object listed later in the file.
    /// </summary>
    readonly List<Action> references = new List<Action>();
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public Scene(string file, bool debug)
    {
        // Parsed once with JSON comments skipped; each Build reads the same root.
        root = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).RootElement;
        this.debug = debug;
    }

    /// <summary>Registers the prefabs, then builds the scene's objects and wakes them in order.</summary>
    public void Build()
    {
        // Each built object with the active flag it should end with, in creation order: an object
        // is added before its children, so a child can look up its parent's flag.
        var made = new List<KeyValuePair<GameObject, bool>>();
        if (root.TryGetProperty("prefabs", out var prefabs))
            foreach (var p in prefabs.EnumerateObject())
                if (!Resources.Prefabs.ContainsKey(p.Name))
                {
                    // The prefab is named after the last segment of its key: "Prefab/Dialog" gives
                    // "Dialog".
                    var go = Make(p.Value, p.Name.Substring(p.Name.LastIndexOf('/') + 1), null, made);
                    Engine.MarkPrefab(go);
                    // Registered under the full key, which InPrefab matches against.
                    Resources.Prefabs[p.Name] = go;
                }
        foreach (var o in root.GetProperty("scene").EnumerateArray()) Make(o, null, null, made);
        // Applies field, property and reference values only now, after all components have been
        // added.
        foreach (var r in references) r();
        // Emptied so the next Build does not run these setters again.
        references.Clear();
        // All active flags are set first, then the scene objects wake in the order the file lists them.
        foreach (var m in made) Engine.SetActiveQuiet(m.Key, m.Value);
        // Every flag is already final before any object wakes.
        foreach (var m in made) Engine.WakeAll(m.Key);
    }

    /// <summary>
    /// Builds one object and its subtree, leaves it inactive, records its intended flag in made and
    /// returns it.
    /// </summary>
    GameObject Make(JsonElement o, string name, Transform parent, List<KeyValuePair<GameObject, bool>> made)
    {
        var go = new GameObject(name ?? Str(o, "name"));
        // Kept inactive while being built; its real flag is applied after every reference is
        // filled.
        go.SetActive(false);
        // An inactive object's whole tree starts inactive, as SetActiveRecursively left it.
        bool active = (!o.TryGetProperty("active", out var a) || a.GetBoolean()) && (parent == null || made.Last(m => m.Key == parent.gameObject).Value);
        // A "debug" object is active only with --debug, whatever the file or its parent says.
        if (o.TryGetProperty("debug", out var d) && d.GetBoolean()) active = debug;
        made.Add(new KeyValuePair<GameObject, bool>(go, active));
        if (o.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
        // Without "layer", a child takes its parent's layer and a top-level object takes 0.
        go.layer = o.TryGetProperty("layer", out var layer) ? layer.GetInt32() : parent == null ? 0 : parent.gameObject.layer;
        if (parent != null) go.transform.parent = parent;
        if (o.TryGetProperty("pos", out var pos)) go.transform.localPosition = (Vector3)Value(pos, typeof(Vector3));
        if (o.TryGetProperty("rot", out var rot)) go.transform.localEulerAngles = (Vector3)Value(rot, typeof(Vector3));
        if (o.TryGetProperty("scale", out var scale)) go.transform.localScale = (Vector3)Value(scale, typeof(Vector3));
        // Children are made before this object's components, so blank children from FillBlanks
        // come after the listed ones.
        if (o.TryGetProperty("children", out var children))
            foreach (var c in children.EnumerateArray()) Make(c, null, go.transform, made);
        if (o.TryGetProperty("components", out var comps))
            foreach (var c in comps.EnumerateObject())
            {
                Type t = Engine.TypeByName(c.Name) ?? throw new Exception("scene.json: no component type " + c.Name);
                // A component of that type already on the object is reused, not added a second
                // time.
                Component comp = go.GetComponent(t) ?? go.AddComponent(t);
                Apply(comp, c.Value);
            }
        return go;
    }

    /// <summary>
    /// Each JSON property names a field (searched up the base types) or else a public property; its
    /// value is queued in references, not set at once.
    /// </summary>
    void Apply(object target, JsonElement values)
    {
        // Names the file sets or blanks, so FillBlanks leaves those fields alone even though their
        // queued values are not yet applied.
        var set = new HashSet<string>();
        foreach (var p in values.EnumerateObject())
        {
            // "_blank" lists fields that get a blank child even when FillBlanks would skip their
            // type, such as GameObject and Transform.
            if (p.Name == "_blank")
            {
                foreach (var b in p.Value.EnumerateArray()) { Blank((Component)target, FieldOf(target.GetType(), b.GetString())); set.Add(b.GetString()); }
                continue;
            }
            FieldInfo f = FieldOf(target.GetType(), p.Name);
            if (f != null)
            {
                set.Add(f.Name);
                // Copied to a local so the queued setter keeps this property's value.
                var value = p.Value;
                references.Add(() => f.SetValue(target, Value(value, f.FieldType)));
                continue;
            }
            // With no such field or property the build stops with an error naming both.
            PropertyInfo prop = target.GetType().GetProperty(p.Name) ?? throw new Exception("scene.json: no field " + p.Name + " on " + target.GetType().Name);
            var pv = p.Value;
            references.Add(() => prop.SetValue(target, Value(pv, prop.PropertyType)));
        }
        // Only the game's own components get default values; the engine's types are left as they
        // are.
        if (target is Component c && c.GetType().Assembly != typeof(Engine).Assembly) FillBlanks(c, set);
    }

    /// <summary>
    /// Walks the base types because a DeclaredOnly lookup does not see a base class's private
    /// fields; the most derived match wins.
    /// </summary>
    static FieldInfo FieldOf(Type t, string name)
    {
        for (; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        return null;
    }

    /// <summary>
    /// Public label, sprite and other plug-in-typed fields left empty get a blank child named after
    /// the field; GameObject and Transform fields get one when the file lists them in "_blank".
    /// Other empty inspector fields get what Unity's serializer would give them.
    /// </summary>
    static void FillBlanks(Component c, HashSet<string> set)
    {
        // Stops at MonoBehaviour, so the engine's base fields are never filled.
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
            {
                bool inspector = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                Type ft = f.FieldType;
                // A field that already holds a value, such as one with an initializer, keeps it.
                if (!inspector || f.IsStatic || f.IsNotSerialized || set.Contains(f.Name) || f.GetValue(c) != null) continue;
                if (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly == typeof(Engine).Assembly && !ft.IsAbstract) Blank(c, f);
                // Unity's serializer gives empty lists, arrays and strings, and an instance of each
                // serializable class, where the scene holds nothing.
                else if (ft == typeof(string)) f.SetValue(c, "");
                else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                else if (ft.IsClass && ft.IsSerializable && !typeof(IDictionary).IsAssignableFrom(ft) && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(ft));
            }
    }
    /// <summary>
    /// The blank child takes the field's name and the owner's layer and sits at the owner's origin;
    /// a GameObject or Transform field gets the child itself, any other type a new component of
    /// that type on it.
    /// </summary>
    static void Blank(Component c, FieldInfo f)
    {
        Type ft = f.FieldType;
        var child = new GameObject(f.Name);
        child.layer = c.gameObject.layer;
        child.transform.parent = c.transform;
        child.transform.localPosition = Vector3.zero;
        f.SetValue(c, ft == typeof(GameObject) ? (object)child : ft == typeof(Transform) ? child.transform : child.AddComponent(ft));
    }

    /// <summary>
    /// Converts a JSON value to the given type, recursing through arrays, lists and plain classes.
    /// </summary>
    object Value(JsonElement v, Type t)
    {
        if (v.ValueKind == JsonValueKind.Null) return null;
        if (t == typeof(string)) return v.GetString();
        if (t == typeof(bool)) return v.GetBoolean();
        // An enum may be written by member name or by number.
        if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString()) : Enum.ToObject(t, v.GetInt32());
        // Numbers are read as double and converted, so 2.7 for an int field gives 3.
        if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
        if (t == typeof(LayerMask)) return (LayerMask)v.GetInt32();
        if (t == typeof(Vector3) || t == typeof(Vector2) || t == typeof(Color) || t == typeof(Rect) || t == typeof(Vector4) || t == typeof(Quaternion))
        {
            // These types are JSON number arrays: a Quaternion takes three Euler angles, and a
            // Color with three numbers gets alpha 1.
            float[] n = v.EnumerateArray().Select(e => (float)e.GetDouble()).ToArray();
            if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
            if (t == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
            if (t == typeof(Quaternion)) return Quaternion.Euler(n[0], n[1], n[2]);
            if (t == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
        }
        // A string for an engine object is a path, resolved by Reference, which is why all setters
        // wait until everything is built.
        if (typeof(Object).IsAssignableFrom(t) && v.ValueKind == JsonValueKind.String) return Reference(v.GetString(), t);
        if (t.IsArray)
        {
            var items = v.EnumerateArray().ToList();
            var arr = Array.CreateInstance(t.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++) arr.SetValue(Value(items[i], t.GetElementType()), i);
            return arr;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(t);
            foreach (var e in v.EnumerateArray()) list.Add(Value(e, t.GetGenericArguments()[0]));
            return list;
        }
        // Any other type is a new instance whose fields are set by name; an unknown name throws.
        object obj = Activator.CreateInstance(t);
        foreach (var p in v.EnumerateObject())
        {
            FieldInfo f = FieldOf(t, p.Name) ?? throw new Exception("scene.json: no field " + p.Name + " on " + t.Name);
            f.SetValue(obj, Value(p.Value, f.FieldType));
        }
        return obj;
    }

    /// <summary>"/Path/To/Object" is a scene object; "prefab:Path" a registered prefab.</summary>
    static Object Reference(string r, Type t)
    {
        // Strips the seven-character "prefab:" prefix; any other string is a scene path.
        GameObject go = r.StartsWith("prefab:") ? InPrefab(r.Substring(7)) : FindAny(r);
        if (go == null) throw new Exception("scene.json: no object " + r);
        // A GameObject field takes the object itself; any other type takes that component on it,
        // and its absence throws.
        return t == typeof(GameObject) ? go : go.GetComponent(t) ?? throw new Exception("scene.json: no " + t.Name + " on " + r);
    }
    /// <summary>"Prefab/Dialog" or a path below it, "Prefab/Dialog/ButtonOk".</summary>
    static GameObject InPrefab(string path)
    {
        // Picks the longest key that is the path or a prefix of it: with "Prefab" and
        // "Prefab/Dialog" registered, "Prefab/Dialog/ButtonOk" uses "Prefab/Dialog" and then finds
        // "ButtonOk" below it.
        string key = Resources.Prefabs.Keys.Where(k => path == k || path.StartsWith(k + "/")).OrderBy(k => k.Length).LastOrDefault();
        if (key == null) return null;
        Transform t = ((GameObject)Resources.Prefabs[key]).transform;
        return path == key ? t.gameObject : t.Find(path.Substring(key.Length + 1))?.gameObject;
    }
    static GameObject FindAny(string path)
    {
        // The leading slash is optional; the first segment names a top-level object in
        // Engine.Live().
        string[] parts = path.TrimStart('/').Split('/');
        var top = Engine.Live().FirstOrDefault(g => g.transform.parent == null && g.name == parts[0]);
        Transform cur = top == null ? null : top.transform;
        // Each later segment is a direct child; a missing one makes the whole result null.
        foreach (var part in parts.Skip(1)) cur = cur == null ? null : cur.Find(part);
        return cur == null ? null : cur.gameObject;
    }

    /// <summary>
    /// A missing property throws, so every top-level scene object needs a "name".
    /// </summary>
    static string Str(JsonElement o, string name) { return o.GetProperty(name).GetString(); }
}
