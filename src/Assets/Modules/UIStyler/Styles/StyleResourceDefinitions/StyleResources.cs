/*
 * Concrete Serializable entry types that close the generic base over fonts, colors and color
 * blocks.
 */
using System;

[Serializable]
public class FontStyleResource : NamedStyleResource<FontResource>{ }

[Serializable]
public class ColorStyleResource : NamedStyleResource<UnityEngine.Color>{ }

[Serializable]
public class ColorBlockStyleResource : NamedStyleResource<UnityEngine.UI.ColorBlock>{ }
