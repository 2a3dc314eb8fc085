/*
 * Exposes the base Item behaviour, unchanged, as a component addable from Unity's menu.
 */
using UnityEngine;

using Utils = LORREDOR.Utils;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/GenericItem")]
public class GenericItem : Item
{
}
