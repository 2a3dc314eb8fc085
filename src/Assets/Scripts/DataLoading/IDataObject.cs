using System.Collections.Generic;

/// <summary>
/// Represents a data object.
/// </summary>
public interface IDataObject
{
    /// <summary>
    /// Gets the children of this object. If this object doesn't have children, return an empty list instead of null.
    /// </summary>
    List<IDataObject> Children { get; }
}
