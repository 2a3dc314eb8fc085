/*
 * Asset type, created from the UIStyler menu, that holds named ColorBlock styles.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "ColorBlockStylesList", menuName = "UIStyler/ColorBlockStylesList")]
public class ColorBlockStylesList : StylesList<ColorBlock, ColorBlockStyleResource>
{
	
}
