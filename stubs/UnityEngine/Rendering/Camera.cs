// Stand-in for Unity's Camera (no renderer here): it keeps its settings and does the coordinate
// conversions (orthographic, and perspective for completeness) from its Transform, its size and the
// target (targetTexture, else the 1920x1080 screen). Render() draws nothing: it only clears the
// target texture to the background colour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float _aspect = -1f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool useOcclusionCulling { get; set; } = true;

        /// <summary>
        /// Always null in this stub, whereas in Unity this property gives the camera that is
        /// currently rendering while a render callback runs.
        /// </summary>
        public static Camera current => null;

        // The first enabled camera, on an active object, whose GameObject is tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var cam in LiveCameras())
                    if (cam.gameObject.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        private static List<Camera> LiveCameras()
        {
            var result = new List<Camera>();
            foreach (var cam in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                if (cam != null && cam.isActiveAndEnabled) result.Add(cam);
            return result;
        }

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                float tw = TargetWidth, th = TargetHeight;
                float x0 = Mathf.Clamp01(r.x), y0 = Mathf.Clamp01(r.y);
                float x1 = Mathf.Clamp01(r.x + r.width), y1 = Mathf.Clamp01(r.y + r.height);
                return new Rect(x0 * tw, y0 * th, (x1 - x0) * tw, (y1 - y0) * th);
            }
            set
            {
                float tw = TargetWidth, th = TargetHeight;
                rect = new Rect(value.x / tw, value.y / th, value.width / tw, value.height / th);
            }
        }

        public float aspect
        {
            get
            {
                if (_aspect > 0f) return _aspect;
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
            set => _aspect = value;
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f,
                               p.height != 0f ? (position.y - p.y) / p.height : 0f,
                               position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        // Viewport (0..1, z = distance along the view direction) to world.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local;
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f;
            if (orthographic)
            {
                float halfH = orthographicSize, halfW = halfH * aspect;
                local = new Vector3(nx * halfW, ny * halfH, position.z);
            }
            else
            {
                float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                local = new Vector3(nx * tanHalf * aspect * position.z, ny * tanHalf * position.z, position.z);
            }
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic)
            {
                float halfH = orthographicSize, halfW = halfH * aspect;
                return new Vector3(halfW != 0f ? local.x / halfW * 0.5f + 0.5f : 0.5f,
                                   halfH != 0f ? local.y / halfH * 0.5f + 0.5f : 0.5f,
                                   local.z);
            }
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z != 0f ? local.z : 1e-6f;
            return new Vector3(local.x / (z * tanHalf * aspect) * 0.5f + 0.5f,
                               local.y / (z * tanHalf) * 0.5f + 0.5f,
                               local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 forward = transform.rotation * Vector3.forward;
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, forward);
            }
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, (near - transform.position).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Copies the other camera's settings and its Transform's position and rotation.
        public void CopyFrom(Camera other)
        {
            // This copies the settings and the Transform's position and rotation, but not the
            // GameObject's layer, which Unity's CopyFrom also copies.
            if (other == null) return;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask;
            eventMask = other.eventMask;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            targetTexture = other.targetTexture;
            rect = other.rect;
            targetDisplay = other.targetDisplay;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            allowDynamicResolution = other.allowDynamicResolution;
            useOcclusionCulling = other.useOcclusionCulling;
            _aspect = other._aspect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Nothing is drawn; a solid-colour or skybox camera clears its target texture.
        public void Render()
        {
            // Unity's Render draws the camera's view into its target, which is the screen when
            // targetTexture is null. Here nothing is drawn, and without a target texture the call
            // does nothing.
            if (targetTexture == null) return;
            // Skybox is handled like SolidColor: the target is filled with backgroundColor, alpha
            // included, and no skybox is drawn. Depth and Nothing leave the target untouched.
            if (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox)
            {
                Color c = backgroundColor;
                targetTexture.Clear(new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)));
            }
        }

        private static byte ToByte(float v)
        {
            if (!(v > 0f)) return 0;
            if (v >= 1f) return 255;
            return (byte)Math.Round(v * 255f);
        }
    }
}
