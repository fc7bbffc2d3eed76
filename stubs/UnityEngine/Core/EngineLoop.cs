// Stand-in-only class of the UnityEngine engine stand-in (NOT Unity API): the player loop the host drives.
// Start() runs the [RuntimeInitializeOnLoadMethod]s that come before the scene (SubsystemRegistration, AfterAssembliesLoaded,
// BeforeSplashScreen, BeforeSceneLoad); the host then builds its scene and calls SceneLoaded() for the others (AfterSceneLoad,
// the default). Frame() runs one frame: Time, Start, Update, coroutines, LateUpdate, WaitForEndOfFrame coroutines, Destroy.
// Other parts of the stand-in add their own calls in their EngineLoop.*.cs files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        private enum Phase
        {
            Idle,
            Start,
            Update,
            Coroutines,
            LateUpdate,
            EndOfFrame,
            Destroy,
        }

        private static readonly List<Component> _updatables = new List<Component>();
        private static readonly List<Component> _startQueue = new List<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<MethodInfo> _afterSceneMethods = new List<MethodInfo>();
        private static Phase _phase;

        /// <summary>Set by Application.Quit; the host stops when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The last url given to Application.OpenURL (nothing is opened).</summary>
        public static string LastOpenedUrl { get; internal set; }

        static partial void ResetMediaPart();

        static partial void ResetScenesPart();

        #region Host calls

        public static void Start()
        {
            Application.isPlaying = true;
            var before = new List<(RuntimeInitializeLoadType type, MethodInfo method)>();
            _afterSceneMethods.Clear();
            foreach (Assembly assembly in GameAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute == null)
                        {
                            continue;
                        }
                        if (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                        {
                            _afterSceneMethods.Add(method);
                        }
                        else
                        {
                            before.Add((attribute.loadType, method));
                        }
                    }
                }
            }
            foreach ((RuntimeInitializeLoadType _, MethodInfo method) in before.OrderBy(entry => LoadOrder(entry.type)))
            {
                RunStatic(method);
            }
        }

        public static void SceneLoaded()
        {
            foreach (MethodInfo method in _afterSceneMethods.ToArray())
            {
                RunStatic(method);
            }
            _afterSceneMethods.Clear();
        }

        /// <summary>
        /// A frame here has no FixedUpdate, physics, rendering or OnGUI steps, which Unity's player
        /// loop runs around these phases.
        /// </summary>
        public static void Frame()
        {
            Time.Advance();
            _phase = Phase.Start;
            while (_startQueue.Count > 0)
            {
                Component[] batch = _startQueue.ToArray();
                _startQueue.Clear();
                foreach (Component component in batch)
                {
                    component._startQueued = false;
                    if (!component._destroyed && component._enabledState && !component._started)
                    {
                        component._started = true;
                        Messages.Send(component, "Start");
                    }
                }
            }
            _phase = Phase.Update;
            SendToUpdatables("Update");
            _phase = Phase.Coroutines;
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine.Ready)
                {
                    coroutine.Step();
                }
            }
            _phase = Phase.LateUpdate;
            SendToUpdatables("LateUpdate");
            _phase = Phase.EndOfFrame;
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine.ReadyAtEndOfFrame)
                {
                    coroutine.Step();
                }
            }
            _phase = Phase.Destroy;
            FlushDestroy();
            _phase = Phase.Idle;
        }

        public static void Quit()
        {
            foreach (GameObject go in GameObject.AllGameObjects.ToArray())
            {
                foreach (Component component in go._components.ToArray())
                {
                    if (component._awoken && !component._destroyed && go.activeInHierarchy)
                    {
                        Messages.Send(component, "OnApplicationQuit");
                    }
                }
            }
            Application.RaiseQuitting();
            PlayerPrefs.Save();
            DestroyAll();
            Application.isPlaying = false;
        }

        public static void RegisterResource(string path, Object asset) => Resources.Register(path, asset);

        public static void Reset()
        {
            DestroyAll();
            ResetMediaPart();
            ResetScenesPart();
            _updatables.Clear();
            _startQueue.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            _afterSceneMethods.Clear();
            _phase = Phase.Idle;
            GameObject.ClearAll();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Forget();
            Resources.Clear();
            QuitRequested = false;
            LastOpenedUrl = null;
        }

        #endregion

        #region Lifecycle

        internal static void Register(Component component)
        {
            if (Messages.Has(component, "Update") || Messages.Has(component, "LateUpdate"))
            {
                _updatables.Add(component);
            }
        }

        internal static void Awaken(Component component)
        {
            if (!component._awoken)
            {
                component._awoken = true;
                Messages.Send(component, "Awake");
            }
            if (!component._destroyed && component.IsEnabled && !component._enabledState && component.gameObject.activeInHierarchy)
            {
                Enable(component);
            }
        }

        internal static void Enable(Component component)
        {
            component._enabledState = true;
            Messages.Send(component, "OnEnable");
            if (!component._started && !component._startQueued)
            {
                component._startQueued = true;
                _startQueue.Add(component);
            }
        }

        internal static void Disable(Component component)
        {
            if (component._enabledState)
            {
                component._enabledState = false;
                Messages.Send(component, "OnDisable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component component in go._components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (!component._destroyed)
                {
                    Awaken(component);
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf && go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component component in go._components.ToArray())
            {
                Disable(component);
                (component as MonoBehaviour)?.StopAllCoroutines();
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void StartCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
            coroutine.Step();
        }

        internal static int EndOfFrameTarget => _phase != Phase.Idle && _phase < Phase.EndOfFrame ? Time.frameCount : Time.frameCount + 1;

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object target)
        {
            if (target != null && !_pendingDestroy.Contains(target))
            {
                _pendingDestroy.Add(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    Deactivate(go);
                    SendOnDestroy(go);
                    MarkDestroyed(go);
                    go.transform.Detach();
                    break;
                case Transform transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.", transform);
                    break;
                case Component component:
                    Disable(component);
                    (component as MonoBehaviour)?.StopAllCoroutines();
                    if (component._awoken)
                    {
                        Messages.Send(component, "OnDestroy");
                    }
                    component._destroyed = true;
                    component.gameObject._components.Remove(component);
                    break;
                case ScriptableObject asset:
                    asset.DestroyNow();
                    break;
                default:
                    target._destroyed = true;
                    break;
            }
        }

        private static void SendOnDestroy(GameObject go)
        {
            foreach (Component component in go._components.ToArray())
            {
                if (component._awoken && !component._destroyed)
                {
                    Messages.Send(component, "OnDestroy");
                }
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                SendOnDestroy(child.gameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Component component in go._components)
            {
                component._destroyed = true;
            }
            go._destroyed = true;
            GameObject.Unregister(go);
            foreach (Transform child in go.transform._children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        private static void FlushDestroy()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object[] batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (Object target in batch)
                {
                    DestroyNow(target);
                }
            }
            _updatables.RemoveAll(component => component._destroyed);
            _coroutines.RemoveAll(coroutine => coroutine.Done);
        }

        private static void DestroyAll()
        {
            foreach (GameObject go in GameObject.AllGameObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject asset in ScriptableObject._live.ToArray())
            {
                asset.DestroyNow();
            }
            FlushDestroy();
        }

        #endregion

        #region Queries

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (ScriptableObject asset in ScriptableObject._live.ToArray())
                {
                    if (type.IsInstanceOfType(asset) && !asset._destroyed)
                    {
                        yield return asset;
                    }
                }
                yield break;
            }
            // From each root down, leaving out inactive branches whole when they are not asked for.
            var results = new List<Object>();
            foreach (GameObject root in GameObject.Roots)
            {
                Collect(root, type, includeInactive, results);
            }
            foreach (Object result in results)
            {
                yield return result;
            }
        }

        private static void Collect(GameObject go, Type type, bool includeInactive, List<Object> results)
        {
            if (go._destroyed || !includeInactive && !go._activeSelf)
            {
                return;
            }
            if (type.IsInstanceOfType(go))
            {
                results.Add(go);
            }
            for (int i = 0; i < go._components.Count; i++)
            {
                Component component = go._components[i];
                if (!component._destroyed && type.IsInstanceOfType(component))
                {
                    results.Add(component);
                }
            }
            foreach (Transform child in go.transform._children)
            {
                Collect(child.gameObject, type, includeInactive, results);
            }
        }

        #endregion

        #region Helpers

        private static void SendToUpdatables(string message)
        {
            foreach (Component component in _updatables.ToArray())
            {
                if (!component._destroyed && component._started && component._enabledState)
                {
                    Messages.Send(component, message);
                }
            }
        }

        private static int LoadOrder(RuntimeInitializeLoadType type) => type switch
        {
            RuntimeInitializeLoadType.SubsystemRegistration => 0,
            RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
            RuntimeInitializeLoadType.BeforeSplashScreen => 2,
            _ => 3,
        };

        private static void RunStatic(MethodInfo method)
        {
            try
            {
                method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static IEnumerable<Assembly> GameAssemblies()
        {
            string engine = typeof(Object).Assembly.GetName().Name;
            var seen = new Dictionary<string, Assembly>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (Assembly.GetEntryAssembly() != null)
            {
                pending.Enqueue(Assembly.GetEntryAssembly());
            }
            while (pending.Count > 0)
            {
                Assembly assembly = pending.Dequeue();
                string name = assembly.GetName().Name;
                if (assembly.IsDynamic || seen.ContainsKey(name) || name.StartsWith("System") || name.StartsWith("Microsoft") || name == "netstandard" || name == "mscorlib")
                {
                    continue;
                }
                seen[name] = assembly;
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (!seen.ContainsKey(reference.Name) && !reference.Name.StartsWith("System") && !reference.Name.StartsWith("Microsoft"))
                    {
                        try
                        {
                            pending.Enqueue(Assembly.Load(reference));
                        }
                        catch (Exception)
                        {
                            // a reference that is not deployed beside the program cannot hold game code
                        }
                    }
                }
            }
            return seen.Values.Where(a => a.GetName().Name != engine && a.GetReferencedAssemblies().Any(r => r.Name == engine));
        }

        #endregion
    }
}
