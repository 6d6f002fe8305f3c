// Stand-in for the Godot 3 engine's C# API (no engine here): the node tree, and the SceneTree that a
// host drives one frame at a time. Nodes that scripts look up and the tree lacks are made blank, as
// the scene files would have held them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Godot
{
    public class Node : Object
    {
        string name = "";
        Node parent;
        internal readonly List<Node> children = new List<Node>();
        internal SceneTree tree;
        bool readied;
        internal bool processing = true, physicsProcessing = true;

        public string Filename { get; set; } = "";

        public string Name
        {
            get => name;
            set { name = value; parent?.MakeUniqueName(this); }
        }

        public virtual void _EnterTree() { }
        public virtual void _ExitTree() { }
        public virtual void _Ready() { }
        public virtual void _Process(float delta) { }
        public virtual void _PhysicsProcess(float delta) { }
        public virtual void _Input(InputEvent @event) { }
        public virtual void _UnhandledInput(InputEvent @event) { }

        public bool IsInsideTree() => tree != null;
        public SceneTree GetTree() => tree;
        public Viewport GetViewport() => tree?.Root;
        public Node GetParent() => parent;
        public T GetParent<T>() where T : class => parent as T;
        public Godot.Collections.Array GetChildren() => new Godot.Collections.Array(children.Cast<object>().ToArray());
        public int GetChildCount() => children.Count;
        public Node GetChild(int idx) => children[idx];
        public T GetChild<T>(int idx) where T : class => (T)(object)children[idx];
        public int GetIndex() => parent == null ? -1 : parent.children.IndexOf(this);
        /// <summary>No script reads groups back, so none are kept.</summary>
        public void AddToGroup(string group, bool persistent = false) { }
        public void SetProcess(bool enable) => processing = enable;
        public void SetPhysicsProcess(bool enable) => physicsProcessing = enable;
        public bool IsPhysicsProcessing() => physicsProcessing;

        internal void MakeUniqueName(Node child)
        {
            if (child.name == "") child.name = child.GetType().Name;
            string stem = child.name;
            for (int n = 2; children.Any(c => c != child && c.name == child.name); n++) child.name = stem + n;
        }

        public void AddChild(Node node, bool legibleUniqueName = false)
        {
            if (node.parent != null) throw new InvalidOperationException($"{node.Name} already has a parent");
            node.parent = this;
            children.Add(node);
            MakeUniqueName(node);
            if (tree != null) { node.PropagateEnter(tree); node.PropagateReady(); }
        }

        public void RemoveChild(Node node)
        {
            if (node.parent != this) return;
            if (tree != null) node.PropagateExit();
            children.Remove(node);
            node.parent = null;
        }

        void PropagateEnter(SceneTree t)
        {
            tree = t;
            Engine.Guard(_EnterTree);
            EmitSignal("tree_entered");
            foreach (var c in children.ToList()) if (c.parent == this) c.PropagateEnter(t);
        }

        void PropagateReady()
        {
            foreach (var c in children.ToList()) if (c.parent == this && c.tree != null) c.PropagateReady();
            if (readied || tree == null) return;
            readied = true;
            _StubReady();
            Engine.Guard(_Ready);
            EmitSignal("ready");
        }

        internal virtual void _StubReady() { }

        void PropagateExit()
        {
            for (int i = children.Count - 1; i >= 0; i--) if (i < children.Count) children[i].PropagateExit();
            EmitSignal("tree_exiting");
            Engine.Guard(_ExitTree);
            tree = null;
            EmitSignal("tree_exited");
        }

        /// <summary>Freed at the end of the frame: the node leaves its parent, then is gone.</summary>
        public void QueueFree() => SceneTree.Current?.QueueDelete(this);

        public override void Free()
        {
            parent?.RemoveChild(this);
            foreach (var c in children.ToList()) c.Free();
            base.Free();
        }

        public Node GetNode(NodePath path) => Resolve<Node>(path, true);
        public T GetNode<T>(NodePath path) where T : class => Resolve<T>(path, true);
        public Node GetNodeOrNull(NodePath path) => Resolve<Node>(path, false);

        /// <summary>
        /// Follows an "a/b" path; where a node is missing and make is set, a blank one is added in its
        /// place, as the scene would have held it: the last as a T; one that is untyped or on the way as
        /// the engine class it is named after, else as a Node of T's family (Spatial, Control).
        /// </summary>
        T Resolve<T>(string path, bool make) where T : class
        {
            Node n = this;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && n != null; i++)
            {
                var part = parts[i];
                if (part == ".") continue;
                if (part == "..") { n = n.parent; continue; }
                var next = n.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (!make) return null;
                    next = Blank(part, i == parts.Length - 1 && typeof(T) != typeof(Node) ? typeof(T) : null, typeof(T));
                    next.name = part;
                    n.AddChild(next);
                }
                n = next;
            }
            if (n == null && make) throw new InvalidOperationException($"Node not found: {path}");
            return (T)(object)n;
        }

        static Node Blank(string name, Type exact, Type asked)
        {
            var type = exact ?? EngineType(name)
                ?? (typeof(Spatial).IsAssignableFrom(asked) ? typeof(Spatial) : typeof(Control).IsAssignableFrom(asked) ? typeof(Control) : typeof(Node));
            var node = (Node)Activator.CreateInstance(type, true);
            node._StubBlank();
            return node;
        }

        static Type EngineType(string name)
        {
            var t = typeof(Node).Assembly.GetType("Godot." + name);
            return t != null && typeof(Node).IsAssignableFrom(t) && !t.IsAbstract ? t : null;
        }

        /// <summary>What a blank node made for a lookup carries: the art its scene would give it.</summary>
        internal virtual void _StubBlank() { }

        internal IEnumerable<Node> TreeOrder()
        {
            yield return this;
            foreach (var c in children.ToList()) foreach (var d in c.TreeOrder()) yield return d;
        }
    }

    public class NodePath
    {
        readonly string path;
        public NodePath(string path) { this.path = path; }
        public static implicit operator NodePath(string s) => new NodePath(s);
        public static implicit operator string(NodePath p) => p.path;
        public override string ToString() => path;
    }

    public class Viewport : Node
    {
        public enum MSAA { Disabled, Msaa2x, Msaa4x, Msaa8x, Msaa16x }
        public Vector2 Size { get; set; } = new Vector2(1024, 600);
        public MSAA Msaa { get; set; }
        public bool Fxaa { get; set; }
    }

    public class MainLoop : Object { }

    public class SceneTreeTimer : Object
    {
        public float TimeLeft { get; set; }
    }

    public class Timer : Node
    {
        public float WaitTime { get; set; } = 1;
        public bool Autostart { get; set; }
        public bool Paused { get; set; }
        float TimeLeft;
        bool running;

        public void Start(float timeSec = -1)
        {
            if (timeSec > 0) WaitTime = timeSec;
            TimeLeft = WaitTime;
            running = true;
        }

        public void Stop() { running = false; TimeLeft = 0; }

        internal override void _StubReady() { if (Autostart) Start(); }

        internal void Tick(float delta)
        {
            if (!running || Paused) return;
            TimeLeft -= delta;
            if (TimeLeft > 0) return;
            TimeLeft += WaitTime;
            EmitSignal("timeout");
        }
    }

    /// <summary>
    /// The main loop, driven by the host one frame at a time: queued input (_Input, then _UnhandledInput,
    /// on each node in tree order), _PhysicsProcess, _Process with the timers, then the deferred scene
    /// change and the queued frees. A new tree is a fresh engine: the engine-wide state starts over.
    /// </summary>
    public class SceneTree : MainLoop
    {
        internal static SceneTree Current;
        public Viewport Root { get; } = new Viewport();
        public Node CurrentScene { get; private set; }
        bool quitting;
        readonly List<Node> deleteQueue = new List<Node>();
        readonly List<SceneTreeTimer> timers = new List<SceneTreeTimer>();
        internal readonly Queue<InputEvent> inputQueue = new Queue<InputEvent>();
        string nextScene;

        public SceneTree()
        {
            Current = this;
            Engine.Reset();
            SynchronizationContext.SetSynchronizationContext(new EngineSynchronizationContext());
            Root.Name = "root";
            Root.tree = this;
        }

        public SceneTreeTimer CreateTimer(float timeSec, bool pauseModeProcess = true)
        {
            var t = new SceneTreeTimer { TimeLeft = timeSec };
            timers.Add(t);
            return t;
        }

        public Error ChangeScene(string path) { nextScene = path; return Error.Ok; }
        public Error ReloadCurrentScene() => ChangeScene(CurrentScene?.Filename);
        public void Quit(int exitCode = -1) => quitting = true;

        internal void QueueDelete(Node n) { if (!deleteQueue.Contains(n)) deleteQueue.Add(n); }

        /// <summary>Runs one frame; returns true once the game has quit and the whole tree has left.</summary>
        public bool Iteration(float delta)
        {
            Input.BeginFrame();
            while (inputQueue.Count > 0)
            {
                var ev = inputQueue.Dequeue();
                foreach (var n in Nodes()) Engine.Guard(() => n._Input(ev));
                foreach (var n in Nodes()) Engine.Guard(() => n._UnhandledInput(ev));
            }
            foreach (var n in Nodes()) if (n.physicsProcessing) Engine.Guard(() => n._PhysicsProcess(delta));
            foreach (var n in Nodes())
            {
                if (n is Timer timer) timer.Tick(delta);
                if (n is AudioStreamPlayer player) player.Advance(delta);
                if (n.processing && n.tree == this) Engine.Guard(() => n._Process(delta));
            }
            foreach (var t in timers.ToList())
            {
                t.TimeLeft -= delta;
                if (t.TimeLeft > 0) continue;
                timers.Remove(t);
                t.EmitSignal("timeout");
            }
            Input.EndFrame();
            if (nextScene != null) SwitchScene();
            // What a leaving node's scripts queue meanwhile is freed in the same frame.
            while (deleteQueue.Count > 0)
            {
                var n = deleteQueue[0];
                deleteQueue.RemoveAt(0);
                if (IsInstanceValid(n)) n.Free();
            }
            if (!quitting) return false;
            for (int i = Root.children.Count - 1; i >= 0; i--) Root.RemoveChild(Root.children[i]);
            return true;
        }

        IEnumerable<Node> Nodes() => Root.TreeOrder().ToList().Where(n => n.tree == this);

        void SwitchScene()
        {
            var path = nextScene;
            nextScene = null;
            CurrentScene?.Free();
            CurrentScene = ResourceLoader.Load<PackedScene>(path).Instance();
            Root.AddChild(CurrentScene);
        }

        /// <summary>Runs awaited continuations inline, and prints what an async script method throws.</summary>
        class EngineSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Engine.Guard(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Engine.Guard(() => d(state));
        }
    }
}
