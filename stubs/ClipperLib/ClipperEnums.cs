// Stand-in for the enums of ClipperLib (Clipper library v6) that the project calls.
namespace ClipperLib
{
    public enum ClipType { ctIntersection }

    public enum PolyType { ptSubject, ptClip }

    public enum PolyFillType { pftEvenOdd }

    /// <summary>
    /// jtMiter is 0 here but 2 in Clipper, where jtSquare and jtRound come first.
    /// </summary>
    public enum JoinType { jtMiter }

    public enum EndType { etClosedPolygon }
}
