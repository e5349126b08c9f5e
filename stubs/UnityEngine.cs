// A plain stand-in for the Unity engine, not a rebuild of it: only the types and members that the
// scripts in src/ call, plus the few that the start and the tests need to build a scene, feed input
// and run frames (Application.Start and Application.RunFrame). Camera.Render only fills sprite
// rectangles with their colour; audio and particles only record that they play.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageWriteSharp;

namespace UnityEngine {

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0.0f) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero {
            get { return new Vector3(0, 0, 0); }
        }

        public override string ToString() {
            // Prints x and y only, to two decimals; Unity's Vector3 also prints z.
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
        }
    }

    /// <summary>
    /// Holds the angles only; rendering ignores rotation.
    /// </summary>
    public struct Quaternion {
        /// <summary>
        /// Angles are stored exactly as given. Unity keeps a real quaternion and reads eulerAngles
        /// back within 0 to 360.
        /// </summary>
        public Vector3 eulerAngles;
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1.0f) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// Keeps the extents only; nothing reads the center.
    /// </summary>
    public struct Bounds {
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) {
            extents = new Vector3(size.x / 2, size.y / 2, size.z / 2);
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct LayerMask {
        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }

    public static class Mathf {
        public static float Clamp(float value, float min, float max) {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }

        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    }

    public static class Random {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed) { _random = new System.Random(seed); }

        /// <summary>
        /// The max is never returned here, since NextDouble stays below 1. Unity's float Range can
        /// return the max.
        /// </summary>
        public static float Range(float min, float max) {
            return min + (float)_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// The max is exclusive.
        /// </summary>
        public static int Range(int min, int max) { return _random.Next(min, max); }
    }

    public static class Time {
        public static float time;
        /// <summary>
        /// Every frame is exactly 1/60 s, and time moves only in RunFrame. Unity measures the real
        /// frame time.
        /// </summary>
        public static float deltaTime = 1.0f / 60.0f;
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    /// <summary>
    /// The host sets these; the wheel and the button press last one frame.
    /// </summary>
    public static class Input {
        public static Vector3 mousePosition;
        public static float scrollWheel;
        public static bool mouseDown;

        public static float GetAxis(string axisName) {
            return axisName == "Mouse ScrollWheel" ? scrollWheel : 0.0f;
        }

        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1920 x 1080, where Unity reports the actual window size.
        /// </summary>
        public const int width = 1920;
        public const int height = 1080;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public static class Application {
        /// <summary>
        /// This is the working directory, while in the editor Unity points it at the project's
        /// Assets folder.
        /// </summary>
        public static string dataPath = Directory.GetCurrentDirectory();

        private static Action[] _levels = new Action[0];
        private static int _nextLevel = -1;

        public static int loadedLevel { get; private set; }

        public static int levelCount {
            get { return _levels.Length; }
        }

        public static void LoadLevel(int index) { _nextLevel = index; }

        /// <summary>
        /// Host: drops every object, registers one builder a level and loads level 0 at the next frame.
        /// </summary>
        public static void Start(params Action[] levels) {
            GameObject.Scene.Clear();
            _levels = levels;
            LoadLevel(0);
        }

        /// <summary>
        /// Host: runs one frame. A pending level replaces every object that is not kept, then
        /// Start, Update and the coroutines run on active objects in the order they were made.
        /// </summary>
        public static void RunFrame() {
            if(_nextLevel >= 0) {
                GameObject.Scene.RemoveAll(go => !go.Kept);
                loadedLevel = _nextLevel;
                _nextLevel = -1;
                _levels[loadedLevel]();
            }

            Time.time += Time.deltaTime;
            GameObject[] scene = GameObject.Scene.ToArray();

            ForEachActive(scene, b => {
                // Start runs here even for a behaviour whose enabled is false. Unity waits until
                // the script is enabled.
                if(!b.Started) {
                    b.Started = true;
                    b.Call("Start");
                }
            });
            ForEachActive(scene, b => {
                if(b.Started && b.enabled) {
                    b.Call("Update");
                }
            });
            // Coroutines of an inactive object are only paused and go on when it is reactivated.
            // Unity stops them when their object is deactivated.
            ForEachActive(scene, b => b.Resume());

            Input.scrollWheel = 0.0f;
            Input.mouseDown = false;
        }

        // Activity is read at each behaviour's turn, since a script may hide an object during a pass.
        private static void ForEachActive(GameObject[] scene, Action<MonoBehaviour> act) {
            foreach(GameObject go in scene) {
                foreach(MonoBehaviour b in go.Behaviours()) {
                    if(go.Active) {
                        act(b);
                    }
                }
            }
        }
    }

    public class Object {
        internal bool Kept;

        public static void DontDestroyOnLoad(Object target) { target.Kept = true; }
    }

    public class GameObject : Object {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal bool Active = true;
        private readonly List<Component> _components = new List<Component>();

        public string name;
        public int layer;
        public readonly Transform transform;

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.Add(this);
        }

        public Renderer renderer {
            get { return GetComponent<Renderer>(); }
        }

        public static GameObject Find(string name) {
            return Scene.Find(go => go.Active && go.name == name);
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            _components.Add(component);
            if(Active && component is MonoBehaviour b) {
                b.Awaken();
            }
            return component;
        }

        public T GetComponent<T>() {
            foreach(Component c in _components) {
                if(c is T found) {
                    return found;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Awake runs at the first activation; Start waits for the next frame.
        /// </summary>
        public void SetActive(bool value) {
            Active = value;
            if(value) {
                foreach(MonoBehaviour b in Behaviours()) {
                    b.Awaken();
                }
            }
        }

        public void SendMessage(string methodName,
                SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            if(!Receive(methodName) && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal bool Receive(string methodName) {
            bool found = false;
            foreach(MonoBehaviour b in Behaviours()) {
                found |= b.Call(methodName);
            }
            return found;
        }

        internal MonoBehaviour[] Behaviours() {
            return _components.OfType<MonoBehaviour>().ToArray();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform {
            get { return gameObject.transform; }
        }

        public string name {
            get { return gameObject.name; }
        }

        public Renderer renderer {
            get { return gameObject.renderer; }
        }

        public AudioSource audio {
            get { return GetComponent<AudioSource>(); }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public void SendMessageUpwards(string methodName) {
            bool found = false;
            for(Transform t = transform; t != null; t = t.parent) {
                found |= t.gameObject.Receive(methodName);
            }
            if(!found) {
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
            }
        }
    }

    /// <summary>
    /// Holds the world position; a parent only links the hierarchy for SendMessageUpwards.
    /// </summary>
    public class Transform : Component {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation;
        public Transform parent;
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool Started;
        private bool _awoken;
        private readonly List<IEnumerator> _coroutines = new List<IEnumerator>();

        /// <summary>
        /// Runs to the first yield at once; each yield waits one frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) {
            if(routine.MoveNext()) {
                _coroutines.Add(routine);
            }
        }

        internal void Resume() {
            foreach(IEnumerator routine in _coroutines.ToArray()) {
                // Whatever is yielded counts as one frame. In Unity, a yielded wait instruction
                // such as WaitForSeconds holds the routine longer.
                if(!routine.MoveNext()) {
                    _coroutines.Remove(routine);
                }
            }
        }

        internal void Awaken() {
            if(!_awoken) {
                _awoken = true;
                Call("Awake");
            }
        }

        /// <summary>
        /// Calls a method without parameters, of any visibility, declared on this class or a base.
        /// </summary>
        internal bool Call(string methodName) {
            for(Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType) {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if(method != null) {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return true;
                }
            }
            return false;
        }
    }

    public class Camera : Behaviour {
        /// <summary>
        /// A plain field that the level builder sets. Unity's Camera.main finds the enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main;

        public float orthographicSize = 5.0f;
        public float aspect = (float)Screen.width / Screen.height;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        public Vector3 ScreenToWorldPoint(Vector3 position) {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x / Screen.width - 0.5f) * 2 * orthographicSize * aspect,
                c.y + (position.y / Screen.height - 0.5f) * 2 * orthographicSize, c.z + position.z);
        }

        /// <summary>
        /// Clears the target to black and fills, in sorting order, the world rectangle of each
        /// active sprite on a culled layer with its material colour.
        /// </summary>
        public void Render() {
            RenderTexture target = targetTexture;
            Array.Fill(target.Pixels, new Color(0, 0, 0));

            float height = orthographicSize * 2, width = height * aspect;
            float left = transform.position.x - width / 2, bottom = transform.position.y - height / 2;

            IEnumerable<SpriteRenderer> sprites = GameObject.Scene
                .Where(go => go.Active && (cullingMask & 1 << go.layer) != 0)
                .Select(go => go.GetComponent<SpriteRenderer>())
                .Where(r => r != null && r.sprite != null)
                .OrderBy(r => r.sortingOrder);

            foreach(SpriteRenderer r in sprites) {
                Vector3 p = r.transform.position, s = r.transform.localScale;
                Vector3 e = r.sprite.bounds.extents;
                float ex = e.x * Math.Abs(s.x), ey = e.y * Math.Abs(s.y);

                int x0 = Pixel(p.x - ex - left, width, target.width);
                int x1 = Pixel(p.x + ex - left, width, target.width);
                int y0 = Pixel(p.y - ey - bottom, height, target.height);
                int y1 = Pixel(p.y + ey - bottom, height, target.height);

                for(int y = y0; y < y1; y++) {
                    // The colour overwrites the pixels, alpha included, with no blending. Unity
                    // blends sprites by their alpha.
                    Array.Fill(target.Pixels, r.material.color, y * target.width + x0, x1 - x0);
                }
            }
        }

        // The first pixel whose center lies at or past the world offset.
        private static int Pixel(float offset, float size, int pixels) {
            return Math.Clamp((int)Math.Ceiling(offset / size * pixels - 0.5f), 0, pixels);
        }
    }

    /// <summary>
    /// Pixels run row by row; row 0 is the bottom.
    /// </summary>
    public class Texture {
        public readonly int width, height;
        internal readonly Color[] Pixels;

        protected Texture(int width, int height) {
            this.width = width;
            this.height = height;
            Pixels = new Color[width * height];
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active;

        private RenderTexture(int width, int height) : base(width, height) {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) {
            return new RenderTexture(width, height);
        }

        /// <summary>
        /// Does nothing here, while Unity returns the texture to its pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) {
        }
    }

    public enum TextureFormat { ARGB32 }

    public class Texture2D : Texture {

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
            : base(width, height) {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
            RenderTexture from = RenderTexture.active;
            for(int y = 0; y < (int)source.height; y++) {
                Array.Copy(from.Pixels, ((int)source.y + y) * from.width + (int)source.x,
                    Pixels, (destY + y) * width + destX, (int)source.width);
            }
        }

        /// <summary>
        /// Does nothing, because ReadPixels already writes the pixel array. In Unity, Apply uploads
        /// the changes to the GPU.
        /// </summary>
        public void Apply() {
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            Color[] block = new Color[blockWidth * blockHeight];
            for(int row = 0; row < blockHeight; row++) {
                Array.Copy(Pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public byte[] EncodeToPNG() {
            byte[] rgba = new byte[width * height * 4];
            for(int i = 0; i < Pixels.Length; i++) {
                // PNG rows run from the top.
                Color c = Pixels[(height - 1 - i / width) * width + i % width];
                rgba[i * 4] = (byte)(Mathf.Clamp(c.r, 0, 1) * 255);
                rgba[i * 4 + 1] = (byte)(Mathf.Clamp(c.g, 0, 1) * 255);
                rgba[i * 4 + 2] = (byte)(Mathf.Clamp(c.b, 0, 1) * 255);
                rgba[i * 4 + 3] = (byte)(Mathf.Clamp(c.a, 0, 1) * 255);
            }
            MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    public class Material {
        public Color color = new Color(1, 1, 1);
    }

    public class Renderer : Component {
        public Material material = new Material();
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
    }

    /// <summary>
    /// Blank placeholder art: a sprite of a given size in world units, pivot in the middle.
    /// </summary>
    public class Sprite {
        public readonly Bounds bounds;

        public Sprite(float width, float height) {
            bounds = new Bounds(Vector3.zero, new Vector3(width, height));
        }
    }

    public class AudioClip {
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1.0f;
        public bool isPlaying;

        /// <summary>
        /// isPlaying is set and never cleared, since no sound plays. Unity clears it when the clip
        /// ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { isPlaying = true; }
    }

    public class ParticleSystem : Component {
        public bool isPlaying;

        public void Play() { isPlaying = true; }
    }
}

namespace UnityEngine.UI {

    public class Text : MonoBehaviour {
        public string text = string.Empty;
    }
}
