// Stand-in for the Triangle.NET library's TriangleNet.Geometry types (the members LineGenerator calls):
// Point/Vertex (X, Y, ID; equal when their coordinates are equal, as in Triangle.NET), Segment, Contour and Polygon.
using System;
using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    public class Point : IEquatable<Point>
    {
        internal int id;
        internal double x;
        internal double y;
        internal int label;

        public Point() : this(0.0, 0.0, 0) { }
        public Point(double x, double y, int label) { this.x = x; this.y = y; this.label = label; }

        public int ID { get { return id; } set { id = value; } }
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public int Label { get { return label; } set { label = value; } }

        public bool Equals(Point other)
        {
            if (ReferenceEquals(other, null)) return false;
            return x == other.x && y == other.y;
        }
        public override bool Equals(object obj) { return Equals(obj as Point); }
        public override int GetHashCode()
        {
            int hash = 19;
            hash = hash * 31 + x.GetHashCode();
            hash = hash * 31 + y.GetHashCode();
            return hash;
        }
        public static bool operator ==(Point a, Point b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }
        public static bool operator !=(Point a, Point b) { return !(a == b); }

        public override string ToString() { return string.Format("[{0},{1}]", x, y); }
    }

    public class Vertex : Point
    {
        public Vertex() : base(0.0, 0.0, 0) { }
        public Vertex(double x, double y) : base(x, y, 0) { }
        public Vertex(double x, double y, int mark) : base(x, y, mark) { }
    }

    public interface ISegment
    {
        Vertex GetVertex(int index);
        int Label { get; }
    }

    public class Segment : ISegment
    {
        private readonly Vertex v0;
        private readonly Vertex v1;
        private readonly int label;

        public Segment(Vertex v0, Vertex v1) : this(v0, v1, 0) { }
        public Segment(Vertex v0, Vertex v1, int label) { this.v0 = v0; this.v1 = v1; this.label = label; }

        public int Label { get { return label; } }
        public Vertex GetVertex(int index)
        {
            if (index == 0) return v0;
            if (index == 1) return v1;
            throw new IndexOutOfRangeException();
        }
    }

    public class Contour
    {
        public List<Vertex> Points { get; private set; }
        public int Marker { get; set; }
        public Contour(IEnumerable<Vertex> points, int marker)
        {
            Points = new List<Vertex>(points);
            Marker = marker;
        }
    }

    public interface IPolygon
    {
        List<Vertex> Points { get; }
        void Add(Vertex vertex);
        void Add(ISegment segment, bool insert = false);
        void Add(Contour contour, bool hole = false);
    }

    // An outline: its vertices (in order) and the segments joining them. Holes are not supported by this stand-in.
    public class Polygon : IPolygon
    {
        private readonly List<Vertex> points;
        private readonly List<ISegment> segments;

        public Polygon() : this(3) { }
        public Polygon(int capacity)
        {
            points = new List<Vertex>(capacity);
            segments = new List<ISegment>(capacity);
        }

        public List<Vertex> Points { get { return points; } }
        public int Count { get { return points.Count; } }

        public void Add(Vertex vertex) { points.Add(vertex); }

        public void Add(ISegment segment, bool insert = false)
        {
            segments.Add(segment);
            if (insert)
            {
                points.Add(segment.GetVertex(0));
                points.Add(segment.GetVertex(1));
            }
        }

        public void Add(Contour contour, bool hole = false)
        {
            // Triangle.NET takes a hole contour and records a point inside it to mark the hole,
            // but this stub throws on any hole.
            if (hole) throw new NotSupportedException("Holes are not supported by the TriangleNet stand-in.");
            int n = contour.Points.Count;
            int start = points.Count;
            points.AddRange(contour.Points);
            for (int i = 0; i < n; i++)
                segments.Add(new Segment(points[start + i], points[start + (i + 1) % n], contour.Marker));
        }
    }
}
