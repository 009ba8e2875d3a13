// Stand-in for Unity's Sprite (no renderer here): a rectangle of a texture with a pivot and a
// pixels-per-unit scale, from which its local bounds follow.
using System;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D _texture;
        private Rect _rect;
        private Vector2 _pivot;      // in pixels, from the rect's bottom-left corner
        private float _pixelsPerUnit;
        private Vector4 _border;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        }

        // pivot is normalised (0..1 of the rect), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if ((object)texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite: the rectangle is outside the texture");
            if (pixelsPerUnit <= 0f) pixelsPerUnit = 100f;
            // Unlike Unity, which builds the sprite's mesh from extrude and meshType and can add a
            // fallback physics shape, this stub builds no mesh or shape, so those three arguments
            // are ignored.
            return new Sprite
            {
                _texture = texture,
                _rect = rect,
                _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                _pixelsPerUnit = pixelsPerUnit,
                _border = border,
                name = "",
            };
        }

        public Texture2D texture => _texture;
        public Rect rect => _rect;
        public Rect textureRect => _rect;
        public Vector2 pivot => _pivot;
        public float pixelsPerUnit => _pixelsPerUnit;
        public Vector4 border => _border;

        public Bounds bounds
        {
            get
            {
                // Bounds always cover the whole rect here, whereas in Unity a Tight mesh can trim
                // transparent margins and give smaller bounds.
                float w = _rect.width / _pixelsPerUnit, h = _rect.height / _pixelsPerUnit;
                float cx = (_rect.width * 0.5f - _pivot.x) / _pixelsPerUnit;
                float cy = (_rect.height * 0.5f - _pivot.y) / _pixelsPerUnit;
                return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0.2f));
            }
        }
    }
}
