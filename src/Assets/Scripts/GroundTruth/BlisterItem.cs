using UnityEngine;

/// <summary>
/// Item sold in a blister pack: it can always hang on a hook.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/BlisterItem")]
public class BlisterItem : Item
{
    /// <summary>
    /// Always true, so this item can hang on a hook whatever its model says.
    /// </summary>
    public override bool CanHaveBlisterBehaviour
    {
        get { return true; }
    }
}
