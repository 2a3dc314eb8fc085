// Stand-in for ClipperLib.ClipperOffset (Clipper library v6), handing its work to Clipper2.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
    public class ClipperOffset
    {
        private readonly Clipper2Lib.ClipperOffset _offset = new Clipper2Lib.ClipperOffset(2.0, 0.25);

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            // Ignores joinType and endType, always miter on closed polygons; ClipperLib uses both.
            _offset.AddPath(PathConverter.ToPath64(path), Clipper2Lib.JoinType.Miter, Clipper2Lib.EndType.Polygon);
        }

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            var result = new Paths64();
            _offset.Execute(delta, result);
            PathConverter.ToPaths(result, solution);
        }
    }
}
