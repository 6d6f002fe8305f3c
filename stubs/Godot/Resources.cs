// Stand-in for the Godot 3 engine's C# API (no engine here): resources. No art ships, so a res://
// path loads as a blank resource of the type asked for, one per path; a scene builds what the host
// registered for its path, else the project class named like its file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Godot
{
    public class Reference : Object { }

    public class Resource : Reference
    {
        public string ResourcePath { get; set; } = "";
    }

    public class Texture : Resource { }
    public class Theme : Resource { }
    public class Mesh : Resource { }
    public class Material : Resource { }
    public class SpatialMaterial : Material { }

    public class ShaderMaterial : Material
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// Parameters are only stored in this stub; no shader receives them.
        /// </summary>
        public void SetShaderParam(string param, object value) => parameters[param] = value;
    }

    public class AudioStream : Resource { }
    public class AudioStreamMP3 : AudioStream { }
    public class AudioStreamOGGVorbis : AudioStream { public bool Loop { get; set; } = true; }

    public class PackedScene : Resource
    {
        static readonly Dictionary<string, Func<Node>> registered = new Dictionary<string, Func<Node>>();
        static Dictionary<string, Type> projectTypes;

        /// <summary>The host's way to say what the scene file at a path holds.</summary>
        public static void Register(string path, Func<Node> build) => registered[path] = build;

        public Node Instance(int editState = 0) => Instance<Node>();

        public T Instance<T>(int editState = 0) where T : class
        {
            Node node;
            if (registered.TryGetValue(ResourcePath, out var build)) node = build();
            else
            {
                var stem = Path.GetFileNameWithoutExtension(ResourcePath).ToLowerInvariant();
                var type = ProjectTypes().TryGetValue(stem, out var t) ? t : typeof(T);
                if (type.IsAbstract || !typeof(Node).IsAssignableFrom(type)) type = typeof(Node);
                node = (Node)Activator.CreateInstance(type, true);
            }
            node.Filename = ResourcePath;
            return (T)(object)node;
        }

        static Dictionary<string, Type> ProjectTypes()
        {
            if (projectTypes != null) return projectTypes;
            projectTypes = new Dictionary<string, Type>();
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Node).Assembly))
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (typeof(Node).IsAssignableFrom(t) && !t.IsAbstract && !t.IsNested)
                        projectTypes.TryAdd(t.Name.ToLowerInvariant(), t);
            }
            return projectTypes;
        }
    }

    public static class ResourceLoader
    {
        static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();

        /// <summary>
        /// A path with no file behind it still gives a blank resource in this stub, where Godot
        /// returns null; the type hint and noCache are ignored, and every load is cached.
        /// </summary>
        public static T Load<T>(string path, string typeHint = "", bool noCache = false) where T : Resource =>
            (T)Load(path, typeof(T));

        /// <summary>Untyped, the type is read off the file: a scene, else the engine class its name ends with.</summary>
        public static Resource Load(string path, string typeHint = "", bool noCache = false)
        {
            if (cache.TryGetValue(path, out var cached)) return cached;
            var stem = Path.GetFileNameWithoutExtension(path);
            var type = path.EndsWith(".tscn") || path.EndsWith(".scn") ? typeof(PackedScene)
                : typeof(Resource).Assembly.GetTypes().Where(t => typeof(Resource).IsAssignableFrom(t) && stem.EndsWith(t.Name))
                    .OrderByDescending(t => t.Name.Length).FirstOrDefault() ?? typeof(Resource);
            return Load(path, type);
        }

        static Resource Load(string path, Type type)
        {
            if (cache.TryGetValue(path, out var cached) && type.IsInstanceOfType(cached)) return cached;
            var r = (Resource)Activator.CreateInstance(type, true);
            r.ResourcePath = path;
            return cache[path] = r;
        }
    }

    public static class GD
    {
        static readonly Random random = new Random();

        public static T Load<T>(string path) where T : Resource => ResourceLoader.Load<T>(path);
        public static Resource Load(string path) => ResourceLoader.Load(path);

        public static void Print(params object[] what) => Console.WriteLine(Str(what));

        public static string Str(params object[] what) =>
            string.Concat(what.Select(w => w is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : w?.ToString() ?? "Null"));

        /// <summary>
        /// This generator is seeded from the clock, so values differ on each run; Godot's starts
        /// from a fixed seed until Randomize is called.
        /// </summary>
        public static float Randf() => (float)random.NextDouble();
    }
}
