/*
 * Serializable provider that binds a Color style list and a name.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorStyleProvider : StyleProvider<Color, ColorStylesList, ColorStyleResource>
{

}
