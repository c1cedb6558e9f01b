// Stand-in for the Unity engine (not Unity's code): rendering, audio and effects as state only (no pixels, no sound), assets, Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        Material shared;
        [NonSerialized] bool own;

        // The first read makes this renderer its own copy, as Unity does.
        public Material material
        {
            get
            {
                if (!own)
                {
                    shared = shared == null ? new Material(Shader.Find("Standard")) : new Material(shared) { name = shared.name + " (Instance)" };
                    own = true;
                }
                return shared;
            }
            set { shared = value; own = true; }
        }

        // A unit box scaled by the object's lossyScale, at its position.
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= points.Length) Array.Resize(ref points, index + 1);
            points[index] = position;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
            name = source.name;
        }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        internal override Object CloneObject() => new Material(this);
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, aspect = 16f / 9f;

        // The first enabled camera on an active scene object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.gos)
                {
                    if (go.destroyed || go.asset || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    var c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        // Perspective projection: (0,0) bottom left, (1,1) top right, z = depth in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
            float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + l.x / (2 * h * aspect * z), 0.5f + l.y / (2 * h * z), l.z);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Light : Behaviour { }

    public class LensFlare : Behaviour { }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        public bool loop = true;
        [NonSerialized] internal bool playing;
        [NonSerialized] double started;

        // Playing while looping, else until duration (scaled seconds) has passed.
        public bool isPlaying => playing && !destroyed && go.activeInHierarchy && (loop || Engine.time - started < duration - 1e-6);

        public void Play(bool withChildren = true)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }) { p.playing = true; p.started = Engine.time; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var p in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) p.playing = false;
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1;
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] internal object state;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>
        /// The layer and normalizedTime are ignored and only the hash is stored; Unity's Animator
        /// moves to that state and plays it.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => state = stateNameHash;
    }

    public class AudioClip : Object
    {
        // Stand-in only: settable length in seconds.
        public float length = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1, pitch = 1, minDistance = 1, spatialBlend;
        [NonSerialized] internal bool playing;
        [NonSerialized] double started;

        // Playing until the clip's length in scaled seconds has passed, or while looping.
        public bool isPlaying => playing && clip != null && isActiveAndEnabled && (loop || Engine.time - started < clip.length - 1e-6);

        // A disabled or inactive source makes no sound, as on the device; the log is what is heard.
        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            playing = true;
            started = Engine.time;
            Engine.Log("[audio] " + clip.name);
        }

        public void Stop() => playing = false;
    }

    public static class Gizmos
    {
        public static Color color;
        /// <summary>
        /// Draws nothing; Unity draws the box in the Scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
