// Stand-in for the Unity engine: renderers, meshes, materials, textures and the graphics device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
    }

    public sealed class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        [SerializeField]
        private Material[] m_Materials = new Material[0];
        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The first material/materials read gives this renderer its own copies, as Unity does.
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Unity copies the shared mesh into a per-filter instance on first read of mesh, but this
        /// stub returns the shared mesh itself, so edits reach every filter that uses it.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public class Texture : Object
    {
        internal byte[] m_pixels;
        private int m_width;
        private int m_height;

        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;

        internal Texture(int width, int height)
        {
            m_width = width;
            m_height = height;
            // Every texture here keeps four bytes per pixel, whatever its format. So
            // GetRawTextureData gives RGBA-sized data even for Alpha8 or RGB24, where Unity gives
            // one or three bytes per pixel.
            m_pixels = new byte[width * height * 4];
        }

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }

    public sealed class Texture2D : Texture
    {
        private bool m_readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
            format = textureFormat;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format { get; }

        private void CheckReadable()
        {
            if (!m_readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            int i = Index(x, y);
            Color32 c = color;
            m_pixels[i] = c.r;
            m_pixels[i + 1] = c.g;
            m_pixels[i + 2] = c.b;
            m_pixels[i + 3] = c.a;
        }

        private int Index(int x, int y)
        {
            // This stub always clamps out-of-range coordinates and ignores wrapMode. Unity clamps
            // or repeats them according to the texture's wrap mode.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return (y * width + x) * 4;
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            for (int i = 0; i < colors.Length && i * 4 < m_pixels.Length; i++)
            {
                m_pixels[i * 4] = colors[i].r;
                m_pixels[i * 4 + 1] = colors[i].g;
                m_pixels[i * 4 + 2] = colors[i].b;
                m_pixels[i * 4 + 3] = colors[i].a;
            }
        }

        public void SetPixelData(byte[] data, int mipLevel, int sourceDataStartIndex = 0)
        {
            CheckReadable();
            // mipLevel is ignored here because the stub keeps a single pixel level, so the data
            // always lands in that one buffer.
            Array.Copy(data, sourceDataStartIndex, m_pixels, 0, Math.Min(m_pixels.Length, data.Length - sourceDataStartIndex));
        }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            return (byte[])m_pixels.Clone();
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
            {
                throw new UnityException("ReadPixels was called without an active render texture.");
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    int dx = destX + x;
                    int dy = destY + y;
                    if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx >= width || dy >= height)
                    {
                        continue;
                    }
                    Array.Copy(rt.m_pixels, (sy * rt.width + sx) * 4, m_pixels, (dy * width + dx) * 4, 4);
                }
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                m_readable = false;
            }
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : base(width, height)
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            // Each call allocates a new render texture, and depth and format are ignored. Unity
            // reuses pooled textures, while ReleaseTemporary here destroys the texture instead of
            // returning it to a pool.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                Destroy(temp);
            }
        }
    }

    public static class Graphics
    {
        // Copies the source's pixels into the target, scaled by nearest sample when the sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity makes dest the active render target after a blit, but this stub leaves
            // RenderTexture.active unchanged.
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width;
                    int sy = y * source.height / dest.height;
                    Array.Copy(source.m_pixels, (sy * source.width + sx) * 4, dest.m_pixels, (y * dest.width + x) * 4, 4);
                }
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }

    public sealed class Font : Object
    {
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate,
        CullUpdateTransforms,
        CullCompletely
    }

    public class Animator : Behaviour
    {
        public AnimatorCullingMode cullingMode;
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get
            {
                // Any run that is not headless reports Vulkan here, whatever the machine. Unity
                // reports the graphics API actually in use.
                return StandIn.Headless || Array.IndexOf(Environment.GetCommandLineArgs(), "-nographics") >= 0
                    ? Rendering.GraphicsDeviceType.Null
                    : Rendering.GraphicsDeviceType.Vulkan;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21,
        Metal = 16
    }
}
