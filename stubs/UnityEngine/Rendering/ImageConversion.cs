// Stand-in for Unity's ImageConversion (no renderer here): PNG/JPG decoding and encoding of
// Texture2D pixels, handed on to SkiaSharp. Unity rows run bottom-up, image files top-down.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        // Replaces the texture's size and pixels with the decoded image; false (texture unchanged)
        // when the bytes are not an image SkiaSharp can read.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            // Any format SkiaSharp can decode is accepted here, such as GIF or WebP, whereas
            // Unity's LoadImage reads only PNG and JPG.
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var skData = SKData.CreateCopy(data))
                using (var codec = SKCodec.Create(skData))
                {
                    if (codec == null) return false;
                    int w = codec.Info.Width, h = codec.Info.Height;
                    var info = new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                    var bytes = new byte[w * h * 4];
                    var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                    try
                    {
                        var result = codec.GetPixels(info, handle.AddrOfPinnedObject());
                        if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput) return false;
                    }
                    finally
                    {
                        handle.Free();
                    }
                    var pixels = new Color32[w * h];
                    for (int y = 0; y < h; y++)
                    {
                        int srcRow = (h - 1 - y) * w * 4;
                        for (int x = 0; x < w; x++)
                        {
                            int o = srcRow + x * 4;
                            pixels[y * w + x] = new Color32(bytes[o], bytes[o + 1], bytes[o + 2], bytes[o + 3]);
                        }
                    }
                    tex.SetRawPixels(w, h, pixels);
                    if (markNonReadable) tex.Apply(false, true);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return Encode(tex, SKEncodedImageFormat.Png, 100);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return Encode(tex, SKEncodedImageFormat.Jpeg, Math.Max(1, Math.Min(100, quality)));
        }

        private static byte[] Encode(Texture2D tex, SKEncodedImageFormat format, int quality)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            int w = tex.width, h = tex.height;
            if (w == 0 || h == 0) return null;
            Color32[] src = tex.RawPixels;
            bool opaque = format == SKEncodedImageFormat.Jpeg || tex.format == TextureFormat.RGB24;
            var bytes = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int dstRow = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    var c = src[y * w + x];
                    int o = dstRow + x * 4;
                    bytes[o] = c.r;
                    bytes[o + 1] = c.g;
                    bytes[o + 2] = c.b;
                    bytes[o + 3] = opaque ? (byte)255 : c.a;
                }
            }
            var info = new SKImageInfo(w, h, SKColorType.Rgba8888, opaque ? SKAlphaType.Opaque : SKAlphaType.Unpremul);
            using (var bitmap = new SKBitmap(info))
            {
                Marshal.Copy(bytes, 0, bitmap.GetPixels(), bytes.Length);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var encoded = image.Encode(format, quality))
                {
                    return encoded?.ToArray();
                }
            }
        }
    }
}
