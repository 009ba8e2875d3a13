// Stand-in for the Triangle.NET library's TriangleNet.Topology.Triangle (the members LineGenerator calls):
// a mesh triangle whose three vertices are in counter-clockwise order.
using TriangleNet.Geometry;

namespace TriangleNet.Topology
{
    public class Triangle
    {
        internal int id;
        internal readonly Vertex[] vertices = new Vertex[3];

        internal Triangle(int id, Vertex v0, Vertex v1, Vertex v2)
        {
            this.id = id;
            vertices[0] = v0;
            vertices[1] = v1;
            vertices[2] = v2;
        }

        public int ID { get { return id; } set { id = value; } }
        public int Label { get; set; }
        public double Area
        {
            get
            {
                Vertex a = vertices[0], b = vertices[1], c = vertices[2];
                return 0.5 * System.Math.Abs((b.X - a.X) * (c.Y - a.Y) - (c.X - a.X) * (b.Y - a.Y));
            }
        }

        public Vertex GetVertex(int index) { return vertices[index]; }
    }
}
