// Stand-in for Unity: meshes, renderers, materials, textures, sprites, cameras, lights and the animator,
// kept as plain data; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalLightData : MonoBehaviour
    {
        public bool usePipelineSettings { get; set; } = true;
    }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };
        internal int version;

        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Always true here, while in Unity it is false for a mesh imported without Read/Write
        /// enabled.
        /// </summary>
        public bool isReadable => true;
        public int subMeshCount => submeshes.Count;
        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set { verts = (Vector3[])value.Clone(); version++; }
        }

        /// <summary>All submeshes' triangles; setting it leaves one submesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in submeshes) all.AddRange(s); return all.ToArray(); }
            set { submeshes = new List<int[]> { (int[])value.Clone() }; version++; RecalculateBounds(); }
        }

        void RecalculateBounds()
        {
            var b = new Bounds(verts.Length > 0 ? verts[0] : Vector3.zero, Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each instance brings its mesh's vertices (moved by its matrix when useMatrices) and the
        /// triangles of its subMeshIndex; merged into one submesh, or one submesh per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var allVerts = new List<Vector3>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = allVerts.Count;
                foreach (var v in ci.mesh.verts) allVerts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                var tris = ci.mesh.submeshes[ci.subMeshIndex];
                var shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++) shifted[i] = tris[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted);
                else subs.Add(shifted);
            }
            verts = allVerts.ToArray();
            submeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            if (submeshes.Count == 0) submeshes.Add(new int[0]);
            version++;
            RecalculateBounds();
        }

        /// <summary>A unit cube centred on its pivot: four corners a face, triangles wound toward the outside.</summary>
        internal static Mesh Cube()
        {
            var mesh = new Mesh { name = "Cube" };
            var v = new List<Vector3>();
            var t = new List<int>();
            void Face(Vector3 n, Vector3 u, Vector3 w)
            {
                int i = v.Count;
                v.Add((n - u - w) * 0.5f); v.Add((n + u - w) * 0.5f); v.Add((n + u + w) * 0.5f); v.Add((n - u + w) * 0.5f);
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            Face(Vector3.right, Vector3.up, Vector3.forward);
            Face(Vector3.left, Vector3.forward, Vector3.up);
            Face(Vector3.up, Vector3.forward, Vector3.right);
            Face(Vector3.down, Vector3.right, Vector3.forward);
            Face(Vector3.forward, Vector3.right, Vector3.up);
            Face(Vector3.back, Vector3.up, Vector3.right);
            mesh.vertices = v.ToArray();
            mesh.triangles = t.ToArray();
            return mesh;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader carrying the asked name and never null, while Unity's
        /// Shader.Find returns null for a shader it cannot find; two calls with one name give two
        /// different objects.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material(Shader shader) { name = shader?.name ?? ""; }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool ownsInstance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { shared = new[] { value }; ownsInstance = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = (Material[])value.Clone(); ownsInstance = false; }
        }

        /// <summary>The first access copies the shared material, so changes stay on this renderer.</summary>
        public Material material
        {
            get
            {
                if (!ownsInstance && sharedMaterial != null)
                {
                    // The copy keeps the shared material's name unchanged, while Unity appends "
                    // (Instance)" to an instanced material's name; only color and name are carried
                    // over.
                    shared[0] = new Material(shared[0]);
                    ownsInstance = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownsInstance = true; }
        }

        /// <summary>The world box around the mesh on this object's MeshFilter.</summary>
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                var m = transform.localToWorldMatrix;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var local = mesh.bounds;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var e = local.extents;
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                }
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels kept in memory, row by row from the bottom left, as Unity orders them.</summary>
    public class Texture2D : Texture
    {
        readonly int w, h;
        readonly Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments are ignored: every texture holds Color32 pixels and
        /// has no mip levels, whatever format is asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width; h = height;
            pixels = new Color32[width * height];
        }

        public override int width => w;
        public override int height => h;

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[x + y * w] = color;
        }
        /// <summary>
        /// Coordinates out of range are always clamped to the edge here, whatever wrapMode holds,
        /// while Unity's GetPixel clamps or repeats them by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(x, 0, w - 1) + Mathf.Clamp(y, 0, h - 1) * w];
        /// <summary>
        /// An array of the wrong length is copied as far as both reach and the remaining pixels
        /// stay as they were, while Unity rejects a SetPixels32 array whose length does not match
        /// the texture.
        /// </summary>
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>Nothing to upload: the pixels are already what GetPixels32 reads.</summary>
        public void Apply(bool updateMipmaps = true) { }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// All three arguments are ignored, so the sprite holds no texture, rect or pivot, while
        /// Unity's sprite keeps them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera on a running object.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.LiveGameObjects())
                    if (go.CompareTag("MainCamera"))
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled) return cam;
                    }
                return null;
            }
        }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowBias { get; set; } = 0.05f;
        public int cullingMask { get; set; } = -1;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public bool applyRootMotion { get; set; }
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
    }
}
