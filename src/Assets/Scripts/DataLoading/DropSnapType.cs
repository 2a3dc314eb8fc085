/// <summary>
/// The possible ways to snap to the ground (drop).
/// </summary>
public enum DropSnapType
{
  /// <summary>
  /// Snaps using the default behavior. The item's pivot is snapped. The Y rotation is preserved.
  /// </summary>
  Default,
  /// <summary>
  /// Snapes the pivot. Rotates the item so it is perpendicular to the ground. X and Z are preserved.
  /// </summary>
  Pivot,
  /// <summary>
  /// Same as Pivot except that only X and Y rotations are set to 0, the item won't be perpendicular if it's rotated around Y.
  /// </summary>
  HangerPivot,
  /// <summary>
  /// Snaps the bottom center of the item's bounding box to the ground. The item rotation is adjusted so it is perpendicular.
  /// </summary>
  Axis,
  /// <summary>
  /// Snaps the bottom vertex of the item's collider, which is closest in the x and z directions, to the ground. The item rotation is adjusted so it is perpendicular.
  /// </summary>
  TopEdge,
  /// <summary>
  /// Snaps the bottom vertex of the item's collider, which is closest in the x and z directions, to the ground. The rotation is not adjusted. 
  /// </summary>
  Vertex
}
