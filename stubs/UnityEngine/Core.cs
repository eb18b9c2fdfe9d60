// Stand-in for the Unity engine's core: objects, components, transforms, the lifecycle, time, input and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in one process: GameObjects register in Host's shared lists
    /// when built, and Host.Frame runs each frame as Start, fixed-step FixedUpdate, Update, due
    /// Invoke calls, coroutines, queued destroys, then any pending scene load. Messages are found
    /// by name through reflection on any method of at most one parameter, and exceptions are
    /// printed rather than thrown. Instantiate copies a whole tree and remaps references inside it,
    /// while Awake is held back during a scene build or clone until the tree exists.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj, float t = 0)
        {
            if (obj != null)
            {
                Host.destroys.Add((obj, Time.time + t));
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // Marks the root of whatever tree the object is in, so a child keeps its whole
            // hierarchy alive, whereas Unity accepts only root objects and warns otherwise.
            go.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Host.SceneComponents().OfType<T>().Where(c => c is not Component k || k.gameObject.activeInHierarchy).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, null, Quaternion.identity);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, null, Quaternion.identity);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, position, rotation);
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep, isPrefab;
        bool active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Beyond the flag, only activation does anything, awaking components not yet awoken; no
        /// OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value)
            {
                Host.AwakeTree(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Host.FillEmpty(c, 0);
            Host.Awake(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Host.Tree(this).Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
            internal set { owner = value; }
        }

        public Transform transform => owner.transform;

        /// <summary>
        /// Setting name on a component writes the base field, and this getter still reads the game
        /// object's name, so the set has no visible effect; Unity renames the game object.
        /// </summary>
        public override string name => owner.name;

        public string tag => owner.tag;

        public bool CompareTag(string t) => owner.tag == t;

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Changing this sends no OnEnable or OnDisable, unlike Unity; it only gates Start and the
        /// per-frame messages.
        /// </summary>
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Time.time + time));

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            Coroutine c = StartCoroutine((IEnumerator)Host.Call(this, methodName));
            c.method = methodName;
            return c;
        }

        public void StopCoroutine(string methodName) => Host.coroutines.RemoveAll(c => c.owner == this && c.method == methodName);
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized]
        Transform parentTransform;
        [NonSerialized]
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string method;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Host.Report(e);
            }
            frame = Time.frameCount;
            // Only WaitForSeconds delays past the next frame. Any other yielded value, even a
            // nested routine, resumes next frame, whereas Unity waits for a nested coroutine to
            // finish.
            resumeAt = routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public static class Time
    {
        /// <summary>
        /// Every frame advances game time by exactly this much times timeScale, whereas Unity's
        /// deltaTime follows the real frame rate.
        /// </summary>
        public const float frameStep = 1f / 60f;
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        B,
        H,
        J,
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.keys.Contains(key);

        public static float GetAxis(string axisName) => Host.axes.TryGetValue(axisName, out float v) ? v : 0;
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static string persistentDataPath
        {
            get
            {
                // The folder is a fixed name under local application data and is created on each
                // read, not Unity's path built from company and product names.
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "WaveShooter");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Sends OnApplicationQuit at once and only sets the flag read by Host.quitting, so the
        /// host loop must stop itself; Unity ends the player.
        /// </summary>
        public static void Quit()
        {
            foreach (Component c in Host.SceneComponents().ToList())
            {
                Host.Call(c, "OnApplicationQuit");
            }
            Host.quit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            JsonObject json = new JsonObject();
            foreach (FieldInfo f in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Values go through System.Text.Json defaults, which write public properties but
                // not fields, so a nested class holding only fields comes out as {}; Unity writes
                // its fields.
                json[f.Name] = JsonSerializer.SerializeToNode(f.GetValue(obj), f.FieldType);
            }
            return json.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json)
        {
            // Field initializers and constructors are skipped, so fields absent from the JSON stay
            // zero or null, unlike Unity, which keeps their default values.
            object obj = RuntimeHelpers.GetUninitializedObject(typeof(T));
            JsonObject node = JsonNode.Parse(json).AsObject();
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (node.TryGetPropertyValue(f.Name, out JsonNode value))
                {
                    f.SetValue(obj, value.Deserialize(f.FieldType));
                }
            }
            return (T)obj;
        }
    }

    // The host's side of the engine: the frame loop, scenes, input and prefabs, for the example and the tests.
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static List<(MonoBehaviour target, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool quit;
        static Action[] scenes = new Action[0];
        static int building, pendingScene = -1;
        static float fixedTime;
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static bool quitting => quit;

        public static void RegisterScenes(params Action[] builders)
        {
            foreach (GameObject go in objects.ToList())
            {
                DestroyNow(go);
            }
            objects.Clear();
            destroys.Clear();
            invokes.Clear();
            coroutines.Clear();
            keys.Clear();
            axes.Clear();
            quit = false;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            scenes = builders;
        }

        public static void PressKey(KeyCode key) => keys.Add(key);

        public static void FeedAxis(string axisName, float value) => axes[axisName] = value;

        public static void SendAction(GameObject player, string action, float x = 1, float y = 0)
        {
            InputSystem.PlayerInput input = player.GetComponent<InputSystem.PlayerInput>();
            if (input != null && input.enabled)
            {
                SendMessage(player, "On" + action, new InputSystem.InputValue(new Vector2(x, y)));
            }
        }

        public static GameObject KeepAsPrefab(GameObject go)
        {
            go.isPrefab = true;
            return go;
        }

        public static void Frame()
        {
            Time.deltaTime = Time.frameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour mb in Ordered().OfType<MonoBehaviour>())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedTime -= Time.fixedDeltaTime;
                Run("FixedUpdate");
            }
            Run("Update");
            var dueInvokes = invokes.Where(i => i.at <= Time.time).ToList();
            invokes = invokes.Where(i => i.at > Time.time).ToList();
            foreach (var i in dueInvokes)
            {
                if (i.target != null)
                {
                    Call(i.target, i.method);
                }
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                }
                else if (c.frame < Time.frameCount && c.resumeAt <= Time.time)
                {
                    c.Step();
                }
            }
            coroutines.RemoveAll(c => c.done);
            var dueDestroys = destroys.Where(d => d.at <= Time.time).ToList();
            destroys = destroys.Where(d => d.at > Time.time).ToList();
            foreach (var d in dueDestroys)
            {
                DestroyNow(d.obj);
            }
            if (pendingScene >= 0)
            {
                int scene = pendingScene;
                pendingScene = -1;
                foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keep).ToList())
                {
                    DestroyNow(go);
                }
                building++;
                scenes[scene]();
                building--;
                foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
                {
                    AwakeTree(go);
                }
            }
            keys.Clear();
            axes.Clear();
        }

        static void Run(string method)
        {
            foreach (Component c in Ordered())
            {
                if ((c is not Behaviour b || b.isActiveAndEnabled) && (c is not MonoBehaviour mb || mb.started) && !c.destroyed)
                {
                    Call(c, method);
                }
            }
        }

        static List<Component> Ordered()
        {
            List<Component> all = SceneComponents().Where(c => c.gameObject.activeInHierarchy).ToList();
            // Scripts get each message before built-in components, so NavMeshAgent and Animator
            // update after every script's Update of the same frame; Unity sets its own order.
            return all.OfType<MonoBehaviour>().Cast<Component>().Concat(all.Where(c => c is not MonoBehaviour)).ToList();
        }

        internal static IEnumerable<Component> SceneComponents() => objects.ToList().Where(g => !g.destroyed && !g.transform.root.gameObject.isPrefab).SelectMany(g => g.components.ToList()).Where(c => !c.destroyed);

        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
            {
                foreach (GameObject g in Tree(child.gameObject))
                {
                    yield return g;
                }
            }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null)
            {
                e = t.InnerException;
            }
            string at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Console.WriteLine(e.GetType().Name + ": " + e.Message + " " + at);
        }

        internal static object Call(Component target, string method, object arg = null)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                }
                methods[(type, method)] = m;
            }
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Report(e);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string method, object arg = null)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                Call(mb, method, arg);
            }
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && building == 0 && !c.destroyed && !c.transform.root.gameObject.isPrefab && c.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            foreach (GameObject g in Tree(go).ToList())
            {
                foreach (Component c in g.components.ToList())
                {
                    Awake(c);
                }
            }
        }

        /// <summary>
        /// Neither OnDisable nor OnDestroy is sent, unlike Unity, which sends both before an object
        /// goes.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (GameObject g in Tree(go).ToList())
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c && c is not Transform)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            building++;
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                CopyFields(pair.Key, pair.Value, map);
                if (pair.Key is Behaviour b)
                {
                    ((Behaviour)pair.Value).enabled = b.enabled;
                }
            }
            building--;
            clone.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation;
            }
            AwakeTree(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActive(source.activeSelf);
            map[source] = go;
            foreach (Component c in source.components)
            {
                map[c] = c == source.transform ? go.transform : go.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static bool IsStub(Type t) => t.Assembly == typeof(Host).Assembly;

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // For game scripts only public fields pass, so the private serialized fields
                    // Unity would copy keep their defaults in a clone.
                    if (!f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType) && (IsStub(t) || f.IsPublic))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool Serializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum;

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = f.GetValue(from);
                if (Copyable(f.FieldType, value))
                {
                    f.SetValue(to, Copy(value, map));
                }
            }
        }

        static bool Copyable(Type t, object value) => value == null || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || value is IList || Serializable(t);

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case IList list:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        copy.Add(Copy(item, map));
                    }
                    return copy;
            }
            Type t = value.GetType();
            if (t.IsValueType || t == typeof(string) || !Serializable(t))
            {
                return value;
            }
            object clone = RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(clone, Copy(f.GetValue(value), map));
                }
            }
            return clone;
        }

        internal static void FillEmpty(object target, int depth)
        {
            if (depth > 6 || IsStub(target.GetType()) && !Serializable(target.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        value = "";
                    }
                    else if (t.IsArray)
                    {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || Serializable(t) && t.IsClass && !typeof(Object).IsAssignableFrom(t))
                    {
                        value = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                        FillEmpty(value, depth + 1);
                    }
                    f.SetValue(target, value);
                }
            }
        }

        internal static void LoadScene(int index) => pendingScene = index;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Runs the builder given to Host.RegisterScenes at this index at the end of the current
        /// frame, instead of loading a built scene.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => Host.LoadScene(sceneBuildIndex);
    }
}
