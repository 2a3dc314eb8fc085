using UnityEngine;

/// <summary>
/// Provides methods to create a spinning wheel to indicate a background task is currently ongoing (like downloading a <see cref="GuidelineType"/>).
/// </summary>
public interface ILoadingWheelController
{
    /// <summary>
    /// Creates a 2D spinning wheel under the given <paramref name="parentUi"/>.
    /// </summary>
    /// <param name="parentUi">The parent for the spawned object.</param>
    /// <returns>The created spinning wheel.</returns>
    GameObject Create(Transform parentUi);

    /// <summary>
    /// Creates a 3D spinning wheel at the given <paramref name="worldPosition"/>.
    /// </summary>
    /// <param name="worldPosition">The world position where to spawn the wheel.</param>
    /// <returns>The created spinning wheel.</returns>
    GameObject Create(Vector3 worldPosition);
}
