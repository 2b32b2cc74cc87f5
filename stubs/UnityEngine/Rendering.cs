// Stand-in for the engine's renderer: cameras, renderers, materials, shaders, meshes, textures,
// sprites, canvases. The renderer is not rebuilt: these keep the values set on them and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity gives the first enabled camera tagged MainCamera, but here it gives any camera
        /// found, whatever its tag.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        public float aspect { get; set; } = 16f / 9f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Unity's pixelWidth and pixelHeight are read-only and follow the screen or target
        /// texture, but here they are settable and start at a fixed 1920 by 1080.
        /// </summary>
        public int pixelWidth { get; set; } = 1920;
        public int pixelHeight { get; set; } = 1080;

        public void Render()
        {
        }

        // A point in the world, seen through this camera, in pixels from the bottom left.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float halfHeight = orthographic ? orthographicSize : local.z * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (halfHeight == 0f)
                halfHeight = 1f;
            float halfWidth = halfHeight * aspect;
            return new Vector3((local.x / halfWidth * 0.5f + 0.5f) * pixelWidth, (local.y / halfHeight * 0.5f + 0.5f) * pixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / pixelWidth - 0.5f) * 2f * halfHeight * aspect;
            float y = (position.y / pixelHeight - 0.5f) * 2f * halfHeight;
            if (orthographic)
                return new Ray(transform.TransformPoint(new Vector3(x, y, 0f)), transform.forward);
            return new Ray(transform.position, transform.TransformDirection(new Vector3(x, y, 1f)));
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

        /// <summary>
        /// Unity returns null for a shader name it does not know, but here every name gives a new
        /// Shader carrying that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => globals[name] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Shader shader { get; set; }
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public float GetFloat(string name) => properties.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Vector4 GetVector(string name) => properties.TryGetValue(name, out var v) && v is Vector4 w ? w : Vector4.zero;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        // Nothing is rendered, so the image is blank: a PNG of the texture's size would need an
        // encoder; this answers the PNG signature alone.
        public byte[] EncodeToPNG() => new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
    }

    public class RenderTexture : Texture
    {
        bool created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
    }

    public class Mesh : Object
    {
        List<int[]> submeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        /// <summary>
        /// Here bounds change only through RecalculateBounds, while Unity also recomputes them
        /// whenever triangles are assigned.
        /// </summary>
        public Bounds bounds { get; private set; }

        public int[] triangles
        {
            get { return submeshes[0]; }
            set { submeshes = new List<int[]> { value }; }
        }

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                while (submeshes.Count < value)
                    submeshes.Add(new int[0]);
                if (submeshes.Count > value)
                    submeshes.RemoveRange(value, submeshes.Count - value);
            }
        }

        public void SetTriangles(int[] triangles, int submesh) => submeshes[submesh] = triangles;
        public int[] GetTriangles(int submesh) => submeshes[submesh];

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            uv2 = new Vector2[0];
            colors = new Color[0];
            submeshes = new List<int[]> { new int[0] };
        }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices)
                b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh instance;
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        public Mesh mesh
        {
            get
            {
                if (instance == null || instance != sharedMesh)
                    instance = sharedMesh = sharedMesh == null ? new Mesh() : Instantiate(sharedMesh);
                return instance;
            }
            set { instance = sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        Material[] instances;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// Unity's bounds enclose the drawn geometry in world space, but here they are always an
        /// empty box at the transform's position.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Reading material(s) makes this renderer's own copies, as in the engine.
        public Material[] materials
        {
            get
            {
                if (instances == null || instances.Length != sharedMaterials.Length)
                {
                    instances = new Material[sharedMaterials.Length];
                    for (int i = 0; i < instances.Length; i++)
                        instances[i] = sharedMaterials[i] == null ? null : new Material(sharedMaterials[i]);
                    sharedMaterials = instances;
                }
                return instances;
            }
            set { instances = sharedMaterials = value; }
        }

        public Material material
        {
            get
            {
                if (sharedMaterials.Length == 0)
                    sharedMaterials = new[] { new Material((Shader)null) };
                return materials[0];
            }
            set { materials = new[] { value }; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;

        public void Clear()
        {
        }
    }

    public class LineRenderer : Renderer
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // The sound device is not rebuilt: a source keeps its settings, and plays for its clip's length.
    public class AudioSource : Behaviour
    {
        float playStartedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }

        public bool isPlaying =>
            playStartedAt >= 0f && clip != null && (loop || Time.time - playStartedAt < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));

        public void Play() => playStartedAt = Time.time;
        public void Stop() => playStartedAt = -1f;
        /// <summary>
        /// Unity's Pause keeps the play position so UnPause can resume, but here Pause forgets the
        /// start time exactly as Stop does.
        /// </summary>
        public void Pause() => playStartedAt = -1f;
        /// <summary>
        /// Unity plays the given clip once over the current one, but here the call ignores its clip
        /// and leaves isPlaying unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }
}
