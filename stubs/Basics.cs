// Stand-in for the game engine's plain types and services (UnityEngine): vectors, colours, time,
// input, 2D hit tests, renderers, sound, resources, saved data and the device. Nothing is drawn
// and no sound is played: what a player would hear or see opened is printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = new Vector3(0, 0, 0);
        public static readonly Vector3 one = new Vector3(1, 1, 1);

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public override string ToString()
        {
            // Only x and y are printed, with up to two decimals, as "(1.5, -4)". Unity's form also
            // includes z and prints a fixed number of decimals.
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", x, y);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static readonly Color white = new Color(1, 1, 1, 1);

        public Color(float r, float g, float b) : this(r, g, b, 1)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// t is not clamped in this stub, unlike Unity's Color.Lerp, which clamps it to 0..1. With
        /// t = 2, black to white gives 2 in every channel here.
        /// </summary>
        internal static Color Lerp(Color from, Color to, float t)
        {
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }

    public static class Random
    {
        internal static readonly System.Random rng = new System.Random();

        // The upper bound is left out.
        public static int Range(int min, int max)
        {
            return rng.Next(min, max);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        internal static Vector3 next;
        internal static bool nextDown;
        static bool down, wasDown;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// The button number is ignored, so every button reads the one mouse state; Unity tracks
        /// each button separately.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return down && !wasDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !down && wasDown;
        }

        internal static void NextFrame()
        {
            wasDown = down;
            down = nextDown;
            mousePosition = next;
        }
    }

    // Screen units are world units.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Collider2D : Behaviour
    {
    }

    // The box is size times the lossy scale, centred on the object.
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public static class Physics2D
    {
        // The enabled box of an active object that holds the point.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction is ignored and no ray is cast. This is a point test that takes the
            // first match in ActiveObjects' order, while Unity casts along the direction and
            // returns the nearest hit. Rotation and a collider offset play no part here.
            foreach (GameObject go in Engine.ActiveObjects())
            {
                BoxCollider2D box = go.GetComponent<BoxCollider2D>();
                if (box == null || !box.enabled)
                {
                    continue;
                }
                Vector3 p = go.transform.position;
                Vector3 s = go.transform.lossyScale;
                if (Math.Abs(origin.x - p.x) <= box.size.x * Math.Abs(s.x) / 2 && Math.Abs(origin.y - p.y) <= box.size.y * Math.Abs(s.y) / 2)
                {
                    return new RaycastHit2D { collider = box };
                }
            }
            return new RaycastHit2D();
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;

        // There is no sound device: the clip's name is printed.
        public void PlayOneShot(AudioClip clip)
        {
            // The clip is printed even when mute is set, while a muted Unity source makes no
            // sound.
            Engine.Log("[sound] " + clip.name);
        }
    }

    public class AudioClip : Object
    {
    }

    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        internal string text;

        public override string ToString()
        {
            return text;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public enum SystemLanguage
    {
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        English,
        Unknown
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        // From the current culture.
        public static SystemLanguage systemLanguage
        {
            get
            {
                string culture = CultureInfo.CurrentCulture.Name;
                if (culture == "zh-CN" || culture == "zh-SG" || culture.StartsWith("zh-Hans"))
                {
                    return SystemLanguage.ChineseSimplified;
                }
                if (culture.StartsWith("zh-"))
                {
                    return SystemLanguage.ChineseTraditional;
                }
                if (culture == "zh")
                {
                    return SystemLanguage.Chinese;
                }
                return culture.StartsWith("en") ? SystemLanguage.English : SystemLanguage.Unknown;
            }
        }

        // There is no browser: the address is printed.
        public static void OpenURL(string url)
        {
            Engine.Log("[url] " + url);
        }
    }

    public static class SystemInfo
    {
        public static string deviceName
        {
            get { return Environment.MachineName; }
        }
    }

    public struct NetworkPlayer
    {
        public string ipAddress;
    }

    public static class Network
    {
        // This machine's first non-loopback IPv4 address, else 127.0.0.1.
        public static NetworkPlayer player
        {
            get
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus == OperationalStatus.Down || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    {
                        continue;
                    }
                    foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(address.Address))
                        {
                            return new NetworkPlayer { ipAddress = address.Address.ToString() };
                        }
                    }
                }
                return new NetworkPlayer { ipAddress = "127.0.0.1" };
            }
        }
    }

    // Saved data, kept in a file (one "kind<TAB>key<TAB>value" line a key) so that a second start
    // remembers it.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string path;

        internal static void Open(string file)
        {
            path = file;
            values.Clear();
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split(new[] { '\t' }, 3);
                if (parts.Length < 3)
                {
                    continue;
                }
                string value = Uri.UnescapeDataString(parts[2]);
                if (parts[0] == "i")
                {
                    values[parts[1]] = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else if (parts[0] == "f")
                {
                    values[parts[1]] = float.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    values[parts[1]] = value;
                }
            }
        }

        public static int GetInt(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is int ? (int)value : 0;
        }

        public static float GetFloat(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is float ? (float)value : 0;
        }

        public static string GetString(string key)
        {
            object value;
            return values.TryGetValue(key, out value) && value is string ? (string)value : "";
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        /// <summary>
        /// Every set rewrites the whole file at once, while Unity's PlayerPrefs write to disk on
        /// Save or on quit. With no file opened, the value is kept in memory only.
        /// </summary>
        static void Set(string key, object value)
        {
            values[key] = value;
            if (path == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, values.Select(pair =>
            {
                string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                string text = pair.Value is float ? ((float)pair.Value).ToString("G9", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                return kind + "\t" + pair.Key + "\t" + Uri.EscapeDataString(text);
            }).ToArray());
        }
    }

    // Prefabs that the player host registers, and files under Resources beside the build, named
    // after the file; the same object on every load.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        static string Root
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path, Type type)
        {
            foreach (KeyValuePair<string, GameObject> prefab in Engine.prefabs)
            {
                if (prefab.Key == path && type.IsAssignableFrom(typeof(GameObject)))
                {
                    return prefab.Value;
                }
            }
            string folder = Path.Combine(Root, Path.GetDirectoryName(path));
            if (!Directory.Exists(folder))
            {
                return null;
            }
            string name = Path.GetFileName(path);
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                Object asset = Path.GetFileNameWithoutExtension(file) == name ? Asset(file, type) : null;
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path, Type type)
        {
            var found = new List<Object>();
            foreach (KeyValuePair<string, GameObject> prefab in Engine.prefabs)
            {
                if (prefab.Key.StartsWith(path + "/") && type.IsAssignableFrom(typeof(GameObject)))
                {
                    found.Add(prefab.Value);
                }
            }
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    Object asset = Asset(file, type);
                    if (asset != null)
                    {
                        found.Add(asset);
                    }
                }
            }
            return found.ToArray();
        }

        static Object Asset(string file, Type type)
        {
            Object asset;
            if (cache.TryGetValue(file, out asset))
            {
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt":
                    asset = new TextAsset { text = File.ReadAllText(file) };
                    break;
                case ".wav":
                case ".ogg":
                case ".mp3":
                    asset = new AudioClip();
                    break;
                case ".ttf":
                case ".otf":
                    asset = new Font();
                    break;
                case ".png":
                case ".jpg":
                    asset = new Sprite();
                    break;
                default:
                    return null;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            cache[file] = asset;
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public class AsyncOperation
    {
        internal string sceneName;
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Progress stops at 0.9 until activation is allowed; then the scene replaces the current one
        // at the end of a frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Engine.pendingLoad = new AsyncOperation { sceneName = sceneName };
            return Engine.pendingLoad;
        }
    }
}
