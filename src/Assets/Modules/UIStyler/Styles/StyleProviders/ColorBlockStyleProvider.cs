/*
 * Serializable provider that binds a ColorBlock style list and a name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ColorBlockStyleProvider : StyleProvider<ColorBlock, ColorBlockStylesList, ColorBlockStyleResource>
{

}
