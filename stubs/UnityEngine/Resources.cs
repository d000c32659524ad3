// Stand-in for Unity's Resources (engine not available here): Load(path) builds the placeholder described by
// Resources/<path>.txt next to the program, once per path. Each line of that file is
// "[Child/...]TypeName prop=value ...": a component added to the object (or to a child of that name), with public
// properties/fields set from the values (bool, number, enum, colour "r,g,b,a"; an AudioClip value is the seconds of a
// silent clip; a Material value is a plain-colour material). A file whose first line is "Material ..." describes a
// material instead. Prefab templates sit under an inactive holder kept across scene loads, so they get no messages;
// Instantiate copies them as active objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Resources also offers generic and typed Load overloads, LoadAll and UnloadAsset, but
    /// this one has only Load by path, which returns the built object as a plain Object.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static GameObject holder;

        public static Object Load(string path)
        {
            Object asset;
            if (loaded.TryGetValue(path, out asset) && asset != null)
                return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!File.Exists(file))
                return null;
            asset = Build(Path.GetFileName(path), File.ReadAllLines(file));
            loaded[path] = asset;
            return asset;
        }

        static Object Build(string name, string[] lines)
        {
            GameObject root = null;
            Material material = null;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string[] names = parts[0].Split('/');
                object target;
                if (root == null && material == null && parts[0] == "Material")
                {
                    target = material = new Material(Shader.Find("Standard")) { name = name };
                }
                else
                {
                    if (root == null)
                        root = NewTemplate(name);
                    Transform t = root.transform;
                    for (int i = 0; i < names.Length - 1; i++)
                        t = t.Find(names[i]) ?? NewChild(t, names[i]);
                    Type type = FindComponentType(names[names.Length - 1]);
                    target = type == typeof(Transform) ? t : t.gameObject.AddComponent(type);
                }
                for (int i = 1; i < parts.Length; i++)
                {
                    int eq = parts[i].IndexOf('=');
                    SetMember(target, parts[i].Substring(0, eq), parts[i].Substring(eq + 1), name);
                }
            }
            return (Object)material ?? root;
        }

        static GameObject NewTemplate(string name)
        {
            if (holder == null)
            {
                holder = new GameObject("Resources");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            return NewChild(holder.transform, name).gameObject;
        }

        static Transform NewChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        static Type FindComponentType(string typeName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types)
                    if (type != null && type.Name == typeName && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                        return type;
            }
            throw new ArgumentException("Resources: no component type named " + typeName);
        }

        static void SetMember(object target, string member, string value, string assetName)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            PropertyInfo property = target.GetType().GetProperty(member, flags);
            FieldInfo field = property == null ? target.GetType().GetField(member, flags) : null;
            if (property == null && field == null)
                throw new ArgumentException("Resources: " + target.GetType().Name + " has no member " + member);
            Type type = property != null ? property.PropertyType : field.FieldType;
            object parsed = Parse(type, value, assetName);
            if (property != null)
                property.SetValue(target, parsed);
            else
                field.SetValue(target, parsed);
        }

        static object Parse(Type type, string value, string assetName)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            if (type == typeof(Color))
            {
                string[] c = value.Split(',');
                return new Color(float.Parse(c[0], inv), float.Parse(c[1], inv), float.Parse(c[2], inv), c.Length > 3 ? float.Parse(c[3], inv) : 1f);
            }
            if (type == typeof(AudioClip))
            {
                const int frequency = 44100;
                return AudioClip.Create(assetName, (int)(float.Parse(value, inv) * frequency), 1, frequency, false);
            }
            if (type == typeof(Material))
                return new Material(Shader.Find("Standard")) { name = assetName, color = (Color)Parse(typeof(Color), value, assetName) };
            if (type.IsEnum)
                return Enum.Parse(type, value);
            return Convert.ChangeType(value, type, inv);
        }
    }
}
