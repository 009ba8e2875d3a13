// Stand-in for Unity's textures (no renderer here): Texture, Texture2D and RenderTexture hold their
// pixels in memory (RGBA, rows from the bottom up as in Unity). Nothing is ever drawn into a
// RenderTexture, so it holds blank pixels (or the colour a camera cleared it to).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // Pixel copy used by ReadPixels, CopyTexture and Camera.Render.
        internal virtual Color32 ReadTexel(int x, int y) { return new Color32(0, 0, 0, 0); }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;
        private TextureFormat _format;

        /// <summary>
        /// The mipChain and linear arguments are ignored, so only one pixel level is held, whereas
        /// Unity also allocates mip levels when mipChain is true and treats linear data without
        /// sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
            _format = textureFormat;
            name = "";
            Allocate(width, height);
        }

        private void Allocate(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            pixels = new Color32[w * h];
        }

        public TextureFormat format => _format;
        public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D width is set by Reinitialize"); }
        public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D height is set by Reinitialize"); }

        private static Texture2D _white;
        public static Texture2D whiteTexture => _white ??= Solid(new Color32(255, 255, 255, 255), "UnityWhite");

        private static Texture2D Solid(Color32 c, string n)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = c;
            t.name = n;
            return t;
        }

        internal Color32[] RawPixels => pixels;

        internal void SetRawPixels(int w, int h, Color32[] data)
        {
            m_Width = w;
            m_Height = h;
            pixels = data;
        }

        internal override Color32 ReadTexel(int x, int y) { return pixels[y * m_Width + x]; }

        private static Color32 ToColor32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float v)
        {
            if (float.IsNaN(v)) return 0;
            if (v <= 0f) return 0;
            if (v >= 1f) return 255;
            return (byte)Math.Round(v * 255f);
        }

        private static Color ToColor(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        private int WrapX(int x)
        {
            if (m_Width == 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat) { x %= m_Width; return x < 0 ? x + m_Width : x; }
            return Math.Max(0, Math.Min(m_Width - 1, x));
        }

        private int WrapY(int y)
        {
            if (m_Height == 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat) { y %= m_Height; return y < 0 ? y + m_Height : y; }
            return Math.Max(0, Math.Min(m_Height - 1, y));
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            return ToColor(pixels[WrapY(y) * m_Width + WrapX(x)]);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return new Color(0f, 0f, 0f, 0f);
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            Color ab = Color.Lerp(a, b, tx), cd = Color.Lerp(c, d, tx);
            return Color.Lerp(ab, cd, ty);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            pixels[y * m_Width + x] = ToColor32(color);
        }

        public Color[] GetPixels() { return GetPixels(0, 0, m_Width, m_Height); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = ToColor(pixels[(y + j) * m_Width + x + i]);
            return result;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * m_Width + x + i] = ToColor32(colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors) { SetPixels32(0, 0, m_Width, m_Height, colors); }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            if (x == 0 && blockWidth == m_Width)
            {
                Array.Copy(colors, 0, pixels, y * m_Width, blockWidth * blockHeight);
                return;
            }
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * m_Width + x, blockWidth);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException($"Texture rectangle is out of bounds ({x},{y},{w},{h}) for a {m_Width}x{m_Height} texture");
        }

        /// <summary>
        /// Apply does nothing here because the pixels live only in this array, while Unity uploads
        /// them to the GPU. makeNoLongerReadable leaves the texture readable, whereas in Unity
        /// later reads such as GetPixels then fail.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            _format = format;
            Allocate(width, height);
            return true;
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        /// <summary>
        /// Any format not named here counts as 4 bytes of RGBA, so 16-bit, float and compressed
        /// formats are loaded as if they were RGBA32, while Unity reads each format in its own
        /// layout.
        /// </summary>
        private int BytesPerPixel()
        {
            switch (_format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8: return 1;
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }

        // Raw data in the texture's own format, rows from the bottom up.
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            int bpp = BytesPerPixel();
            int count = m_Width * m_Height;
            if (data.Length < count * bpp) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < count; i++)
            {
                int o = i * bpp;
                switch (_format)
                {
                    case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
                    case TextureFormat.R8: pixels[i] = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                    case TextureFormat.BGRA32: pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
                    default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                }
            }
        }

        // Copies pixels from the active RenderTexture (or the blank 1920x1080 screen when none is active).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            int srcW = rt != null ? rt.width : Screen.width;
            int srcH = rt != null ? rt.height : Screen.height;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j, fy = sy + j;
                if (ty < 0 || ty >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i, fx = sx + i;
                    if (tx < 0 || tx >= m_Width) continue;
                    Color32 c = (fx >= 0 && fy >= 0 && fx < srcW && fy < srcH && rt != null)
                        ? rt.ReadTexel(fx, fy) : new Color32(0, 0, 0, 255);
                    if (_format == TextureFormat.RGB24) c.a = 255;
                    pixels[ty * m_Width + tx] = c;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture _active;
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

        private Color32[] pixels;
        private Color32 fill = new Color32(0, 0, 0, 0);

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            name = "";
        }

        public static RenderTexture active
        {
            get => _active;
            set => _active = value;
        }

        public override int width
        {
            get => m_Width;
            set { if (value != m_Width) { m_Width = value; pixels = null; } }
        }

        public override int height
        {
            get => m_Height;
            set { if (value != m_Height) { m_Height = value; pixels = null; } }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool sRGB { get; set; }

        public bool Create() { return true; }

        public void Release()
        {
            pixels = null;
            fill = new Color32(0, 0, 0, 0);
        }

        // Nothing renders: the whole texture takes one colour (blank, or a camera's clear colour).
        internal void Clear(Color32 c)
        {
            pixels = null;
            fill = c;
        }

        internal void WriteTexel(int x, int y, Color32 c)
        {
            if (pixels == null)
            {
                pixels = new Color32[m_Width * m_Height];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
            }
            pixels[y * m_Width + x] = c;
        }

        internal override Color32 ReadTexel(int x, int y)
        {
            return pixels != null ? pixels[y * m_Width + x] : fill;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            RenderTextureFormat f = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
            for (int i = 0; i < temporaryPool.Count; i++)
            {
                var rt = temporaryPool[i];
                if (rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == f && rt.antiAliasing == antiAliasing)
                {
                    temporaryPool.RemoveAt(i);
                    // A reused temporary texture is blanked by Release, whereas Unity gives no
                    // promise about the contents of a pooled temporary texture.
                    rt.Release();
                    rt.Create();
                    return rt;
                }
            }
            var created = new RenderTexture(width, height, depthBuffer, f, readWrite) { antiAliasing = antiAliasing, name = "TempBuffer" };
            created.Create();
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if ((object)temp == null || temporaryPool.Contains(temp)) return;
            temp.Release();
            // Up to 8 released textures stay pooled for as long as the process runs, and any
            // beyond that are dropped, whereas Unity frees pooled temporaries that go unused for a
            // few frames.
            if (temporaryPool.Count < 8) temporaryPool.Add(temp);
        }
    }
}
