// Stand-in helper of ClipperLib (Clipper library v6): converts its paths to and from Clipper2's.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    internal static class PathConverter
    {
        public static Path64 ToPath64(List<IntPoint> path)
        {
            var result = new Path64(path.Count);
            foreach (var p in path)
            {
                result.Add(new Point64(p.X, p.Y));
            }
            return result;
        }

        public static void ToPaths(Paths64 paths, List<List<IntPoint>> solution)
        {
            solution.Clear();
            foreach (var path in paths)
            {
                var list = new List<IntPoint>(path.Count);
                foreach (var p in path)
                {
                    list.Add(new IntPoint { X = p.X, Y = p.Y });
                }
                solution.Add(list);
            }
        }
    }
}
