// Stand-in for Unity's 3D colliders (no physics engine here): Collider, BoxCollider and MeshCollider
// keep their shape settings and give world bounds; nothing collides.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal virtual bool GetLocalBounds(out Bounds local) { local = default(Bounds); return false; }

        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy || !GetLocalBounds(out Bounds local))
                    return new Bounds(Vector3.zero, Vector3.zero);
                return Renderer.TransformBounds(transform, local);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override bool GetLocalBounds(out Bounds local)
        {
            local = new Bounds(center, size);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (sharedMesh == null) { local = default(Bounds); return false; }
            local = sharedMesh.bounds;
            return true;
        }
    }
}
