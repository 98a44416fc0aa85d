// Stand-in for the game engine's core (UnityEngine): objects and their hierarchy, the scripts' life
// cycle, coroutines, invokes and the frame loop. Written from what src/ calls; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        /// <summary>
        /// Unity overloads == so that a destroyed object compares equal to null. No such operator
        /// exists here, so a destroyed object stays non-null, and only this flag marks it.
        /// </summary>
        internal bool destroyed;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        // Copies the whole hierarchy; a component asks for the same component on the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = original as GameObject ?? ((Component)(object)original).gameObject;
            GameObject copy = Engine.Clone(go, parent);
            if (original is GameObject)
            {
                return copy as T;
            }
            return copy.components[go.components.IndexOf((Component)(object)original)] as T;
        }

        // Happens at the end of the frame.
        public static void Destroy(Object obj)
        {
            Engine.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.keep = true;
        }

        public override string ToString()
        {
            // Unity's ToString gives the name followed by the type in parentheses. This stub gives
            // the name alone.
            return name;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        internal bool inScene;
        bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool root)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (root)
            {
                Engine.AddRoot(this);
            }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!active || destroyed)
                {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null ? inScene : parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (!was && now)
            {
                Engine.Wake(this);
            }
            else if (was && !now)
            {
                Engine.Sleep(this);
            }
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T)
                {
                    return c as T;
                }
            }
            return null;
        }

        // Adds a component without waking it: scripts wake with their scene or on SetActive.
        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // Unity runs Awake, and OnEnable if the object is active, inside AddComponent itself.
            // Here the new component waits for Wake instead.
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null in this stub, since no tag list is checked.
            // Unity throws for an undefined tag.
            foreach (GameObject go in Engine.ActiveObjects())
            {
                if (go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In this stub, enabled is a plain field, so setting it sends no OnEnable or OnDisable and
        /// stops no coroutine. Unity's enabled property does send these messages.
        /// </summary>
        public bool enabled = true;
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
        }

        internal Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public void SetParent(Transform value)
        {
            if (_parent != null)
            {
                _parent.children.Remove(this);
            }
            else
            {
                Engine.roots.Remove(gameObject);
                gameObject.inScene = false;
            }
            // SetParent leaves localPosition as it was, so the world position shifts with the new
            // parent. Unity's SetParent(Transform) keeps the world position by default.
            _parent = value;
            if (value != null)
            {
                value.children.Add(this);
            }
            else
            {
                Engine.AddRoot(gameObject);
            }
        }

        // World position; scale and rotation of the parents are left out.
        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        internal Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        // "a/b" paths; inactive children are found too.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;

        public void StartCoroutine(IEnumerator routine)
        {
            // This stub returns nothing, while Unity returns a Coroutine handle. It also starts
            // the routine on an inactive object, where Unity refuses and logs an error.
            Coroutine c = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(c);
            Engine.Step(c);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Engine.Invoke { owner = this, method = methodName, at = Engine.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        }
    }

    internal sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// The engine's part, for the player host and the tests only: scenes and prefabs, the mouse and
    /// the frame loop.
    /// </summary>
    public static class Engine
    {
        internal class Invoke
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float rate;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<KeyValuePair<string, GameObject>> prefabs = new List<KeyValuePair<string, GameObject>>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invoke> invokes = new List<Invoke>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly Queue<Action> mainThread = new Queue<Action>();
        internal static AsyncOperation pendingLoad;
        internal static double time;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        // The prefab leaves the scene: it never wakes, only its copies do.
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            roots.Remove(prefab);
            prefab.inScene = false;
            prefabs.Add(new KeyValuePair<string, GameObject>(path, prefab));
        }

        // Destroys the current scene but what is kept across loads, builds the named one and wakes it.
        public static void LoadScene(string name)
        {
            foreach (GameObject go in roots.ToArray())
            {
                if (!go.keep)
                {
                    DestroyNow(go);
                }
            }
            int first = roots.Count;
            scenes[name]();
            Log("[scene] " + name);
            foreach (GameObject go in roots.GetRange(first, roots.Count - first))
            {
                if (go.activeInHierarchy)
                {
                    Wake(go);
                }
            }
        }

        // The mouse as the next frame sees it, in screen units.
        public static void SetMouse(float x, float y, bool down)
        {
            Input.next = new Vector3(x, y);
            Input.nextDown = down;
        }

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            Input.NextFrame();
            List<MonoBehaviour> scripts = ActiveScripts();
            foreach (MonoBehaviour mb in scripts)
            {
                if (!mb.started && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in scripts)
            {
                if (mb.started && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                }
                else if (time >= c.resumeAt - 1e-6 && coroutines.Contains(c))
                {
                    Step(c);
                }
            }
            foreach (Invoke i in invokes.ToArray())
            {
                if (time >= i.at - 1e-6 && invokes.Contains(i))
                {
                    i.at += i.rate;
                    Send(i.owner, i.method);
                }
            }
            DG.Tweening.DOTween.Update(deltaTime);
            while (true)
            {
                Action action;
                lock (mainThread)
                {
                    if (mainThread.Count == 0)
                    {
                        break;
                    }
                    action = mainThread.Dequeue();
                }
                Guard(action);
            }
            // Only GameObjects are taken down here, so a component passed to Destroy stays on its
            // object. Unity removes just that component.
            foreach (Object obj in pendingDestroy.ToArray())
            {
                GameObject go = obj as GameObject;
                if (go != null && !go.destroyed)
                {
                    DestroyNow(go);
                }
            }
            pendingDestroy.Clear();
            AsyncOperation load = pendingLoad;
            if (load != null)
            {
                if (load.progress < 0.9f)
                {
                    load.progress = 0.9f;
                }
                else if (load.allowSceneActivation)
                {
                    pendingLoad = null;
                    load.progress = 1;
                    LoadScene(load.sceneName);
                }
            }
        }

        // The game goes to the background (true) or comes back (false).
        public static void Pause(bool paused)
        {
            Broadcast("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        // Quits and forgets everything: the next scene starts a new game with the given saved data.
        public static void Reset(string prefsPath)
        {
            Quit();
            UnityEngine.Networking.NetworkClient.ShutdownAll();
            UnityEngine.Networking.NetworkServer.Shutdown();
            foreach (GameObject go in roots.ToArray())
            {
                DestroyNow(go);
            }
            roots.Clear();
            prefabs.Clear();
            scenes.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            lock (mainThread)
            {
                mainThread.Clear();
            }
            pendingLoad = null;
            time = 0;
            Resources.cache.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            PlayerPrefs.Open(prefsPath);
        }

        public static IList<GameObject> Roots
        {
            get { return roots.AsReadOnly(); }
        }

        // A scene path such as "Canvas/menuPanel/setBtn"; inactive objects are found too.
        public static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            GameObject root = roots.Find(go => go.name == first);
            if (root == null || slash < 0)
            {
                return root;
            }
            Transform t = root.transform.Find(path.Substring(slash + 1));
            return t == null ? null : t.gameObject;
        }

        // Runs an action on the main thread in the next frame's network step.
        internal static void Post(Action action)
        {
            lock (mainThread)
            {
                mainThread.Enqueue(action);
            }
        }

        internal static void Log(string line)
        {
            Console.Out.WriteLine(line);
            Console.Out.Flush();
        }

        // As in the engine, an exception in a script is logged and the frame goes on.
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                string trace = e.StackTrace ?? string.Empty;
                int end = trace.IndexOf('\n');
                Log("[exception] " + e.GetType().Name + ": " + e.Message + " " + (end < 0 ? trace : trace.Substring(0, end)).Trim());
            }
        }

        internal static void AddRoot(GameObject go)
        {
            roots.Add(go);
            go.inScene = true;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            string key = mb.GetType().FullName + "." + message;
            MethodInfo method;
            if (!methods.TryGetValue(key, out method))
            {
                method = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[key] = method;
            }
            if (method != null)
            {
                Guard(() => method.Invoke(mb, method.GetParameters().Length == args.Length ? args : null));
            }
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in ActiveScripts())
            {
                Send(mb, message, args);
            }
        }

        internal static void Step(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            WaitForSeconds wait = c.routine.Current as WaitForSeconds;
            c.resumeAt = time + (wait == null ? 0 : wait.seconds);
            if (wait == null)
            {
                c.resumeAt += 1e-5;
            }
        }

        // Awake once, then OnEnable, for every script that is now active, in hierarchy order.
        internal static void Wake(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || !go.activeInHierarchy)
                {
                    continue;
                }
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && !mb.enableCalled && go.activeInHierarchy)
                {
                    mb.enableCalled = true;
                    Send(mb, "OnEnable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Wake(child.gameObject);
                }
            }
        }

        // OnDisable for every script that goes inactive; its coroutines stop.
        internal static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.enableCalled)
                {
                    mb.enableCalled = false;
                    coroutines.RemoveAll(co => co.owner == mb);
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Sleep(child.gameObject);
                }
            }
        }

        static void DestroyNow(GameObject go)
        {
            if (go.activeInHierarchy)
            {
                Sleep(go);
            }
            if (go.transform.parent != null)
            {
                go.transform.parent.children.Remove(go.transform);
            }
            roots.Remove(go);
            // Scripts get OnDisable through Sleep but never OnDestroy in this stub. Unity sends
            // OnDestroy to each script it destroys.
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                invokes.RemoveAll(i => i.owner == c);
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        internal static IEnumerable<GameObject> ActiveObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                stack.Push(roots[i].transform);
            }
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.activeSelf || t.gameObject.destroyed)
                {
                    continue;
                }
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(t.children[i]);
                }
            }
        }

        static List<MonoBehaviour> ActiveScripts()
        {
            var scripts = new List<MonoBehaviour>();
            foreach (GameObject go in ActiveObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour)
                    {
                        scripts.Add((MonoBehaviour)c);
                    }
                }
            }
            return scripts;
        }

        // Instantiate: new components whose public and [SerializeField] fields are copied, with
        // references inside the copied hierarchy pointed at the copies.
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            if (copy.activeInHierarchy)
            {
                Wake(copy);
            }
            return copy;
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false);
            copy.tag = original.tag;
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components)
            {
                if (!(c is Transform))
                {
                    map[c] = copy.AddComponent(c.GetType());
                }
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
            }
            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            Assembly stubs = typeof(Engine).Assembly;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(t.Assembly == stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    object value = f.GetValue(from);
                    if (value is UnityEngine.Events.UnityEvent)
                    {
                        continue;
                    }
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped))
                    {
                        value = mapped;
                    }
                    else if (value is Object[])
                    {
                        var array = (Object[])((Object[])value).Clone();
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (array[i] != null && map.TryGetValue(array[i], out mapped))
                            {
                                array[i] = mapped;
                            }
                        }
                        value = array;
                    }
                    else if (value != null && !(value is ValueType || value is string || value is Object))
                    {
                        continue;
                    }
                    f.SetValue(to, value);
                }
            }
        }
    }
}
