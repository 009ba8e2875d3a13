// Stand-in for the Triangle.NET library's TriangleNet.Meshing types (the members LineGenerator calls):
// ConstraintOptions, QualityOptions, IMesh and GenericMesher.Triangulate. Instead of a constrained Delaunay mesher
// this runs a small ear-clipping triangulation of the polygon's outline (its vertices in the order they were added;
// concave simple polygons are fine, holes are not supported). The options are stored but do not change the result
// (no Steiner points are added). As in Triangle.NET, every output triangle is counter-clockwise, duplicate input
// vertices are merged, and mesh vertices are new Vertex objects numbered 0..n-1 (Vertex.ID).
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    public class ConstraintOptions
    {
        public bool ConformingDelaunay { get; set; }
    }

    public class QualityOptions
    {
        public double MinimumAngle { get; set; }
    }

    public interface IMesh
    {
        ICollection<Triangle> Triangles { get; }
    }

    internal sealed class EarClipMesh : IMesh
    {
        internal readonly List<Vertex> vertices = new List<Vertex>();
        internal readonly List<Triangle> triangles = new List<Triangle>();
        public ICollection<Triangle> Triangles { get { return triangles; } }
    }

    public class GenericMesher
    {
        public GenericMesher() { }

        public IMesh Triangulate(IPolygon polygon, ConstraintOptions options, QualityOptions quality)
        {
            if (polygon == null) throw new ArgumentNullException("polygon");

            EarClipMesh mesh = new EarClipMesh();

            // Distinct outline vertices: merge repeats of the previous vertex and a last vertex repeating the first.
            foreach (Vertex p in polygon.Points)
            {
                if (p == null) continue;
                if (mesh.vertices.Count > 0 && SameSpot(mesh.vertices[mesh.vertices.Count - 1], p)) continue;
                mesh.vertices.Add(new Vertex(p.X, p.Y, p.Label));
            }
            while (mesh.vertices.Count > 1 && SameSpot(mesh.vertices[0], mesh.vertices[mesh.vertices.Count - 1]))
                mesh.vertices.RemoveAt(mesh.vertices.Count - 1);
            if (mesh.vertices.Count < 3)
                throw new ArgumentException("Input must have at least three input vertices.");
            for (int i = 0; i < mesh.vertices.Count; i++) mesh.vertices[i].ID = i;

            foreach (int[] t in EarClip(mesh.vertices))
                mesh.triangles.Add(new Triangle(mesh.triangles.Count, mesh.vertices[t[0]], mesh.vertices[t[1]], mesh.vertices[t[2]]));
            return mesh;
        }

        private static bool SameSpot(Vertex a, Vertex b) { return a.X == b.X && a.Y == b.Y; }

        private static double Cross(Vertex a, Vertex b, Vertex c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }

        // Triangles (index triples into pts) of the simple polygon pts, each counter-clockwise.
        internal static List<int[]> EarClip(IList<Vertex> pts)
        {
            List<int[]> result = new List<int[]>();
            int n = pts.Count;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            double area2 = 0.0;
            for (int i = 0; i < n; i++)
            {
                Vertex p = pts[i], q = pts[(i + 1) % n];
                area2 += p.X * q.Y - q.X * p.Y;
                minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
            }
            double extent = Math.Max(maxX - minX, maxY - minY);
            double eps = 1e-12 * extent * extent;
            if (Math.Abs(area2) <= eps) return result; // every vertex on one line: nothing to fill

            // Work on the outline in counter-clockwise order.
            List<int> ring = new List<int>(n);
            for (int i = 0; i < n; i++) ring.Add(i);
            if (area2 < 0.0) ring.Reverse();

            int k = 0;
            int misses = 0;
            while (ring.Count > 3)
            {
                int count = ring.Count;
                k %= count;
                int ia = ring[(k + count - 1) % count], ib = ring[k], ic = ring[(k + 1) % count];
                if (IsEar(pts, ring, ia, ib, ic, eps))
                {
                    result.Add(new[] { ia, ib, ic });
                    ring.RemoveAt(k);
                    misses = 0;
                    continue; // the next candidate is the vertex that moved into slot k
                }
                k++;
                if (++misses < count) continue;

                // A whole lap without an ear. Drop a vertex that lies on the line through its neighbours
                // (it adds no area); failing that the outline crosses itself: clip its most convex corner.
                misses = 0;
                int flat = -1, best = -1;
                double bestCross = 0.0;
                for (int j = 0; j < count; j++)
                {
                    double cr = Cross(pts[ring[(j + count - 1) % count]], pts[ring[j]], pts[ring[(j + 1) % count]]);
                    if (Math.Abs(cr) <= eps) { flat = j; break; }
                    if (cr > bestCross) { bestCross = cr; best = j; }
                }
                if (flat >= 0) { ring.RemoveAt(flat); k = flat; continue; }
                if (best < 0) break;
                result.Add(new[] { ring[(best + count - 1) % count], ring[best], ring[(best + 1) % count] });
                ring.RemoveAt(best);
                k = best;
            }
            if (ring.Count == 3 && Cross(pts[ring[0]], pts[ring[1]], pts[ring[2]]) > eps)
                result.Add(new[] { ring[0], ring[1], ring[2] });
            return result;
        }

        private static bool IsEar(IList<Vertex> pts, List<int> ring, int ia, int ib, int ic, double eps)
        {
            Vertex a = pts[ia], b = pts[ib], c = pts[ic];
            if (Cross(a, b, c) <= eps) return false; // reflex or flat corner
            foreach (int ip in ring)
            {
                if (ip == ia || ip == ib || ip == ic) continue;
                Vertex p = pts[ip];
                if ((p.X == a.X && p.Y == a.Y) || (p.X == c.X && p.Y == c.Y)) continue; // outline touching itself at a neighbour
                if (Cross(a, b, p) >= -eps && Cross(b, c, p) >= -eps && Cross(c, a, p) >= -eps) return false;
            }
            return true;
        }
    }
}
