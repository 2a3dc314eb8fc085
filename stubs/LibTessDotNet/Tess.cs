// Stand-in for LibTessDotNet.Tess (LibTessDotNet triangulator): ear clipping of nested contours, holes bridged in.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    public class Tess
    {
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();
        private List<ContourVertex> _vertices;

        public bool NoEmptyPolygons { get; set; }
        public ContourVertex[] Vertices { get; private set; } = new ContourVertex[0];
        public int VertexCount => Vertices.Length;
        public int[] Elements { get; private set; } = new int[0];
        public int ElementCount { get; private set; }

        /// <summary>Adds a closed contour, turned counter-clockwise in the XY plane.</summary>
        public void AddContour(IList<ContourVertex> vertices, ContourOrientation forceOrientation)
        {
            // Every contour is turned counter-clockwise here whatever forceOrientation says,
            // unlike LibTessDotNet, which keeps the given orientation when it is Original.
            var contour = new List<ContourVertex>();
            foreach (var v in vertices)
            {
                if (contour.Count == 0 || !Same(contour[contour.Count - 1].Position, v.Position))
                {
                    contour.Add(v);
                }
            }
            while (contour.Count > 1 && Same(contour[0].Position, contour[contour.Count - 1].Position))
            {
                contour.RemoveAt(contour.Count - 1);
            }
            if (contour.Count < 3)
            {
                return;
            }
            if (Area(contour) < 0)
            {
                contour.Reverse();
            }
            _contours.Add(contour.ToArray());
        }

        /// <summary>
        /// Triangulates every region inside the contours: a region's winding number is the count of contours around it
        /// (all turned the same way), so the positive rule keeps them all. Triangles turn counter-clockwise about the normal.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize, CombineCallback combineCallback,
            Vec3 normal)
        {
            // Every ring passes the winding check, so each winding rule fills all area inside any
            // contour, unlike LibTessDotNet, where even-odd leaves every second nesting level
            // empty. elementType and polySize are ignored and only triangles come out;
            // combineCallback is never called and crossing contours are not split, whereas
            // LibTessDotNet adds vertices at intersections through that callback.
            _vertices = new List<ContourVertex>();
            var rings = new List<List<int>>();
            foreach (var contour in _contours)
            {
                var ring = new List<int>();
                foreach (var v in contour)
                {
                    ring.Add(_vertices.Count);
                    _vertices.Add(v);
                }
                rings.Add(ring);
            }

            int n = rings.Count;
            var parent = new int[n];
            for (int i = 0; i < n; i++)
            {
                parent[i] = -1;
                double best = double.MaxValue;
                double area = Math.Abs(Area(rings[i]));
                for (int j = 0; j < n; j++)
                {
                    double areaJ = Math.Abs(Area(rings[j]));
                    if (j != i && areaJ > area && areaJ < best && Contains(rings[j], rings[i]))
                    {
                        parent[i] = j;
                        best = areaJ;
                    }
                }
            }

            var triangles = new List<int>();
            for (int i = 0; i < n; i++)
            {
                int winding = 0;
                for (int p = i; p >= 0; p = parent[p])
                {
                    winding++;
                }
                if (windingRule == WindingRule.Positive && winding <= 0)
                {
                    continue;
                }
                var holes = new List<List<int>>();
                for (int j = 0; j < n; j++)
                {
                    if (parent[j] == i)
                    {
                        var hole = new List<int>(rings[j]);
                        hole.Reverse();
                        holes.Add(hole);
                    }
                }
                EarClip(BridgeHoles(new List<int>(rings[i]), holes), triangles);
            }

            // The normal only decides the winding of finished triangles here and positions are
            // taken in the XY plane, whereas LibTessDotNet projects the contours onto the plane
            // the normal gives.
            for (int t = 0; t < triangles.Count; t += 3)
            {
                if (Dot(Normal(triangles[t], triangles[t + 1], triangles[t + 2]), normal) < 0)
                {
                    (triangles[t + 1], triangles[t + 2]) = (triangles[t + 2], triangles[t + 1]);
                }
            }

            // Vertices lists every vertex of the kept contours, used or not, with no merging
            // beyond consecutive repeats, unlike LibTessDotNet, which builds its vertex list from
            // the output mesh.
            Vertices = _vertices.ToArray();
            Elements = triangles.ToArray();
            ElementCount = triangles.Count / 3;
        }

        private List<int> BridgeHoles(List<int> polygon, List<List<int>> holes)
        {
            holes.Sort((a, b) => X(b[MaxX(b)]).CompareTo(X(a[MaxX(a)])));
            foreach (var hole in holes)
            {
                int m = MaxX(hole);
                var mp = P(hole[m]);
                int bridge = -1;
                double bestX = double.MaxValue;
                for (int k = 0; k < polygon.Count; k++)
                {
                    var a = P(polygon[k]);
                    var b = P(polygon[(k + 1) % polygon.Count]);
                    if (a.y == b.y || (a.y > mp.y && b.y > mp.y) || (a.y < mp.y && b.y < mp.y))
                    {
                        continue;
                    }
                    double x = a.x + (mp.y - a.y) * (b.x - a.x) / (b.y - a.y);
                    if (x >= mp.x && x < bestX)
                    {
                        bestX = x;
                        bridge = a.x > b.x ? k : (k + 1) % polygon.Count;
                    }
                }
                if (bridge < 0)
                {
                    bridge = Nearest(polygon, mp);
                }
                else
                {
                    var bp = P(polygon[bridge]);
                    var ip = (bestX, mp.y);
                    double bestTan = double.MaxValue;
                    for (int k = 0; k < polygon.Count; k++)
                    {
                        var v = P(polygon[k]);
                        if (k == bridge || v.x < mp.x || !InTriangle(mp, ip, bp, v) || !IsReflex(polygon, k))
                        {
                            continue;
                        }
                        double tan = Math.Abs(v.y - mp.y) / Math.Max(v.x - mp.x, 1e-12);
                        if (tan < bestTan)
                        {
                            bestTan = tan;
                            bridge = k;
                        }
                    }
                }
                var merged = new List<int>(polygon.Count + hole.Count + 2);
                merged.AddRange(polygon.GetRange(0, bridge + 1));
                for (int s = 0; s <= hole.Count; s++)
                {
                    merged.Add(hole[(m + s) % hole.Count]);
                }
                merged.AddRange(polygon.GetRange(bridge, polygon.Count - bridge));
                polygon = merged;
            }
            return polygon;
        }

        private void EarClip(List<int> polygon, List<int> triangles)
        {
            int start = 0;
            while (polygon.Count > 3)
            {
                int count = polygon.Count;
                int ear = -1;
                for (int s = 0; s < count && ear < 0; s++)
                {
                    int k = (start + s) % count;
                    if (IsEar(polygon, k))
                    {
                        ear = k;
                    }
                }
                if (ear < 0)
                {
                    ear = Fallback(polygon);
                    if (ear < 0)
                    {
                        return;
                    }
                }
                if (polygon.Count == count)
                {
                    Emit(polygon, ear, triangles);
                    polygon.RemoveAt(ear);
                }
                start = Math.Max(0, ear - 1) % polygon.Count;
            }
            if (polygon.Count == 3)
            {
                Emit(polygon, 1, triangles);
            }
        }

        private int Fallback(List<int> polygon)
        {
            for (int k = 0; k < polygon.Count; k++)
            {
                if (Math.Abs(Turn(polygon, k)) < 1e-12)
                {
                    polygon.RemoveAt(k);
                    return k;
                }
            }
            for (int k = 0; k < polygon.Count; k++)
            {
                if (Turn(polygon, k) > 0)
                {
                    return k;
                }
            }
            return -1;
        }

        private void Emit(List<int> polygon, int k, List<int> triangles)
        {
            int count = polygon.Count;
            int a = polygon[(k + count - 1) % count], b = polygon[k], c = polygon[(k + 1) % count];
            if (NoEmptyPolygons && Math.Abs(Cross(P(a), P(b), P(c))) < 1e-12)
            {
                return;
            }
            triangles.Add(a);
            triangles.Add(b);
            triangles.Add(c);
        }

        private bool IsEar(List<int> polygon, int k)
        {
            int count = polygon.Count;
            var a = P(polygon[(k + count - 1) % count]);
            var b = P(polygon[k]);
            var c = P(polygon[(k + 1) % count]);
            if (Cross(a, b, c) <= 0)
            {
                return false;
            }
            for (int j = 0; j < count; j++)
            {
                var v = P(polygon[j]);
                if (v == a || v == b || v == c)
                {
                    continue;
                }
                if (InTriangle(a, b, c, v))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsReflex(List<int> polygon, int k)
        {
            return Turn(polygon, k) < 0;
        }

        private double Turn(List<int> polygon, int k)
        {
            int count = polygon.Count;
            return Cross(P(polygon[(k + count - 1) % count]), P(polygon[k]), P(polygon[(k + 1) % count]));
        }

        private int Nearest(List<int> polygon, (double x, double y) p)
        {
            int best = 0;
            double bestD = double.MaxValue;
            for (int k = 0; k < polygon.Count; k++)
            {
                var v = P(polygon[k]);
                double d = (v.x - p.x) * (v.x - p.x) + (v.y - p.y) * (v.y - p.y);
                if (d < bestD)
                {
                    bestD = d;
                    best = k;
                }
            }
            return best;
        }

        private bool Contains(List<int> outer, List<int> inner)
        {
            int inside = 0, outside = 0;
            int step = Math.Max(1, inner.Count / 9);
            for (int k = 0; k < inner.Count; k += step)
            {
                var p = P(inner[k]);
                bool isIn = false;
                for (int i = 0, j = outer.Count - 1; i < outer.Count; j = i++)
                {
                    var a = P(outer[i]);
                    var b = P(outer[j]);
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    {
                        isIn = !isIn;
                    }
                }
                if (isIn)
                {
                    inside++;
                }
                else
                {
                    outside++;
                }
            }
            return inside > outside;
        }

        private int MaxX(List<int> ring)
        {
            int best = 0;
            for (int k = 1; k < ring.Count; k++)
            {
                if (X(ring[k]) > X(ring[best]))
                {
                    best = k;
                }
            }
            return best;
        }

        private double X(int index)
        {
            return _vertices[index].Position.X;
        }

        private (double x, double y) P(int index)
        {
            return (_vertices[index].Position.X, _vertices[index].Position.Y);
        }

        private Vec3 Normal(int a, int b, int c)
        {
            Vec3 pa = _vertices[a].Position, pb = _vertices[b].Position, pc = _vertices[c].Position;
            float ux = pb.X - pa.X, uy = pb.Y - pa.Y, uz = pb.Z - pa.Z;
            float vx = pc.X - pa.X, vy = pc.Y - pa.Y, vz = pc.Z - pa.Z;
            return new Vec3(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
        }

        private static float Dot(Vec3 a, Vec3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        private static double Cross((double x, double y) a, (double x, double y) b, (double x, double y) c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        private static bool InTriangle((double x, double y) a, (double x, double y) b, (double x, double y) c,
            (double x, double y) p)
        {
            double d1 = Cross(a, b, p), d2 = Cross(b, c, p), d3 = Cross(c, a, p);
            bool hasNeg = d1 < 0 || d2 < 0 || d3 < 0;
            bool hasPos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNeg && hasPos);
        }

        private double Area(List<int> ring)
        {
            double area = 0;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                var a = P(ring[j]);
                var b = P(ring[i]);
                area += a.x * b.y - b.x * a.y;
            }
            return area * 0.5;
        }

        private static double Area(List<ContourVertex> ring)
        {
            double area = 0;
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
            {
                area += (double)ring[j].Position.X * ring[i].Position.Y - (double)ring[i].Position.X * ring[j].Position.Y;
            }
            return area * 0.5;
        }

        private static bool Same(Vec3 a, Vec3 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }
    }
}
