using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Provides access to the various variants an item can have.
/// </summary>
public interface IVisualRepresentation {

    /// <summary>
    /// List of variants for the laid shape.
    /// </summary>
    IReadOnlyList<IVariant> Laid { get; }

    /// <summary>
    /// List of variants for the hanging shape.
    /// </summary>
    IReadOnlyList<IVariant> Hanging { get; }

    /// <summary>
    /// List of variants for the mannequin shape.
    /// </summary>
    IReadOnlyList<IVariant> Mannequin { get; }

    /// <summary>
    /// Root GameObject holding all variants.
    /// </summary>
    Transform Root { get; }

    /// <summary>
    /// Indicates whether the object has multiple variants.
    /// </summary>
    bool HasMultipleVariants { get; }

    /// <summary>
    /// Shape of the current variant.
    /// </summary>
    ShapeType CurrentShape { get; }

    /// <summary>
    /// Current variant being displayed.
    /// </summary>
    IVariant CurrentVariant { get; }

    /// <summary>
    /// Default variant for the laid shape (can be null).
    /// </summary>
    IVariant DefaultLaid { get; }

    /// <summary>
    /// Default variant for the hanging shape (can be null).
    /// </summary>
    IVariant DefaultHanging { get; }

    /// <summary>
    /// Default variant for the mannequin shape (can be null).
    /// </summary>
    IVariant DefaultMannequin { get; }

    /// <summary>
    /// Sets the given variant as the current one.
    /// </summary>
    /// <param name="shape">The shape the variant belongs to.</param>
    /// <param name="variantId">The variant to set as the current one.</param>
    /// <returns>True if a variant was set, i.e. we found the variant corresponding to the given <paramref name="variantId"/>.</returns>
    bool Set(ShapeType shape, string variantId);

    /// <summary>
    /// Sets the default variant as the current one.
    /// </summary>
    /// <param name="shape">The shape the variant belongs to.</param>
    /// <returns>True if a variant was set, i.e. there was a default variant for the given <paramref name="shape"/>.</returns>
    bool SetDefault(ShapeType shape);

    /// <summary>
    /// Go to the next available variant from the current one.
    /// </summary>
    void SetNext();

    /// <summary>
    /// Go to the previous available variant from the current one.
    /// </summary>
    void SetPrevious();

    /// <summary>
    /// Destroys all variants.
    /// </summary>
    /// <param name="immediate">True to destroy them immediately, false to more costly destroy them in the next frame.</param>
    void Destroy(bool immediate = false);

    /// <summary>
    /// Returns the amount of variants the given <paramref name="shape"/> has.
    /// </summary>
    /// <param name="shape">The shape to get the amount of variants from.</param>
    int VariantCountForShape(ShapeType shape);

    /// <summary>
    /// Returns the amount of variants the current shape has.
    /// </summary>
    int VariantCountForCurrentShape();

    /// <summary>
    /// Returns the amount of shape that are represented, i.e. the amount of shape that have a default variant.
    /// </summary>
    int ShapeCount { get; }

    /// <summary>
    /// Indicates whether all variants of the item are animated.
    /// </summary>
    bool ContainsOnlyAnimatedVariants { get; }
}
