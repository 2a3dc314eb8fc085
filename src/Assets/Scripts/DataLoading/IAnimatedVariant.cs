using UnityEngine;

/// <summary>
/// Represents a variant that has an animation.
/// </summary>
public interface IAnimatedVariant : IVariant
{
  /// <summary>
  /// Extends IVariant with only the clip; it declares no playback methods.
  /// </summary>
  AnimationClip AnimationClip { get; }
}
