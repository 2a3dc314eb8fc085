using System;

/// <summary>
/// Defines an object that can be edited through the InspectorBuilder class.
/// </summary>
public interface IInspectable
{
    /// <summary>
    /// Event that is be called when a property of this object changes.
    /// </summary>
    event EventHandler OnPropertyChanged;
}
