// Stand-in for Unity's Graphics and Gizmos (no renderer here): Blit copies the source's pixels into the render texture,
// scaled to its size (Unity's plain copy); the Gizmos calls draw nothing; CopyTexture copies pixels between textures.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest returns without drawing, whereas Unity's Blit draws to the screen in
            // that case.
            if (source == null || dest == null) return;
            // Each destination texel takes the nearest source texel by integer scaling, with no
            // filtering as Unity's shader-based Blit would use. For example, a 4-wide source into
            // a 2-wide destination reads source x = 0 and 2.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.WriteTexel(x, y, source.ReadTexel(x * source.width / dest.width, y * source.height / dest.height));
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            if (dst == null) throw new ArgumentNullException(nameof(dst));
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException("Graphics.CopyTexture: source and destination sizes differ");
            CopyTexture(src, 0, 0, 0, 0, src.width, src.height, dst, 0, 0, 0, 0);
        }

        /// <summary>
        /// The element and mip arguments are ignored. Texels whose source or destination lies
        /// outside either texture are skipped silently.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
                                       Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (src == null) throw new ArgumentNullException(nameof(src));
            if (dst == null) throw new ArgumentNullException(nameof(dst));
            for (int y = 0; y < srcHeight; y++)
            {
                int sy = srcY + y, ty = dstY + y;
                if (sy < 0 || sy >= src.height || ty < 0 || ty >= dst.height) continue;
                for (int x = 0; x < srcWidth; x++)
                {
                    int sx = srcX + x, tx = dstX + x;
                    if (sx < 0 || sx >= src.width || tx < 0 || tx >= dst.width) continue;
                    Color32 c = src.ReadTexel(sx, sy);
                    if (dst is Texture2D t2) t2.RawPixels[ty * t2.width + tx] = c;
                    else if (dst is RenderTexture rt) rt.WriteTexel(tx, ty, c);
                }
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }
}
