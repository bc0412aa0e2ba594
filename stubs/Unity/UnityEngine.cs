// Stand-in for the Unity engine (namespace UnityEngine): not Unity, but the members that src/ and
// the start call, each doing its work: objects and their hierarchy, the lifecycle and coroutines
// run by a player loop on a simulated clock, PlayerPrefs kept in a file, values and assets.
// No renderer and no sound card: a sound that plays is printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject copy = GameObject.Clone(source, map);
            copy.name = source.name + "(Clone)";
            foreach (Component component in map.Values.OfType<Component>())
            {
                component.Remap(map);
            }
            Player.Wake(copy);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is Component c ? c.transform : ((GameObject)(Object)copy).transform;
            t.position = position;
            t.localRotation = rotation;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Player.destroyQueue.Add(obj);
        }

        internal Object CloneObject() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool isAsset;

        /// <summary>
        /// Of the types passed, only RectTransform is looked at, to choose which transform to
        /// attach; Unity also adds a component of each listed type, which this stub does not.
        /// </summary>
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Player.objects.Add(this);
        }

        GameObject() { }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !isAsset && !destroyed
            && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Player.Changed(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (Player.loaded && activeInHierarchy) Player.WakeComponent(component);
            return component;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject { name = source.name, active = source.active };
            map[source] = copy;
            Player.objects.Add(copy);
            foreach (Component component in source.components)
            {
                Component c = component.CloneComponent();
                map[component] = c;
                copy.Attach(c);
            }
            foreach (Transform child in source.transform)
            {
                Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        internal virtual Component CloneComponent() => (Component)CloneObject();

        // Fields that point into the cloned tree are pointed at the clones.
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(this) is Object o && map.TryGetValue(o, out Object clone)) f.SetValue(this, clone);
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, enabledCalled, started;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!Player.loaded || !gameObject.activeInHierarchy) return;
                if (value) Player.WakeComponent(this);
                else if (enabledCalled) Player.Disable(this, false);
            }
        }

        internal override Component CloneComponent()
        {
            var c = (Behaviour)base.CloneComponent();
            c.awoken = c.enabledCalled = c.started = false;
            return c;
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // The lifecycle messages are found by name, as Unity does.
        internal void Call(string method)
        {
            if (!messages.TryGetValue((GetType(), method), out MethodInfo m))
            {
                for (Type t = GetType(); m == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[(GetType(), method)] = m;
            }
            try
            {
                m?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = this, routine = routine };
            Player.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }

        public void StopAllCoroutines() => Player.coroutines.ForEach(c => { if (c.owner == this) c.stopped = true; });
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped, done, waitsFixed;
        internal double resumeTime;
        internal int resumeFrame;

        internal void Step()
        {
            try
            {
                done = stopped || !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done) return;
            waitsFixed = routine.Current is WaitForFixedUpdate;
            // Any other yielded value resumes on the next frame, and that includes a Coroutine,
            // which in Unity would hold the caller until that coroutine has finished.
            resumeFrame = Player.frame + 1;
            resumeTime = routine.Current is WaitForSeconds w ? Player.time + w.seconds : 0;
        }
    }

    /// <summary>The host's part: the scene's objects, the lifecycle and the player loop.</summary>
    public static class Player
    {
        /// <summary>
        /// Each Frame moves the clock by exactly 1/60 s, and fixed time by 0.02 s steps, where
        /// Unity measures the real time that has passed.
        /// </summary>
        const float FrameTime = 1f / 60f, FixedTime = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static bool loaded;
        internal static int frame;
        internal static double time, fixedTime;
        public static bool quit { get; internal set; }

        /// <summary>Ends the scene that is loaded and opens the save folder for the next.</summary>
        public static void Reset(string saveFolder)
        {
            objects.ToList().ForEach(MarkDestroyed); coroutines.Clear(); destroyQueue.Clear(); pressed.Clear(); keysDown.Clear();
            loaded = quit = false; frame = 0; time = fixedTime = 0;
            Directory.CreateDirectory(saveFolder);
            Application.persistentDataPath = Path.GetFullPath(saveFolder);
            PlayerPrefs.Load();
        }

        /// <summary>A prefab is an asset: it never wakes, only its clones do.</summary>
        public static void Prefab(GameObject go)
        {
            go.isAsset = true;
            objects.Remove(go);
        }

        public static IEnumerable<GameObject> Roots => objects.Where(o => o.transform.parentTransform == null && !o.destroyed).ToList();

        public static void Load()
        {
            loaded = true;
            foreach (GameObject go in objects.ToList())
            {
                foreach (Component c in go.components.ToList())
                {
                    if (go.activeInHierarchy) WakeComponent(c);
                }
            }
            StartAll();
        }

        public static void Press(KeyCode key) => pressed.Add(key);

        public static void Frame()
        {
            frame++;
            time += FrameTime;
            keysDown = pressed;
            pressed = new HashSet<KeyCode>();
            while (fixedTime + FixedTime <= time + 1e-9)
            {
                fixedTime += FixedTime;
                RunCoroutines(true);
            }
            StartAll();
            foreach (Behaviour b in Behaviours())
            {
                // Update is the only per-frame message sent; FixedUpdate and LateUpdate, which
                // Unity also sends, are never called by this stub.
                if (b.enabledCalled) b.Call("Update");
            }
            RunCoroutines(false);
            DestroyQueued();
            keysDown.Clear();
        }

        public static void Run(float seconds)
        {
            double end = time + seconds - 1e-9;
            while (time < end && !quit) Frame();
        }

        /// <summary>Lets time run until no coroutine is waiting, at most maxSeconds.</summary>
        public static void RunUntilIdle(float maxSeconds = 60f)
        {
            double end = time + maxSeconds;
            do Frame(); while (time < end && !quit && coroutines.Count > 0);
        }

        static IEnumerable<Behaviour> Behaviours() => objects.ToList().SelectMany(o => o.components.OfType<Behaviour>().ToList());

        static void StartAll()
        {
            foreach (Behaviour b in Behaviours())
            {
                if (!b.enabledCalled || b.started) continue;
                b.started = true;
                b.Call("Start");
            }
        }

        static void RunCoroutines(bool fixedStep)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.stopped || c.done || c.waitsFixed != fixedStep) continue;
                if (!fixedStep && (c.resumeFrame > frame || c.resumeTime > time + 1e-9)) continue;
                c.Step();
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static void DestroyQueued()
        {
            List<Object> queue = destroyQueue;
            destroyQueue = new List<Object>();
            foreach (Object obj in queue)
            {
                // No OnDestroy message is sent on destruction here, unlike Unity, which sends
                // OnDestroy to the scripts it destroys.
                if (obj is GameObject go && !go.destroyed)
                {
                    if (go.activeInHierarchy) Sleep(go);
                    MarkDestroyed(go);
                    go.transform.SetParent(null, false);
                }
                else if (obj is Component c && !c.destroyed)
                {
                    if (c is Behaviour b && b.enabledCalled) Disable(b, true);
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            go.components.ForEach(c => c.destroyed = true);
            objects.Remove(go);
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
        }

        internal static void Changed(GameObject go, bool wasActive)
        {
            if (!loaded) return;
            bool now = go.activeInHierarchy;
            if (!wasActive && now) Wake(go);
            else if (wasActive && !now) Sleep(go);
        }

        internal static void Wake(GameObject go)
        {
            if (!loaded) return;
            foreach (Component c in go.components.ToList())
            {
                if (go.activeInHierarchy) WakeComponent(c);
            }
            foreach (Transform child in go.transform) Wake(child.gameObject);
        }

        internal static void WakeComponent(Component c)
        {
            if (c is not Behaviour b) return;
            if (!b.awoken)
            {
                b.awoken = true;
                b.Call("Awake");
            }
            if (b.enabled && !b.enabledCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledCalled = true;
                b.Call("OnEnable");
            }
        }

        static void Sleep(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.enabledCalled) Disable(b, true);
            }
            foreach (Transform child in go.transform) Sleep(child.gameObject);
        }

        internal static void Disable(Behaviour b, bool stopCoroutines)
        {
            b.enabledCalled = false;
            if (stopCoroutines) (b as MonoBehaviour)?.StopAllCoroutines();
            b.Call("OnDisable");
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // World position is only the parent's position plus the local one; the parent's
            // rotation and scale are ignored, where Unity applies both.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            // Only the position is kept; Unity keeps the world rotation and scale as well.
            if (worldPositionStays) position = world;
            Player.Changed(gameObject, was);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, while Unity also reorders root objects within
            // the scene.
            if (parentTransform == null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component CloneComponent()
        {
            var t = (Transform)base.CloneComponent();
            t.parentTransform = null;
            t.children = new List<Transform>();
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // The size goes straight into sizeDelta, whereas Unity works it out from the anchors
            // and the parent's size, which this stub does not model.
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    /// <summary>Kept as its Euler angles: nothing here renders a rotation.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color green => new Color(0, 1, 0);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(To(c.r), To(c.g), To(c.b), To(c.a));
        static byte To(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Player.keysDown.Contains(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);

        /// <summary>As in Unity, an exception in a script is logged and the player loop goes on.</summary>
        public static void LogException(Exception e) => LogError(e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = ".";
        /// <summary>
        /// Stored only: the frame length here is fixed and ignores this value, unlike in Unity.
        /// </summary>
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Prints the address instead of opening it, as Unity would.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("open url: " + url);
        /// <summary>
        /// Only sets Player.quit, which ends Run and RunUntilIdle; Unity ends the player itself.
        /// </summary>
        public static void Quit() => Player.quit = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    /// <summary>Kept in prefs.json under Application.persistentDataPath, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs = new Dictionary<string, string>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        internal static void Load()
        {
            prefs = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }

        static void Set(string key, string value)
        {
            prefs[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static bool HasKey(string key) => prefs.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (prefs.Remove(key)) File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }

        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, value);
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        /// <summary>
        /// loop and outputAudioMixerGroup have no effect here, while Unity honours both when it
        /// plays the clip.
        /// </summary>
        public void Play()
        {
            Console.WriteLine($"sound: {clip?.name} at volume {volume:0.##}");
        }

        public void Stop()
        {
            Console.WriteLine($"sound stopped: {clip?.name}");
        }
    }

    public class Animator : Behaviour
    {
        public string state { get; private set; }
        /// <summary>
        /// Records the state name only; Unity also plays that state's animation.
        /// </summary>
        public void Play(string stateName) => state = stateName;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
