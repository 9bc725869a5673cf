// Stand-in for the engine's camera, physics raycasts, meshes, renderers, textures, animator, particles and audio (state only, nothing drawn or heard).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// These components only hold state that the game reads back. The camera maps between screen
    /// and world with a pinhole model, and raycasts test each active collider in its own space.
    /// Timed components measure their progress from Time.time at their last Play.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            // The first active, enabled camera is taken whatever its tag, where Unity takes only a
            // camera tagged MainCamera.
            get { return Engine.objects.Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled); }
        }

        float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        Vector3 ViewDirection(float vx, float vy)
        {
            return new Vector3((vx * 2 - 1) * TanHalf * aspect, (vy * 2 - 1) * TanHalf, 1f);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var dir = transform.rotation * ViewDirection(position.x / Screen.width, position.y / Screen.height);
            return new Ray(transform.position, dir);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * (ViewDirection(position.x, position.y) * position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float vx = (local.x / (local.z * TanHalf * aspect) + 1) / 2;
            float vy = (local.y / (local.z * TanHalf) + 1) / 2;
            return new Vector3(vx * Screen.width, vy * Screen.height, local.z);
        }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
        public float distance;
    }

    public class Collider : Component
    {
        public bool enabled = true;

        // The ray's parameter of the nearest hit in the collider's own space, or -1.
        internal virtual float Hit(Vector3 origin, Vector3 direction)
        {
            return -1;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override float Hit(Vector3 origin, Vector3 direction)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
                float lo = center[i] - size[i] / 2, hi = center[i] + size[i] / 2;
                if (Mathf.Abs(direction[i]) < 1e-9f) {
                    if (origin[i] < lo || origin[i] > hi) {
                        return -1;
                    }
                    continue;
                }
                float t1 = (lo - origin[i]) / direction[i], t2 = (hi - origin[i]) / direction[i];
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
            }
            if (tMax < tMin || tMax < 0) {
                return -1;
            }
            return tMin >= 0 ? tMin : tMax;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        internal override float Hit(Vector3 origin, Vector3 direction)
        {
            if (sharedMesh == null) {
                return -1;
            }
            var v = sharedMesh.vertices;
            var tris = sharedMesh.triangles;
            float best = -1;
            for (int i = 0; i + 2 < tris.Length; i += 3) {
                // Moller-Trumbore, either side of the triangle.
                Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
                var p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Abs(det) < 1e-9f) {
                    continue;
                }
                var s = origin - a;
                float u = Vector3.Dot(s, p) / det;
                var q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(direction, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                // Back faces count as hits, unlike Unity's raycasts, which by default miss a mesh
                // collider from behind.
                if (u >= 0 && w >= 0 && u + w <= 1 && t >= 0 && (best < 0 || t < best)) {
                    best = t;
                }
            }
            return best;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (var go in Engine.objects.ToArray()) {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) {
                    continue;
                }
                foreach (var collider in go.GetComponents<Collider>()) {
                    if (!collider.enabled) {
                        continue;
                    }
                    // The ray in the collider's space keeps its parameter, which is the world distance.
                    var origin = go.transform.InverseTransformPoint(ray.origin);
                    var direction = go.transform.InverseTransformPoint(ray.origin + ray.direction) - origin;
                    float t = collider.Hit(origin, direction);
                    if (t >= 0 && t <= maxDistance && t < best) {
                        best = t;
                        hitInfo = new RaycastHit { transform = go.transform, point = ray.GetPoint(t), distance = t };
                    }
                }
            }
            return !float.IsPositiveInfinity(best);
        }
    }

    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uvArray = new Vector2[0];
        Vector2[] uv2Array = new Vector2[0];
        int[] triangleArray = new int[0];
        Vector3[] normalArray = new Vector3[0];
        Vector4[] tangentArray = new Vector4[0];

        public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])uv2Array.Clone(); } set { uv2Array = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = (Vector3[])value.Clone(); } }
        public Vector4[] tangents { get { return (Vector4[])tangentArray.Clone(); } set { tangentArray = (Vector4[])value.Clone(); } }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            uvArray = new Vector2[0];
            uv2Array = new Vector2[0];
            triangleArray = new int[0];
            normalArray = new Vector3[0];
            tangentArray = new Vector4[0];
        }

        public void RecalculateNormals()
        {
            var result = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3) {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                var n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                result[a] += n;
                result[b] += n;
                result[c] += n;
            }
            normalArray = result.Select(n => n.normalized).ToArray();
        }

        /// <summary>
        /// Does nothing, where Unity recomputes the mesh's bounding box; this stub keeps no bounds.
        /// </summary>
        public void RecalculateBounds()
        {
        }

        /// <summary>
        /// Leaves the mesh as it is, where Unity may reorder its vertices and triangles.
        /// </summary>
        public void Optimize()
        {
        }

        internal Mesh Copy()
        {
            return new Mesh { name = name, vertexArray = vertexArray, uvArray = uvArray, uv2Array = uv2Array, triangleArray = triangleArray, normalArray = normalArray, tangentArray = tangentArray };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        Mesh instance;

        // Like the engine, the first read makes this filter's own copy of the shared mesh.
        public Mesh mesh
        {
            get {
                if (instance == null) {
                    instance = sharedMesh == null ? new Mesh() : sharedMesh.Copy();
                    sharedMesh = instance;
                }
                return instance;
            }
            set { instance = value; sharedMesh = value; }
        }
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
        public Color color = Color.white;

        public Material(string name)
        {
            this.name = name;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// This is a plain field, so reading it hands out the shared material, whereas Unity's
        /// material getter gives the renderer its own copy.
        /// </summary>
        public Material material;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class Projector : Behaviour
    {
        public float farClipPlane = 10f;
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }

        // A real PNG of the pixels: 8-bit RGBA, rows from the top, zlib-deflated.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--) {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) {
                    var c = pixels[y * width + x];
                    foreach (var v in new[] { c.r, c.g, c.b, c.a }) {
                        raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255));
                    }
                }
            }
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Fastest, true)) {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[4];
            WriteInt(b, 0, data.Length);
            s.Write(b);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xffffffff;
            foreach (var x in body) {
                crc ^= x;
                for (int k = 0; k < 8; k++) {
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteInt(b, 0, (int)~crc);
            s.Write(b);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The rect, pivot and pixels-per-unit are ignored; the sprite only remembers its
            // texture and name.
            return new Sprite { texture = texture, name = texture.name };
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime;

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    public class Animator : Behaviour
    {
        public string defaultState = "Idle";
        public float clipLength = 0.5f;
        string state;
        float startTime;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal override void Activated()
        {
            Play(defaultState);
        }

        public void Play(string stateName)
        {
            state = stateName;
            startTime = Time.time;
        }

        public void SetBool(string name, bool value)
        {
            // Parameters are stored but never change the state, which moves only through Play; in
            // Unity the controller's transitions may react to them.
            parameters[name] = value ? 1 : 0;
        }

        public void SetFloat(string name, float value)
        {
            parameters[name] = value;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // The layer index is ignored; there is a single state.
            return new AnimatorStateInfo { state = state, normalizedTime = (Time.time - startTime) / clipLength };
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        bool playing;
        float startTime;

        internal override void Activated()
        {
            Play();
        }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Clear()
        {
        }

        public bool IsAlive(bool withChildren)
        {
            // Ignores withChildren and ends once duration has passed since Play, whereas Unity
            // stays alive while emitted particles still live or the system loops.
            return playing && Time.time - startTime < duration;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Pause or Stop, even after a non-looping clip would have
            // ended, which Unity notices on its own.
            isPlaying = true;
            Console.WriteLine("[Audio] play " + (clip == null ? "" : clip.name) + (loop ? " (music)" : ""));
        }

        public void Pause()
        {
            isPlaying = false;
            Console.WriteLine("[Audio] pause " + (clip == null ? "" : clip.name));
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine("[Audio] stop " + (clip == null ? "" : clip.name));
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            Console.WriteLine("[Audio] play " + oneShot.name);
        }
    }
}
