using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object that has at least one representation. E.g. a sofa is an item, but only the side view is available.
/// </summary>
public interface IVariant
{
    /// <summary>
    /// Indicates item ID corresponding to the current variant.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Indicates item Name corresponding to the current variant.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Transform of the represented gameobject.
    /// </summary>
    Transform Transform { get; }

    /// <summary>
    /// Represented gameobject's original size.
    /// </summary>
    Vector3 Size { get; }

    /// <summary>
    /// Indicates whether this variant is a mannequin.
    /// </summary>
    bool IsMannequin { get; }

    /// <summary>
    /// Pickable representation of that variant.
    /// </summary>
    List<Pickable> Pickables { get; }

    /// <summary>
    /// Indicates whether this variant is the default variant.
    /// </summary>
    bool IsDefault { get; }

    /// <summary>
    /// Displays the represented gameobject.
    /// </summary>
    void Show();

    /// <summary>
    /// Hides the represented gameobject.
    /// </summary>
    void Hide();

    /// <summary>
    /// Destroys the represented gameobject.
    /// </summary>
    void Destroy(bool immediate);
}
