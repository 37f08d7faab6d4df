// Stand-in for the Unity engine: cameras, lights, renderers, meshes, materials and colliders. They hold
// their settings and do no rendering or physics; the camera projects points. Written for DomeShift from
// its callers; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool allowMSAA { get; set; } = true;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public int pixelHeight => Screen.height;
        public float aspect => Screen.height == 0 ? 0f : Screen.width / (float)Screen.height;

        /// <summary>
        /// The orthographic projection the game uses: pixels from the bottom-left corner; z is the
        /// distance in front along forward.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            // This stub projects orthographically even when orthographic is false; Unity uses a
            // perspective projection then.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float halfHeight = orthographicSize;
            float x = (local.x / (halfHeight * aspect) + 1f) * .5f * Screen.width;
            float y = (local.y / halfHeight + 1f) * .5f * Screen.height;
            return new Vector3(x, y, local.z);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public class Collider : Component { public bool enabled { get; set; } = true; }
    public sealed class BoxCollider : Collider { }
    public sealed class SphereCollider : Collider { }
    public sealed class CapsuleCollider : Collider { }
    public sealed class MeshCollider : Collider { }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }
    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public sealed class Mesh : Object
    {
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];

        /// <summary>Area-weighted vertex normals from the triangles' winding.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                sums[a] += n; sums[b] += n; sums[c] += n;
            }
            for (int i = 0; i < sums.Length; i++) sums[i] = sums[i].normalized;
            normals = sums;
        }

        // The built-in primitive meshes are shared assets; their geometry is not needed here.
        internal static Mesh Primitive(PrimitiveType type) =>
            primitives.TryGetValue(type, out Mesh mesh) && mesh ? mesh : primitives[type] = new Mesh { name = type.ToString() };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a shader here; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// The shader argument is dropped in this stub; a Unity material keeps it as its shader.
        /// </summary>
        public Material(Shader shader) { }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.white;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Texture : Object { }
    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        public static Texture2D whiteTexture => white ??= new Texture2D { name = "White" };
    }
}
