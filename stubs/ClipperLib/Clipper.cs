// Stand-in for ClipperLib.Clipper (Clipper library v6), handing its work to Clipper2.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public class Clipper
    {
        private readonly Paths64 _subjects = new Paths64();
        private readonly Paths64 _clips = new Paths64();

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            if (path == null || path.Count < 3)
            {
                return false;
            }
            (polyType == PolyType.ptSubject ? _subjects : _clips).Add(PathConverter.ToPath64(path));
            return true;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType)
        {
            var clipper = new Clipper64();
            clipper.AddSubject(_subjects);
            clipper.AddClip(_clips);
            var result = new Paths64();
            // Ignores clipType and fillType and always intersects even-odd, unlike ClipperLib,
            // which applies both.
            bool succeeded = clipper.Execute(Clipper2Lib.ClipType.Intersection, FillRule.EvenOdd, result);
            PathConverter.ToPaths(result, solution);
            return succeeded;
        }

        public static bool Orientation(List<IntPoint> poly)
        {
            return Clipper2Lib.Clipper.IsPositive(PathConverter.ToPath64(poly));
        }
    }
}
