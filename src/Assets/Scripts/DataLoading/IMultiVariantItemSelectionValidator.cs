using System;
using System.Collections.Generic;

/// <summary>
/// Provides methods to know whether items with multiple variants are allowed to be selected at any given time.
/// </summary>
public interface IMultiVariantItemSelectionValidator
{
    /// <summary>
    /// An event that fires whenever specific criteria of selection validity changes, which would negate the validity of the current selection.
    /// </summary>
    event Action<List<Node>> SelectionValidityChanged;
}
