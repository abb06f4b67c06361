// Stand-in for the Unity engine's player loop, which the host drives: Engine.Play starts play mode,
// Engine.Step runs one frame with a fixed frame time (Start, triggers, Update, coroutines, awaited
// continuations, LateUpdate, destruction), Engine.Quit ends play. Also Time, Application and Debug.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameTime = 1 / 60f;
        static int frameCount;
        internal static readonly List<GameObject> objects = new();
        /// <summary>Awoken components, in execution order.</summary>
        internal static readonly List<Component> awake = new();
        static readonly List<Object> toDestroy = new();
        static readonly List<(int frame, float time, Action action)> scheduled = new();
        static readonly FrameContext context = new();

        /// <summary>Starts play mode on an empty scene and runs the [RuntimeInitializeOnLoadMethod] methods.</summary>
        public static void Play()
        {
            DestroyAll();
            scheduled.Clear();
            Time.time = 0;
            frameCount = 0;
            SynchronizationContext.SetSynchronizationContext(context);
            var initializers = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly.GetReferencedAssemblies().Any(reference => reference.Name == typeof(Engine).Assembly.GetName().Name))
                .SelectMany(assembly => assembly.GetTypes())
                .SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(method => method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            foreach (MethodInfo method in initializers)
            {
                method.Invoke(null, null);
            }
        }

        /// <summary>A prefab: a GameObject that is not part of the running scene; its instances are.</summary>
        public static GameObject CreatePrefab(string name) => new(name) { isAsset = true };

        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frameCount++;
            // Each frame lasts exactly frameTime here, so Time.time after n steps is n times
            // frameTime, whereas Unity measures the real time each frame took.
            Time.deltaTime = frameTime;
            Time.time += frameTime;
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = awake.Where(c => c is MonoBehaviour b && !b.started && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) break;
                foreach (Component component in pending.Where(c => !c.started && ((Behaviour)c).isActiveAndEnabled))
                {
                    component.started = true;
                    Send(component, "Start");
                }
            }
            Physics.UpdateTriggers();
            SendToStarted("Update");
            var due = scheduled.Where(s => s.frame <= frameCount && s.time <= Time.time + 1E-4f).ToList();
            scheduled.RemoveAll(due.Contains);
            foreach (var item in due) item.action();
            context.Drain();
            SendToStarted("LateUpdate");
            var destroying = toDestroy.ToList();
            toDestroy.Clear();
            foreach (Object obj in destroying) DestroyNow(obj);
            // A frame takes real time, so that work on other threads (file writes) goes on beside the loop.
            Thread.Sleep(1);
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < MathF.Round(seconds / frameTime); i++) Step();
        }

        /// <summary>Ends play: every object is disabled and destroyed, and pending saves are let finish.</summary>
        public static void Quit()
        {
            DestroyAll();
            context.DrainUntilQuiet();
        }

        static void DestroyAll()
        {
            foreach (GameObject gameObject in objects.Where(o => o.transform.parent is null).ToList()) DestroyNow(gameObject);
            toDestroy.Clear();
        }

        static void SendToStarted(string message)
        {
            foreach (Component component in awake.ToList())
            {
                if (component.started && ((Behaviour)component).isActiveAndEnabled) Send(component, message);
            }
        }

        /// <summary>Runs the action on a later frame, once the given seconds have passed.</summary>
        internal static void Schedule(Action action, float seconds = 0) => scheduled.Add((frameCount + 1, Time.time + seconds, action));

        internal static void LiveChanged(GameObject gameObject, bool wasLive)
        {
            bool isLive = gameObject.live;
            if (wasLive == isLive) return;
            var reached = new List<Component>();
            void Collect(GameObject current)
            {
                reached.AddRange(current.components);
                foreach (Transform child in current.transform.children)
                {
                    if (child.gameObject.activeSelf) Collect(child.gameObject);
                }
            }
            Collect(gameObject);
            if (isLive)
            {
                Awaken(reached);
                return;
            }
            foreach (Component component in reached)
            {
                if (component is Behaviour { awoken: true, enabled: true }) Send(component, "OnDisable");
                (component as MonoBehaviour)?.StopAllCoroutines();
            }
        }

        static readonly Dictionary<Type, int> executionOrders = new();
        static int ExecutionOrder(Component component)
        {
            Type type = component.GetType();
            if (!executionOrders.TryGetValue(type, out int order))
            {
                executionOrders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            }
            return order;
        }

        internal static void Awaken(List<Component> components)
        {
            foreach (Component component in components.OrderBy(ExecutionOrder).ToList())
            {
                if (component.destroyed || !component.gameObject.live) continue;
                if (!component.awoken)
                {
                    component.awoken = true;
                    int order = ExecutionOrder(component);
                    int index = awake.FindLastIndex(other => ExecutionOrder(other) <= order) + 1;
                    awake.Insert(index, component);
                    Send(component, "Awake");
                }
                if (component is Behaviour { enabled: true } && component.gameObject.live) Send(component, "OnEnable");
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        /// <summary>Calls a lifecycle message on a script, private methods included; an exception is logged.</summary>
        internal static void Send(Component component, string message, params object[] args)
        {
            if (component is not MonoBehaviour) return;
            if (!messages.TryGetValue((component.GetType(), message), out MethodInfo method))
            {
                for (Type type = component.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(component.GetType(), message)] = method;
            }
            try
            {
                method?.Invoke(component, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component component)
            {
                if (component is Behaviour { awoken: true, enabled: true } && component.gameObject.live) Send(component, "OnDisable");
                if (component.awoken) Send(component, "OnDestroy");
                (component as MonoBehaviour)?.StopAllCoroutines();
                component.gameObject.components.Remove(component);
                awake.Remove(component);
                component.destroyed = true;
                return;
            }
            if (obj is not GameObject gameObject)
            {
                obj.destroyed = true;
                return;
            }
            if (gameObject.live) gameObject.SetActive(false);
            foreach (Transform child in gameObject.transform.children.ToList()) DestroyNow(child.gameObject);
            foreach (Component part in gameObject.components.ToList()) DestroyNow(part);
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            objects.Remove(gameObject);
            gameObject.destroyed = true;
        }

        /// <summary>Runs the continuations of awaited tasks on the frame loop, as the engine's main thread does.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new();
            int lastPost;

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue((d, state));
                lastPost = Environment.TickCount;
            }

            public override void Send(SendOrPostCallback d, object state) => d(state);

            public void Drain()
            {
                for (int count = posted.Count; count > 0 && posted.TryDequeue(out var item); count--)
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }

            public void DrainUntilQuiet()
            {
                lastPost = Environment.TickCount;
                while (!posted.IsEmpty || Environment.TickCount - lastPost < 200)
                {
                    Drain();
                    Thread.Sleep(10);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>Where saves go; the host may point it elsewhere. The folder is made when first asked for.</summary>
        public static string persistentDataPath
        {
            get
            {
                // The folder defaults to a fixed path under the local application data folder,
                // whereas Unity builds this path from the project's company and product names.
                dataPath ??= Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "unity3d", "Game");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath has no setter.
            set => dataPath = value;
        }
    }

    public static class Debug
    {
        public static bool logEnabled = true;
        public static void Log(object message)
        {
            // Only the message is written to standard output, whereas Unity's console also keeps
            // the stack trace of the call.
            if (logEnabled) Console.WriteLine(message);
        }
        public static void LogWarning(object message)
        {
            if (logEnabled) Console.WriteLine("Warning: " + message);
        }
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }
}
