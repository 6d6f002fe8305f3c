// Stand-in for the Godot 3 engine's C# API (no engine here): the engine-wide singletons (Engine, OS,
// Input, AudioServer), input events, user:// files and JSON. They keep the state scripts set and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Godot
{
    public static class Engine
    {
        static readonly Dictionary<string, Object> singletons = new Dictionary<string, Object>();
        public static int TargetFps { get; set; }

        public static MainLoop GetMainLoop() => SceneTree.Current;
        public static bool HasSingleton(string name) => singletons.ContainsKey(name);
        public static Object GetSingleton(string name) => singletons.TryGetValue(name, out var o) ? o : null;
        /// <summary>The host's way to register what a platform plugin would.</summary>
        public static void RegisterSingleton(string name, Object singleton) => singletons[name] = singleton;

        internal static void Reset()
        {
            singletons.Clear();
            TargetFps = 0;
            OS.VsyncEnabled = true;
            AudioServer.Reset();
            Input.Reset();
        }

        /// <summary>As the engine does with a script's exception: printed, and the game goes on.</summary>
        internal static void Guard(Action call)
        {
            try { call(); }
            catch (Exception e) { Console.Error.WriteLine("ERROR: " + e); }
        }
    }

    public static class OS
    {
        public static bool VsyncEnabled { get; set; } = true;

        /// <summary>Prints the address it would open.</summary>
        public static Error ShellOpen(string uri)
        {
            Console.WriteLine("OS.ShellOpen: " + uri);
            return Error.Ok;
        }

        /// <summary>user:// lies in the folder that GODOT_USER_DIR names, by default ./user.</summary>
        public static string GetUserDataDir() => Path.GetFullPath(Environment.GetEnvironmentVariable("GODOT_USER_DIR") ?? "user");
    }

    public static class AudioServer
    {
        static readonly Dictionary<int, bool> mute = new Dictionary<int, bool>();
        static readonly Dictionary<int, float> volume = new Dictionary<int, float>();
        internal static void Reset() { mute.Clear(); volume.Clear(); }
        public static void SetBusMute(int busIdx, bool enable) => mute[busIdx] = enable;
        public static bool IsBusMute(int busIdx) => mute.TryGetValue(busIdx, out var m) && m;
        public static void SetBusVolumeDb(int busIdx, float volumeDb) => volume[busIdx] = volumeDb;
    }

    public static class Input
    {
        static readonly HashSet<string> queued = new HashSet<string>(), justPressed = new HashSet<string>();
        internal static void Reset() { queued.Clear(); justPressed.Clear(); }

        /// <summary>The action counts as just pressed through the next frame.</summary>
        public static void ActionPress(string action, float strength = 1) => queued.Add(action);
        public static bool IsActionJustPressed(string action) => justPressed.Contains(action);
        /// <summary>Queues the event for the next frame's input pass.</summary>
        public static void ParseInputEvent(InputEvent @event) => SceneTree.Current.inputQueue.Enqueue(@event);

        internal static void BeginFrame() { justPressed.UnionWith(queued); queued.Clear(); }
        internal static void EndFrame() => justPressed.Clear();
    }

    public class InputEvent : Resource
    {
        public virtual bool IsPressed() => false;
    }

    public class InputEventMouseButton : InputEvent
    {
        public bool Pressed { get; set; }
        public override bool IsPressed() => Pressed;
    }

    public class InputEventMouseMotion : InputEvent
    {
        public Vector2 Relative { get; set; }
    }

    /// <summary>A file under user:// (see OS.GetUserDataDir) or res:// (the working folder).</summary>
    public class File : Reference
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }
        FileStream stream;

        static string Real(string path) =>
            path.StartsWith("user://") ? Path.Combine(OS.GetUserDataDir(), path.Substring(7))
            : path.StartsWith("res://") ? Path.GetFullPath(path.Substring(6)) : path;

        public bool FileExists(string path) => System.IO.File.Exists(Real(path));

        public Error Open(string path, ModeFlags flags)
        {
            Close();
            var real = Real(path);
            try
            {
                if (flags == ModeFlags.Read && !System.IO.File.Exists(real)) return Error.FileNotFound;
                if (flags != ModeFlags.Read) Directory.CreateDirectory(Path.GetDirectoryName(real));
                stream = new FileStream(real, flags == ModeFlags.Write || flags == ModeFlags.WriteRead ? FileMode.Create : FileMode.Open,
                    flags == ModeFlags.Read ? FileAccess.Read : FileAccess.ReadWrite);
                return Error.Ok;
            }
            catch (IOException) { return Error.CantOpen; }
        }

        public string GetAsText()
        {
            if (stream == null) return "";
            stream.Position = 0;
            return new StreamReader(stream, Encoding.UTF8, true, 4096, true).ReadToEnd();
        }

        public void StoreString(string s)
        {
            var bytes = Encoding.UTF8.GetBytes(s);
            stream?.Write(bytes, 0, bytes.Length);
        }

        public void Close() { stream?.Dispose(); stream = null; }
    }

    public class JSONParseResult : Reference
    {
        public object Result { get; set; }
    }

    /// <summary>Numbers come back as float; objects and arrays as Godot.Collections.Dictionary and Array.</summary>
    public static class JSON
    {
        public static JSONParseResult Parse(string json)
        {
            try
            {
                using var doc = JsonDocument.Parse(json);
                return new JSONParseResult { Result = FromJson(doc.RootElement) };
            }
            catch (JsonException)
            {
                // On a parse error Result stays null and nothing else is set. Godot's result also
                // carries an error code, an error message and the line of the error.
                return new JSONParseResult();
            }
        }

        static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Collections.Dictionary();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = FromJson(p.Value);
                    return d;
                case JsonValueKind.Array: return new Collections.Array(e.EnumerateArray().Select(FromJson).ToArray());
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return (float)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Print(object value, string indent = "", bool sortKeys = false)
        {
            // indent and sortKeys are ignored, so the output is always compact and in the
            // dictionary's own key order. Godot indents and sorts keys when asked.
            switch (value)
            {
                case null: return "null";
                case bool b: return b ? "true" : "false";
                case string s: return JsonSerializer.Serialize(s);
                case Collections.Dictionary d:
                    return "{" + string.Join(",", d.Keys.Select(k => JsonSerializer.Serialize(k.ToString()) + ":" + Print(d[k]))) + "}";
                case Collections.Array a: return "[" + string.Join(",", a.Select(x => Print(x))) + "]";
                case IFormattable f when value.GetType().IsPrimitive: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return JsonSerializer.Serialize(value.ToString());
            }
        }
    }
}

namespace Godot.Collections
{
    public class Array : List<object>
    {
        public Array() { }
        public Array(params object[] items) : base(items ?? new object[0]) { }
    }

    /// <summary>Reading a missing key throws, as in Godot.</summary>
    public class Dictionary : Dictionary<object, object>
    {
        public bool Contains(object key) => ContainsKey(key);
    }
}
