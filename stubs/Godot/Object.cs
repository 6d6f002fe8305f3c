// Stand-in for the Godot 3 engine's C# API (no engine here): Godot.Object with its signals, Call
// by reflection and ToSignal, the attributes scripts use, and the engine's error printing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    public enum Error { Ok = 0, FileNotFound = 7, CantOpen = 12, InvalidParameter = 31 }
    public enum PropertyHint { None = 0, Range = 1, Enum = 3 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        /// <summary>
        /// The hint and hint string are dropped in this stub, whereas Godot keeps them so the
        /// editor can show the exported member.
        /// </summary>
        public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
    }

    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute { }

    public class Object
    {
        static ulong lastId;
        readonly ulong id = ++lastId;
        bool freed;

        class Connection
        {
            public string Signal, Method;
            public Object Target;
            public Collections.Array Binds;
            public Action<object[]> Callback;
        }
        readonly List<Connection> connections = new List<Connection>();

        public ulong GetInstanceId() => id;
        public static bool IsInstanceValid(Object o) => o != null && !o.freed;
        /// <summary>
        /// Freeing only marks the object invalid here, so IsInstanceValid turns false while the C#
        /// object and its connections stay; Godot destroys the native object.
        /// </summary>
        public virtual void Free() { freed = true; }

        /// <summary>
        /// The flags are ignored, so a deferred or one-shot connection acts as a plain immediate
        /// one here, unlike Godot.
        /// </summary>
        public Error Connect(string signal, Object target, string method, Collections.Array binds = null, uint flags = 0)
        {
            if (IsConnected(signal, target, method)) return Error.InvalidParameter;
            connections.Add(new Connection { Signal = signal, Target = target, Method = method, Binds = binds });
            return Error.Ok;
        }

        public void Disconnect(string signal, Object target, string method) =>
            connections.RemoveAll(c => c.Signal == signal && c.Target == target && c.Method == method);

        public bool IsConnected(string signal, Object target, string method) =>
            connections.Any(c => c.Signal == signal && c.Target == target && c.Method == method);

        /// <summary>Calls every connection in the order made; emitted arguments come first, binds after.</summary>
        public Error EmitSignal(string signal, params object[] args)
        {
            foreach (var c in connections.Where(c => c.Signal == signal).ToList())
            {
                if (c.Callback != null) { connections.Remove(c); Engine.Guard(() => c.Callback(args)); continue; }
                if (!IsInstanceValid(c.Target) || !connections.Contains(c)) continue;
                var all = c.Binds == null ? args : args.Concat(c.Binds).ToArray();
                Engine.Guard(() => c.Target.Call(c.Method, all));
            }
            return Error.Ok;
        }

        /// <summary>
        /// Finds the method by its exact name, else by the engine's snake_case name as PascalCase, on this
        /// class or a base class, public or not; optional parameters left out take their defaults.
        /// </summary>
        public object Call(string method, params object[] args)
        {
            args = args ?? new object[0];
            var m = FindMethod(method, args.Length) ?? FindMethod(PascalCase(method), args.Length);
            if (m == null) throw new MissingMethodException(GetType().Name, method);
            var ps = m.GetParameters();
            var values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                values[i] = i < args.Length ? ConvertArg(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            try { return m.Invoke(m.IsStatic ? null : this, values); }
            catch (TargetInvocationException e) { ExceptionDispatchInfoThrow(e.InnerException); throw; }
        }

        static void ExceptionDispatchInfoThrow(Exception e) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();

        MethodInfo FindMethod(string name, int argc)
        {
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(all).FirstOrDefault(x => x.Name == name && x.GetParameters().Length >= argc
                    && x.GetParameters().Count(p => !p.IsOptional) <= argc);
                if (m != null) return m;
            }
            return null;
        }

        static string PascalCase(string snake) =>
            string.Concat(snake.Split('_').Where(s => s.Length > 0).Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1)));

        static object ConvertArg(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public SignalAwaiter ToSignal(Object source, string signal) => new SignalAwaiter(source, signal);

        internal void ConnectOnce(string signal, Action<object[]> callback) =>
            connections.Add(new Connection { Signal = signal, Callback = callback });

        public override string ToString() => $"[{GetType().Name}:{id}]";
    }

    /// <summary>Awaitable that resumes, inside the emission, when the source emits the signal.</summary>
    public class SignalAwaiter : INotifyCompletion
    {
        object[] result;
        Action continuation;
        public SignalAwaiter(Object source, string signal) =>
            source.ConnectOnce(signal, args => { result = args; continuation?.Invoke(); });
        public SignalAwaiter GetAwaiter() => this;
        public bool IsCompleted => result != null;
        public void OnCompleted(Action c) => continuation = c;
        public object[] GetResult() => result;
    }
}
