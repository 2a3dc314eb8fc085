/// <summary>
/// Represents a scene object.
/// </summary>
public interface ISceneObject : IDataObject
{
    /// <summary>
    /// Gets the local object type.
    /// </summary>
    SceneObjectType ObjectType { get; }
}
